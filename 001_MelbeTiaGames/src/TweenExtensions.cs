using DG.Tweening;

/// <summary>
/// Class for doing custom things with tweens.
/// </summary>
public static class TweenExtensions
{
    /// <summary>
    /// Inserts the tweens to play in a cascade style, with the tweens beginning at the initial time provided,
    /// then playing over other one by one with the specified delay between the starts.
    /// </summary>
    /// <param name="sequence">The sequence to Insert the tweens into.</param>
    /// <param name="initialTime">the time after the sequence starts to play the tweens.</param>
    /// <param name="incrementTime">Increment time between Cascading of tweens.</param>
    /// <param name="tweens">The Tweens to insert.</param>
    public static void InsertCascade(
        this Sequence sequence,
        float initialTime,
        float incrementTime,
        params Tween[] tweens)
    {
        // A null array inserts nothing. A null entry is skipped without using up a slot, so later
        // tweens move earlier.
        if (tweens != null)
        {
            float startTimeForNewTween = initialTime;
            for (int i = 0; i < tweens.Length; i++)
            {
                if (tweens[i] != null)
                {
                    sequence.Insert(startTimeForNewTween, tweens[i]);
                    // For example, initialTime 0.5 and incrementTime 0.1 start three tweens at
                    // 0.5, 0.6 and 0.7.
                    startTimeForNewTween += incrementTime;
                }
            }
        }
    }
}
