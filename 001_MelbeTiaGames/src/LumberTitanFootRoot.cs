/*
 * Wraps a BaseController2D so a foot can lerp to a node linearly, refusing a new move while a lerp
 * is still running.
 */
using MelbeTiaGames.Tools;
using DG.Tweening;

public class LumberTitanFootRoot : RBMonoBehaviour
{
    public BaseController2D BaseController
    {
        get; private set;
    }

    /// <summary>
    /// Move to position over duration, returning whether call was successful.
    /// </summary>
    public bool MoveToPosition(Node destination, float duration)
    {
        // While a lerp is running, the call is refused and false is returned instead of
        // retargeting.
        if (!this.BaseController.IsLerping)
        {
            this.BaseController.LerpToNode(destination, duration, Ease.Linear);
            return true;
        }

        return false;
    }

    protected override void Initialize()
    {
        base.Initialize();
        // Fetched in Initialize; MoveToPosition dereferences it, so it must not be called before
        // this runs.
        this.BaseController = ComponentExtensions.GetExpectedComponent<BaseController2D>(this);
    }
}
