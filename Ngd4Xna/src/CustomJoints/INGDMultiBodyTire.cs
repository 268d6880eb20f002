namespace Ngd4Xna.CustomJoints
{
    /// <summary>
    /// One tire of a multi body vehicle, addressed by its index in the vehicle.
    /// </summary>
    public interface INGDMultiBodyTire
    {
        void ApplyTorque(float torque);
        void ApplyBrake(float brakeTorque);
        void ApplyRollingDrag(float angularDampingCoef);
        float SteerAngle { get; set; }
        NGDBody Body { get; }
        int Index { get; }
    }
}
