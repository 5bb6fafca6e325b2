using UnityEngine;

/// <summary>
/// The wreck the hero crash lands beside in the tutorial; its radio calls out until someone
/// comes to listen.
/// </summary>
public class CrashWreckage : RBMonoBehaviour
{
    [SerializeField]
    [Tooltip("The radio's shouter.")]
    private PeriodicShouter radio;

    public void BeginRadioSpeaking()
    {
        this.radio.BeginShouting();
    }
}
