public partial class LumberTitan
{
	/// <summary>
	/// Animation identifiers for the fist: idle, a pounding loop and a swiping loop.
	/// </summary>
	private enum FistAnimID
	{
		Idle,
		AttackPoundLoop,
		AttackSwipeLoop
	}
}
