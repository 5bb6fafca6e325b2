using System.Collections.Generic;
using MelbeTiaGames.StateMachine;

/// <summary>
/// Countdown timers keyed by ID, advanced by the owner's <see cref="Update"/>. When one runs
/// out it stops and the owner receives a <see cref="CommonMessages.TimerCompleted"/> naming it.
/// Starting an ID that is already running restarts it.
/// </summary>
public class TimerSet
{
    private readonly IMessageReceiver owner;

    /// <summary>
    /// Running timers in the order they were started, which is the order they complete in
    /// when several run out on the same update.
    /// </summary>
    private readonly List<Timer> timers = new List<Timer>();

    public TimerSet(IMessageReceiver owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// Starts (or restarts) the timer <paramref name="timerId"/> to run out in
    /// <paramref name="duration"/> seconds of updates.
    /// </summary>
    public void StartTimer(string timerId, float duration)
    {
        this.StopTimer(timerId);
        this.timers.Add(new Timer { Id = timerId, TimeRemaining = duration });
    }

    /// <summary>
    /// Stops the timer without sending its completion. Does nothing if it is not running.
    /// </summary>
    public void StopTimer(string timerId)
    {
        int index = this.IndexOf(timerId);
        if (index >= 0)
        {
            this.timers.RemoveAt(index);
        }
    }

    /// <summary>
    /// Stops every timer without sending completions.
    /// </summary>
    public void StopAllTimers()
    {
        this.timers.Clear();
    }

    public bool IsTimerActive(string timerId)
    {
        return this.IndexOf(timerId) >= 0;
    }

    /// <summary>
    /// Gets the seconds left on the timer, or 0 if it is not running.
    /// </summary>
    public float GetTimeRemaining(string timerId)
    {
        int index = this.IndexOf(timerId);
        return index >= 0 ? this.timers[index].TimeRemaining : 0f;
    }

    /// <summary>
    /// Advances every running timer by <paramref name="deltaTime"/> and completes those that run
    /// out. Timers that the completion handlers start wait for the next update.
    /// </summary>
    public void Update(float deltaTime)
    {
        if (this.timers.Count == 0)
        {
            return;
        }

        Timer[] running = this.timers.ToArray();
        foreach (Timer timer in running)
        {
            // A handler earlier in this loop may have stopped or restarted this timer.
            if (!this.timers.Contains(timer))
            {
                continue;
            }

            timer.TimeRemaining -= deltaTime;
            if (timer.TimeRemaining <= 0f)
            {
                this.timers.Remove(timer);
                this.owner.SendMsg(new CommonMessages.TimerCompleted { TimerId = timer.Id, TimerSet = this });
            }
        }
    }

    private int IndexOf(string timerId)
    {
        for (int i = 0; i < this.timers.Count; i++)
        {
            if (this.timers[i].Id == timerId)
            {
                return i;
            }
        }

        return -1;
    }

    private class Timer
    {
        public string Id;
        public float TimeRemaining;
    }
}
