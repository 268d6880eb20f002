namespace Ngd4Xna.Demo.Common
{
    /// <summary>
    /// Material group IDs of one world; the demo only makes it.
    /// </summary>
    public class NGDMaterialIDFactory
    {
        NGDWorld mWorld;

        public NGDMaterialIDFactory(NGDWorld world)
        {
            mWorld = world;
        }
    }
}
