using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine.Events;

/// <summary>
/// Talk interactable for the tutorial exit portal. Once it is spoken with, it exits the tutorial level.
/// </summary>
public class ExitTutorialTalkInteractable : TalkInteractable
{
    protected override void Initialize()
    {
        base.Initialize();

        this.RootCompleteCallback.AddListener(this.ExitTutorial);
    }

    private void ExitTutorial()
    {
        // Disable this interactable so that it can only be interacted with once. Otherwise, ExitTutorial is called again when
        // the level reloads.
        this.enabled = false;

        SceneLoader.LoadScene("Town", null, false);
    }
}
