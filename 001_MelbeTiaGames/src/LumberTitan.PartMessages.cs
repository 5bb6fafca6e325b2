public partial class LumberTitan
{
	public static partial class PartMessages
	{
		/// <summary>
		/// Makes a hand of the Lumber Titan attack.
		/// </summary>
		public struct PerformAttack
		{
		}
	}
}
