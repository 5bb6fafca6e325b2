using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A Portal that leads to another Scene. Not procedural generated.
/// </summary>
public class PortalToScene : Portal
{
    [SerializeField, Tooltip("The optional scene to load")]
    private string sceneToLoad;

    /// <summary>
    /// There is no in-scene destination, so Connectedness rests only on sceneToLoad.
    /// </summary>
    public override Portal DestinationPortal
    {
        get
        {
            return null;
        }
        set
        {
            // Empty
        }
    }

    public override Portal.ConnectionDirection Connectedness
    {
        get
        {
            // Both a null and an empty scene name mean the portal goes nowhere.
            return string.IsNullOrEmpty(this.sceneToLoad)
                 ? Portal.ConnectionDirection.None
                 : Portal.ConnectionDirection.OneWay;
        }
    }

    public string SceneToLoad
    {
        get
        {
            return this.sceneToLoad;
        }
        set
        {
            this.sceneToLoad = value;
        }
    }

    /// <summary>
    /// Port the user to the destination of this portal.
    /// </summary>
    /// <returns><c>true</c>, if user to destination was ported, <c>false</c> otherwise.</returns>
    /// <param name="baseController">Base controller.</param>
    public override bool PortUserToDestination(BaseController2D baseController)
    {
        if (string.IsNullOrEmpty(this.SceneToLoad))
        {
            string.Format(
                "Portal on [{0}] is trying to port object [{1}], but portal has no specified scene.",
                this.gameObject.name,
                baseController.gameObject.name);
			return false;
        }
        
        // This portal's own ID is passed on, presumably so the loaded scene can pick the arrival
        // point, together with the category variant.
        ApplicationManager.Instance.LoadScene(this.SceneToLoad, this.DestinationCategoryVariant, this.PortalID);

        return true;
    }
}
