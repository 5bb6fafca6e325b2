/// <summary>
/// Goal aimed at another object. The brain drops these goals when its fighter is knocked into an
/// involuntary state.
/// </summary>
public abstract class GoalWithTarget : Goal
{
    protected GoalWithTarget(BrainAIFighter performer, WorldObject target) : base(performer)
    {
        this.Target = target;
    }

    public WorldObject Target { get; private set; }
}
