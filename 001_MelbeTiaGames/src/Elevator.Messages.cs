public partial class Elevator
{
	public static class Messages
	{
		/// <summary>
		/// Moves the elevator up.
		/// </summary>
		public struct MoveUp
		{
		}

		/// <summary>
		/// Moves the elevator down.
		/// </summary>
		public struct MoveDown
		{
		}

		/// <summary>
		/// Puts the elevator up without moving it there.
		/// </summary>
		public struct MoveUpImmediately
		{
		}

		/// <summary>
		/// Puts the elevator down without moving it there.
		/// </summary>
		public struct LowerImmediately
		{
		}
	}
}
