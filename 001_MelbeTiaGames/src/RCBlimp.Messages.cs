public partial class RCBlimp
{
	public static partial class Messages
	{
		/// <summary>
		/// Makes the blimp boost.
		/// </summary>
		public struct PerformNitro
		{
		}
	}
}
