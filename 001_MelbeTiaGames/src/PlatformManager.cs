using UnityEngine;

/// <summary>
/// Provides common functions used for platform specific code.
/// </summary>
public class PlatformManager : RBMonoBehaviour
{
    /// <summary>
    /// Gets a value indicating whether installation has been completed.
    /// </summary>
    /// <value>True when installation complete.</value>
    public bool InstallationCompleted 
    { 
        get
        {
            return this.installationCompleted;
        }
    }

    [SerializeField]
    private bool installationCompleted = true;

    protected override void Initialize()
    {
        base.Initialize();

        // The platform hook runs after base initialization so that platform code sees an
        // initialized object.
        this.PlatformInitialize();
    }

    private void PlatformInitialize()
    {
        // Intentionally left blank
    }
}
