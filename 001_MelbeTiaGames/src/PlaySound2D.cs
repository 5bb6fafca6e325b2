/*
 * Plays sound as a 2D sound through the SoundManager singleton when triggered or executed.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Plays a 2D sound.
/// </summary>
[AddComponentMenu("TriggerActions/PlaySound2D")]
public class PlaySound2D : RBMonoBehaviour, ITriggerAction, INiladicAction
{
    [SerializeField]
    private SoundEffect sound;

    [SerializeField]
    private bool dontDestroyOnLoad;

    public void ExecuteAction()
    {
        SoundInstance playing = Singleton<SoundManager>.Instance.PlaySound2D(this.sound);
        if (this.dontDestroyOnLoad)
        {
            // Without this, the sound's GameObject is destroyed with the current scene on the next
            // scene load, which ends the sound.
            DontDestroyOnLoad(playing.gameObject);
        }
    }

    public void HandleTriggerEvent(Collider2D touchingCollider)
    {
        this.ExecuteAction();
    }
}
