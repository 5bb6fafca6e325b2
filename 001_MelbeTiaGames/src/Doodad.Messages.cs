public partial class Doodad
{
	public static partial class Messages
	{
		/// <summary>
		/// Plays the step animation of a doodad.
		/// </summary>
		public struct PlayStepAnimation
		{
		}

		/// <summary>
		/// Brings a dead doodad back.
		/// </summary>
		public struct Revive
		{
		}

		/// <summary>
		/// Makes a doodad start crumbling away.
		/// </summary>
		public struct StartCrumbling
		{
		}

		/// <summary>
		/// Triggers a doodad, such as setting off a mine.
		/// </summary>
		public struct Trigger
		{
		}
	}
}
