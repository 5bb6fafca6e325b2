/// <summary>
/// Matches an open wall unless Closed and a closed wall unless Open, so Either fits both.
/// </summary>
public static class RoomExitOpeningExtensions {
	public static bool MatchesWall(this RoomExitOpening opening, bool wallIsOpen) {
		if (wallIsOpen) {
			return opening != RoomExitOpening.Closed;
		} else {
			return opening != RoomExitOpening.Open;
		}
	}
}
