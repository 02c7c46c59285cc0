// Stand-in for the Farseer Physics engine's global settings: only the ones the game sets.
namespace FarseerPhysics
{
    public static class Settings
    {
        public static int VelocityIterations = 8;
        public static int PositionIterations = 3;
        /// <summary>
        /// Fast bodies sweep their path with a ray each step, so they do not pass through thin ones.
        /// </summary>
        public static bool ContinuousPhysics = true;
    }
}
