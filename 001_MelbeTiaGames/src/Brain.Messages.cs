public partial class Brain
{
    public static partial class Messages
    {
        /// <summary>
        /// Sent to a brain when its character is destroyed.
        /// </summary>
        public struct Destroy
        {
        }
    }
}
