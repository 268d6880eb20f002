using Microsoft.Xna.Framework;
using Ngd4Xna.Input;

namespace Ngd4Xna.Demo.Common
{
    public enum ArcBallCameraMode
    {
        Free,
        RollConstrained
    }


    /// <summary>
    /// Read-only camera matrices; drawing calls pass projection before view.
    /// </summary>
    public interface NGDIPickerCamera
    {
        Matrix ProjectionMatrix { get; }
        Matrix ViewMatrix { get; }
    }
}
