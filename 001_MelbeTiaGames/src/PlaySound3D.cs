/*
 * Plays sound at a world point through the SoundManager singleton when triggered or executed, and
 * can keep the sound object alive across scene loads.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Plays a 3D sound at a given point.
/// </summary>
[AddComponentMenu("TriggerActions/PlaySound3D")]
public class PlaySound3D : RBMonoBehaviour, ITriggerAction, INiladicAction
{
    [SerializeField]
    private SoundEffect sound;

    [SerializeField]
    private Transform target;

    [SerializeField]
    private bool dontDestroyOnLoad;

    public void ExecuteAction()
    {
        // With no target assigned, the sound plays at this component's own position; the position
        // is read once per call.
        Vector3 pos = this.target != null ? this.target.position : this.transform.position;
        SoundInstance playing = Singleton<SoundManager>.Instance.PlaySoundAt(this.sound, new TopDown2DVector(pos));

        if (this.dontDestroyOnLoad)
        {
            DontDestroyOnLoad(playing.gameObject);
        }
    }

    public void HandleTriggerEvent(Collider2D touchingCollider)
    {
        this.ExecuteAction();
    }
}
