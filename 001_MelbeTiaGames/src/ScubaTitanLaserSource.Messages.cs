public partial class ScubaTitanLaserSource
{
    public static partial class Messages
    {
        /// <summary>
        /// Brings the sunken laser source back up.
        /// </summary>
        public struct UnSink
        {
        }

        /// <summary>
        /// Starts warming up the laser.
        /// </summary>
        public struct WarmUpLaser
        {
        }

        /// <summary>
        /// Shoots the laser once warmed up.
        /// </summary>
        public struct ShootLaser
        {
        }

        /// <summary>
        /// Stops the laser.
        /// </summary>
        public struct StopLaser
        {
        }
    }
}
