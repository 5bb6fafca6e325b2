// Replaces DOTween's LoopType (DG.Tweening): how a looping tween starts each new loop.
namespace DG.Tweening
{
    /// <summary>
    /// How a tween plays its loops after the first.
    /// </summary>
    public enum LoopType
    {
        /// <summary>Each loop starts again from the start value.</summary>
        Restart,
        /// <summary>Loops alternate forwards and backwards.</summary>
        Yoyo,
        /// <summary>Each loop continues from where the previous one ended.</summary>
        Incremental,
    }
}
