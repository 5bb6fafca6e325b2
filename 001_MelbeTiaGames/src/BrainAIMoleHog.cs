using UnityEngine;

using StateMachine = MelbeTiaGames.StateMachine.StateMachine;

/// <summary>
/// AI for the MoleHog boss.
/// </summary>
public class BrainAIMoleHog : BrainAIFighter
{
    /// <summary>
    /// Used in place of the normal config while the MoleHog is the non-attack version.
    /// </summary>
    [Header( "BrainAIMoleHog" )]
    [SerializeField, Tooltip( "Information that the AI uses to control this Fighter." )]
    private AIInfo nonAttackAiInfo;

    [SerializeField, Tooltip( "The amount of time to wait after burrowing before moving." )]
    private float postBurrowWaitTime;

    [SerializeField, Tooltip( "The amount of time to wait after moving before un-burrowing." )]
    private float preUnburrowWaitTime;

    [SerializeField, Tooltip( "The amount of time to wait after un-burrowing before burrowing again." )]
    private float postUnburrowWaitTime;

    /// ----------------------------------------------------------------
    /// <summary>
    /// Gets post-burrow wait time.
    /// </summary>
    /// <value>The post burrow wait time.</value>
    /// ----------------------------------------------------------------
    public float PostBurrowWaitTime
    {
        get { return this.postBurrowWaitTime; }
    }

    /// ----------------------------------------------------------------
    /// <summary>
    /// Gets pre-unburrow wait time.
    /// </summary>
    /// <value>The pre unburrow wait time.</value>
    /// ----------------------------------------------------------------
    public float PreUnburrowWaitTime
    {
        get { return this.preUnburrowWaitTime; }
    }

    /// ----------------------------------------------------------------
    /// <summary>
    /// Gets post-unburrow wait time.
    /// </summary>
    /// <value>The post unburrow wait time.</value>
    /// ----------------------------------------------------------------
    public float PostUnburrowWaitTime
    {
        get { return this.postUnburrowWaitTime; }
    }

    /// ----------------------------------------------------------------
    /// <summary>
    /// Gets ai info.  If the MoleHog is in the non-attacking state, then
    /// then we return a different configuration.
    /// </summary>
    /// <returns>The ai info.</returns>
    /// ----------------------------------------------------------------
    protected override AIInfo AiInfo
    {
        get
        {
            // Checked on each access, so switching the MoleHog version changes the config with no
            // reinitialization.
            if ( ( (MoleHog)this.ControlledObject ).IsNonAttackVersionHACK )
            {
                return this.nonAttackAiInfo;
            }

            return base.AiInfo;
        }
    }

    /// ----------------------------------------------------------------
    /// <summary>
    /// Gets the wander goal.
    /// </summary>
    /// <value>The wander goal.</value>
    /// ----------------------------------------------------------------
    protected override Goal WanderGoal
    {
        get
        {
            // A new wander goal is built on each get, using whichever config AiInfo picks at that
            // moment.
            return new GoalWanderMoleHog( this, this.AiInfo.WanderConfig );
        }
    }

    protected class BrainAIMoleHogStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
            /// <summary>
            /// Handles the add goals message. For moleHog, we want him to burrow if he doesnt have a goals to perform.
            /// </summary>
            /// <param name="instance">Instance.</param>
            /// <param name="msg">Message.</param>
            private static void Handle( StateMachine.Instance instance, BrainAIFighter.Messages.AddGoals msg )
            {
                BrainAIMoleHog ai = (BrainAIMoleHog)instance.User;
                // The base handler runs first, so burrowing only fills in when it added nothing.
                StateNextHandler( instance, ref msg );

                if ( ai.HasGoalsToPerform == false )
                {
                    var idleGoal = new GoalDynamic( ai );
                    idleGoal.QueueTask( new TaskCustomAction<MoleHog.Messages.Burrow, MoleHog.Notify.BurrowActionCompleted>() );
                    // The two waits are joined into one, because nothing happens between them
                    // while underground.
                    idleGoal.QueueTask( new TaskWait( ai.postBurrowWaitTime + ai.preUnburrowWaitTime ) );
                    idleGoal.QueueTask( new TaskCustomAction<MoleHog.Messages.Unburrow, MoleHog.Notify.BurrowActionCompleted>() );
                    idleGoal.QueueTask( new TaskWait( ai.postUnburrowWaitTime ) );

                    ai.TryAddGoal( idleGoal );
                }
            }

            /// <summary>
            /// Handles the moleHog getting interrupted from burrowing and clears the goals.
            /// The core logic of Brain will add a kill goal on the Notify.DamageAccepted message
            /// </summary>
            /// <param name="instance">Instance.</param>
            /// <param name="msg">Message.</param>
            private static void Handle( StateMachine.Instance instance, Character.Notify.EnteredInvoluntaryState notify )
            {
                var ai = (BrainAIMoleHog)instance.User;
                // Goals are cleared before passing the notice on, so no burrow step resumes after
                // the involuntary state ends.
                ai.Goals.Clear();
                // This notify will be re-sent to the BrainStateMachine so it can put us into an Involuntary state.
                StateNextHandler( instance, ref notify );
            }
        }
    }
}
