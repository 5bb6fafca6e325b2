public partial class LumberTitan
{
	public static partial class Messages
	{
		/// <summary>
		/// Starts the Lumber Titan up again after a shut down.
		/// </summary>
		public struct StartUp
		{
		}
	}
}
