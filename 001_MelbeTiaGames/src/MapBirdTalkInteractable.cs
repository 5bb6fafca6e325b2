using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Talk interactable for the Map Bird in the Tutorial.
/// <para>
/// This interactable, after an initial message, allows the player to have full map information. This is done by
/// making all 'knownButUnseen' rooms to seen. Any 'unknown' ones are blank.
/// </para>
/// </summary>
public class MapBirdTalkInteractable : TalkInteractable
{
    protected override void Initialize()
    {
        base.Initialize();
        this.RootCompleteCallback.AddListener(this.HandleRootDialogComplete);
    }

    private void HandleRootDialogComplete()
    {
        // The current user's Fighter is assumed to be a Hero; any other type throws on the cast.
        this.RevealMapForHero((Hero)this.CurrentUser.Fighter);
    }

    private void RevealMapForHero(Hero hero)
    {
        // Rooms already Explored stay as they are; every other room in the zone becomes
        // KnownButUnseen.
        var allRoomsInLevel = ((GameLevelManager)Singleton<LevelManager>.Instance).Zone.AllRooms;

        foreach (var room in allRoomsInLevel)
        {
            if (Singleton<ApplicationManager>.Instance.CurrentSaveGameData.GetRoomExploredStatus(room) !=
                RoomExplorationStatus.Explored)
            {
                Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SetRoomExploredStatus(
                    room,
                    RoomExplorationStatus.KnownButUnseen);
            }
        }
    }
}
