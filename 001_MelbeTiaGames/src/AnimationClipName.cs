/// <summary>
/// Reads the parts of an animation clip's name, written as "Owner_State", where a looping state
/// ends in "Loop" (e.g. "Hero_IdleLoop" or "Hero_Idle_Loop").
/// </summary>
public class AnimationClipName
{
    private const string LoopSuffix = "Loop";

    public AnimationClipName(string clipName)
    {
        int ownerEnd = clipName.IndexOf('_');
        this.AnimationStateName = ownerEnd >= 0 ? clipName.Substring(ownerEnd + 1) : clipName;

        string withoutLoop = this.AnimationStateName;
        if (withoutLoop.EndsWith(LoopSuffix))
        {
            withoutLoop = withoutLoop.Substring(0, withoutLoop.Length - LoopSuffix.Length).TrimEnd('_');
        }

        this.StateNameWithoutLoop = withoutLoop;
    }

    /// <summary>
    /// Gets the name after the owner, e.g. "Idle_Loop".
    /// </summary>
    public string AnimationStateName { get; private set; }

    /// <summary>
    /// Gets the state name without its loop ending, e.g. "Idle".
    /// </summary>
    public string StateNameWithoutLoop { get; private set; }
}
