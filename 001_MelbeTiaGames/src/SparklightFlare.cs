using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A moving, long-lived doodad that can trigger objects as collisions occur.
/// </summary>
[RequireComponent(typeof(CircleCollider2D))]
public class SparklightFlare : RBMonoBehaviour
{
    private void OnCollisionEnter2D(Collision2D other)
    {
        // Resolves to the master object, so hits on child colliders still find the lantern.
        var masterObject = other.collider.GetMasterWorldObject();
        if (masterObject &&
            masterObject.HasComponent<Lantern>())
        {
            var lantern = masterObject.GetExpectedComponent<Lantern>();
            TurnOnLantern(lantern);
        }
    }

    private void TurnOnLantern(Lantern lantern)
    {
        lantern.SendMsg(default(OnOffSwitch.Messages.TurnOn));

        // Hack to make sure only one is being turned on at a time (we don't support multiple lanterns).
        this.GetComponent<FX>().Die(false);
    }
}
