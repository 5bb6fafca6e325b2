/*
 * Trigger action that hands sceneName and skipFade to SceneLoader.LoadScene; a trigger hit and
 * ExecuteAction do the same thing, and the collider is ignored.
 */
using UnityEngine;

[AddComponentMenu("TriggerActions/LoadScene")]
public class LoadScene : RBMonoBehaviour, ITriggerAction
{
    [SerializeField]
    private string sceneName;

    [SerializeField]
    private bool skipFade;

    public void ExecuteAction()
    {
        SceneLoader.LoadScene(sceneName, null, skipFade);
    }

    public void HandleTriggerEvent(Collider2D touchingCollider)
    {
        this.ExecuteAction();
    }
}
