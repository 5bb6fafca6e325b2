/*
 * Trigger action that asks the ApplicationManager singleton to load a generated scene for
 * zoneBiomeID, starting in a room of startingRoomCategory; the touching collider is ignored.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

[AddComponentMenu("TriggerActions/LoadZone")]
public class LoadZone : RBMonoBehaviour, ITriggerAction
{
    [SerializeField]
    private BiomeID zoneBiomeID;
    [SerializeField]
    private RoomInfo.Category startingRoomCategory;

    public void ExecuteAction()
    {
        Singleton<ApplicationManager>.Instance.LoadIntoGeneratedScene(this.zoneBiomeID, this.startingRoomCategory, -1, false);
    }

    public void HandleTriggerEvent(Collider2D touchingCollider)
    {
        this.ExecuteAction();
    }
}
