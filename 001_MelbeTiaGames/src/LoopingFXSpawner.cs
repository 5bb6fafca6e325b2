using BitStrap;
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

/// Class implementing a looping FX producer. Derived from simple spawner
/// which produces an FX that doesn't move after being spawned.

public class LoopingFXSpawner : WorldObject
{
    private static class TimerIDs
    {
        public const string LoopTimer = "LoopTimer";
    }

    [Header("Looping FX Spawner")]
    [SerializeField]
    [Tooltip("FX Prefab to spawn")]
    private FX fxPrefabToSpawn;
    [SerializeField] [Tooltip("Node to spawn at - use root if null")]
    private Node spawnNode;
    [SerializeField] [Tooltip("Seconds between FX Spawns")]
    private float secondsBetweenSpawn;
    [SerializeField] [Tooltip("Play Looping FX on Start")]
    private bool playOnStart;

    private TimerSet fixedUpdateTimers;
    private static MessageDispatcher<LoopingFXSpawner> dispatcher = new MessageDispatcher<LoopingFXSpawner>();

    protected override void Initialize()
    {
        base.Initialize();
        this.fixedUpdateTimers = new TimerSet(this);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        if (this.playOnStart)
        {
            this.StartLoopingFX();
        }
    }

    /// <summary>
    /// Starts the looping FX effect.
    /// </summary>
    [Button]
    public void StartLoopingFX()
    {
        this.RestartTimer();
    }

    /// <summary>
    /// Forcefully stop the Looping FX effect
    /// </summary>
    [Button]
    public void StopLoopingFX()
    {
        this.fixedUpdateTimers.StopAllTimers();
    }

    /// <summary>
    /// Messages this class handles go through the static dispatcher; all others go to the base
    /// class.
    /// </summary>
    public override void SendMsg<T>(T msg)
    {
        // Message passes by this class. Before (on) way back to sender, check to see if
        // message type used by this class - use if so, otherwise use default.
        if (!dispatcher.Dispatch(this, msg))
        {
            base.SendMsg(msg);
        }
    }

    private void Handle(CommonMessages.TimerCompleted timerCompleted)
    {
        // The timer message is passed to the base class first, so base handling happens for every
        // timer.
        base.SendMsg(timerCompleted);

        if (timerCompleted.TimerId == TimerIDs.LoopTimer)
        {
            
			// Each spawn re-arms the timer, so the loop continues until StopLoopingFX.
			WorldObject.Spawn2D<FX>(this.fxPrefabToSpawn,  this.spawnNode.TopDownPosition);
            this.RestartTimer();
        }
    }

    #region Unity Editor

    /// <summary>
    /// Runs in the editor, filling in an unset spawn node from the children.
    /// </summary>
    private void OnValidate()
    {
        if (this.spawnNode == null)
        {
            // If Missing Spawn Node, grab spawn node from children

            this.spawnNode = GetComponentInChildren<Node>();
        }
    }

    #endregion

    #region Unity LifeCycle

    protected void FixedUpdate()
    {
        this.fixedUpdateTimers.Update(Time.fixedDeltaTime);
    }

    #endregion

    private void RestartTimer()
    {
        // A zero or negative interval never starts the timer, so nothing spawns.
        if (this.secondsBetweenSpawn > 0f)
        {
            // We only use this timer if it's greater than 0
            this.fixedUpdateTimers.StartTimer(TimerIDs.LoopTimer, this.secondsBetweenSpawn);
        }
    }
}
