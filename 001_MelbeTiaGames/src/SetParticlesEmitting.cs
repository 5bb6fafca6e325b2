/*
 * Starts or stops every ParticleSystem in particleSystems when triggered or executed: Play when
 * setTrue, which defaults to true, and Stop otherwise.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

[AddComponentMenu("TriggerActions/SetParticlesEmitting")]
public class SetParticlesEmitting : RBMonoBehaviour, ITriggerAction, INiladicAction
{
    [SerializeField]
    private bool setTrue = true;

    [SerializeField]
    private ParticleSystem[] particleSystems;

    public void ExecuteAction()
    {
        SaveGameData currentData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;

        foreach (var particleSystem in this.particleSystems)
        {
            if (this.setTrue)
            {
                particleSystem.Play();
            }
            else
            {
                // Stop with its default arguments also stops child systems and halts emission
                // while letting existing particles finish.
                particleSystem.Stop();
            }
        }
    }

    public void HandleTriggerEvent(Collider2D collider)
    {
        this.ExecuteAction();
    }
}
