using UnityEngine;

/// <summary>
/// Base class of the game's scripts. The engine's Awake and Start are sealed here and turned into
/// the overridable <see cref="Initialize"/> (from Awake: components and own state, so others can
/// find this one) and <see cref="LateInitialize"/> (from Start: everything that needs the other
/// objects initialized). <see cref="HasStarted"/> turns true once LateInitialize has run.
/// </summary>
public class RBMonoBehaviour : MonoBehaviour
{
    /// <summary>
    /// Gets a value indicating whether Start, and with it <see cref="LateInitialize"/>, has run.
    /// </summary>
    public bool HasStarted { get; private set; }

    /// <summary>
    /// Called from Awake: set up this object's own state.
    /// </summary>
    protected virtual void Initialize()
    {
    }

    /// <summary>
    /// Called from Start, before the first Update: set up what depends on other objects.
    /// </summary>
    protected virtual void LateInitialize()
    {
    }

    /// <summary>
    /// The engine's editor message that restores a component's default values.
    /// </summary>
    protected virtual void Reset()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    private void Awake()
    {
        this.Initialize();
    }

    private void Start()
    {
        this.LateInitialize();
        this.HasStarted = true;
    }
}
