/*
 * Shows a statue for one enemy type once the current save records enough kills against that enemy,
 * and blanks it otherwise. Setting SourceInfo, or late initialization when info is set, runs
 * RefreshStatue. RefreshStatue reads the kill count from the save game, sets the sprite and its
 * offset, and fills in the talk interactable's name, description and kill count. Every refresh
 * then checks whether the save's favored enemy ID matches this statue's health-user ID. On a match
 * it copies the info to the linked display statue and turns that statue's rune on.
 */
using BitStrap;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;

public class BioLabStatue : Doodad
{
    /// <summary>
    /// With a value of 1, a single recorded kill reveals the statue and zero kills keeps it blank.
    /// </summary>
    private const int NumKillsNeededToShowStatue = 1;
    
    [Header("BioLab Statute")][SerializeField]
    private BioLabStatueInfo sourceInfo;

    [SerializeField, NotNull]
    private SpriteRenderer statueSpriteRenderer;

    [SerializeField, NotNull]
    private SpriteRenderer runeSpriteRenderer;
    
    [SerializeField]
    private BioLabStatueTalkInteractable talkInteractable;

    [SerializeField, Tooltip("Reference to the display statue, which shows their favored enemy")]
    private BioLabStatue displayStatue;
    
    /// <summary>
    /// Base local position of the statue sprite, captured in LateInitialize; each visible refresh
    /// places the sprite at this base plus the info's Offset, so repeated refreshes do not stack
    /// offsets.
    /// </summary>
    private Vector3 statuteSpriteRendererStartingLocalOffset;

    public string StatueEnemyHealthUserID => sourceInfo.HealthUserID;

    public BioLabStatueInfo SourceInfo
    {
        get => sourceInfo;
        // Assigning new info refreshes at once, which is how RefreshDisplayStatue pushes this
        // statue's info into the display statue.
        set
        {
            sourceInfo = value;
            RefreshStatue();
        }
    }

    private int NumKills
    {
        get
        {
            // The save game manager is read only in play mode; in the editor the zero result makes
            // RefreshStatue take its hidden branch.
            if (!Application.isPlaying)
            {
                return 0;
            }
            
            var numKills = Singleton<SaveGameManager>.Instance.GetCurrentSaveGame()
                .GetKillsAgainstEnemy(StatueEnemyHealthUserID);
            
            return numKills;
        }
    }

    public void SetDamageBonusOn(bool isOn)
    {
        runeSpriteRenderer.gameObject.SetActive(isOn);
    }

    public void RefreshDisplayStatue()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        // The display statue is changed only when this statue's enemy is the save's favored one;
        // otherwise it is left as it was.
        bool isDisplayedStatue = Singleton<SaveGameManager>.Instance.GetCurrentSaveGame().FavoredEnemyOffenseID == StatueEnemyHealthUserID;
        if (isDisplayedStatue && displayStatue != null)
        {
            displayStatue.SourceInfo = sourceInfo;
            displayStatue.SetDamageBonusOn(true);
        }
    }
    
    protected override void LateInitialize()
    {
        // Captured before the first RefreshStatue so the stored base is the authored position, not
        // one already shifted by an info offset.
        statuteSpriteRendererStartingLocalOffset = statueSpriteRenderer.transform.localPosition;
        base.LateInitialize();
        if (sourceInfo != null)
        {
            RefreshStatue();
        }
    }
    
    [ContextMenu("RefreshStatue")]
    [BitStrap.Button]
    private void RefreshStatue()
    {
        // Too few kills or no info clears the sprite and disables the talk trigger, leaving
        // nothing to interact with.
        if (NumKills < NumKillsNeededToShowStatue || sourceInfo == null)
        {
            statueSpriteRenderer.sprite = null;
            talkInteractable.SetInteractTriggerEnabled(false);
            talkInteractable.DisplayName = null;
        }
        else
        {
            statueSpriteRenderer.sprite = sourceInfo.DisplaySprite;
            statueSpriteRenderer.transform.localPosition = statuteSpriteRendererStartingLocalOffset + sourceInfo.Offset;
            
            talkInteractable.SetInteractTriggerEnabled(true);
            talkInteractable.StatueEnemyName = sourceInfo.EnemyName.GetFormattedString();
            talkInteractable.StatueEnemyDescription = sourceInfo.EnemyDescription.GetFormattedString();
            talkInteractable.NumKills = NumKills;
            talkInteractable.DisplayName = sourceInfo.EnemyName;
        }

        // Runs after either branch, so the favored-enemy check happens on every refresh.
        RefreshDisplayStatue();
    }
}
