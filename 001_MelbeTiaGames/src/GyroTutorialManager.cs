using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The first level - teaches about weapons and enemies.
/// </summary>
public class GyroTutorialManager : GameLevelManager
{
    [Header("Gryo Tutorial")]
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("The source for the rumble loop")]
    private RumbleSource rumbleLoopSource = null;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    private CinematicManager introCinematic = null;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    private CinematicManager nailCinematic = null;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    private CinematicManager abandonBeginCinematic = null;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    private CinematicManager abandonEndCinematic = null;

    [NotNull]
    [SerializeField]
    private DialogueNode hintForHammer = null;

    [NotNull]
    [SerializeField]
    private DialogueNode hintForDash = null;

    [NotNull]
    [SerializeField]
    private OnOffSwitch nailToEndHammerShout = null;

    [NotNull]
    [SerializeField]
    private OnOffSwitch nailToStartDashShout = null;

    [NotNull]
    [SerializeField]
    private OnOffSwitch hatchButton = null;

    [NotNull]
    [SerializeField]
    private MelbeTiaGames.Tools.Trigger dashCheckTrigger = null;

    [SerializeField]
    private Character[] sludges = null;

    // Coroutines will trigger hints to spoken by the companion if the player doesn't do a specific thing.
    private Coroutine hammerHintCoroutine;
    private Coroutine dashHintCoroutine;

    // We need a clone of the rumble loop source so we can change the rumble info.
    private RumbleInfo rumbleLoopClone;

    // Booleans is keep track of the GyroTutorial progression
    private bool hasStartedNailCinematic;
    private bool hasStartedAbandonShipBeginCinematic;
    private bool hasStartedAbandonShipEndCinematic;
    private bool watchForHatchButtonOff;

    /// <summary>
    /// Guarded so that attack and traversal triggers firing more than once start the cinematic only
    /// once.
    /// </summary>
    public void StartAbandonShipBeginCinematic()
    {
        if (!this.hasStartedAbandonShipBeginCinematic)
        {
            this.hasStartedAbandonShipBeginCinematic = true;
            this.watchForHatchButtonOff = true;
            this.abandonBeginCinematic.StartCinematic();
        }
    }

    protected override void OnEnterRunning()
    {
        base.OnEnterRunning();

        // The HUD is hidden only when the spawned HUD is of the HUD type.
        HUD hud = this.SpawnedHUD as HUD;
        if (hud != null)
        {
            hud.HideElementsForGyroTutorial();
        }

        // Start the first cinematic, which will bring the Hero and Companion, along with turning off the HUD.
        this.introCinematic.StartCinematic(0.0f);

        // Protect our little hero
        this.SetHeroCheatsEnabled(true);

        // Clone our rumble info so it doesn't modify the prefab itself
        this.rumbleLoopClone = Object.Instantiate<RumbleInfo>(this.rumbleLoopSource.Info);
        this.rumbleLoopSource.Info = this.rumbleLoopClone;

        this.nailToEndHammerShout.TurnOnEvent.AddListener(this.EndHammerHint);
        this.nailToStartDashShout.TurnOnEvent.AddListener(this.StartDashHint);
        this.dashCheckTrigger.EnterEvent.AddListener(this.EndDashHint);

        // Attach to finished events of the nail and abandon cinematics
        this.nailCinematic.CinematicComplete += this.StartHammerHint;
        this.abandonEndCinematic.CinematicComplete += this.HandleAbandonEndCinematicComplete;
    }

    /// <summary>
    /// Cheats are removed before the base saves the inventory and unloads, so the hero leaves with
    /// full health and normal energy.
    /// </summary>
    protected override void OnScenePreUnloaded()
    {
        this.SetHeroCheatsEnabled(false);

        base.OnScenePreUnloaded();
    }

    private void SetHeroCheatsEnabled(bool enabled)
    {
        HealthUser healthUser = this.LastSpawnedHero.HealthUser;
        healthUser.SetInvincible(enabled);

        // Unfortunately cheats don't run every frame, so if we turn cheats off, we also need to heal the hero.
        if (!enabled)
        {
            healthUser.Health.Heal(healthUser.Health.MaxHealth);
        }

        // Disable energy drain
        EnergyUser energyUser = this.LastSpawnedHero.GetComponent<EnergyUser>();
        // Cheats is copied out, modified and written back as a whole, which suggests a value type
        // where editing in place would be lost.
        Energy.CheatFlags cheats = energyUser.Energy.Cheats;
        cheats.InfiniteEnergy = enabled;
        energyUser.Energy.Cheats = cheats;
    }

    protected override void Update()
    {
        base.Update();

        // If the intro is done, wait for all enemies to be dead before starting the Nail cinematic
        if (!this.hasStartedNailCinematic &&
            !this.introCinematic.IsRunning &&
            this.AllSludgesAreDead())
        {
            this.StartNailCinematic();
        }

        // The AbandonShipBegin is triggered by either an attack or traversal trigger. Watch for the button being turned off
        // to trigger the ending cinematic.
        if (this.watchForHatchButtonOff &&
            !this.hatchButton.IsOn &&
            !this.hasStartedAbandonShipEndCinematic &&
            !this.abandonBeginCinematic.IsRunning)
        {
            this.hasStartedAbandonShipEndCinematic = true;
            this.StartCoroutine(this.WaitThenStartCinematic(0.5f, this.abandonEndCinematic));
        }
    }

    private void StartNailCinematic()
    {
        this.hasStartedNailCinematic = true;

        this.nailCinematic.StartCinematic();

        // Start rumble as the nail cinematic plays out
        Rumble intenseRumble = new Rumble();
        // Screen shake only, with no controller force feedback. The abandon-end stage raises the
        // shake from 1 to 3.
        intenseRumble.ForceFeedback = ForceFeedbackIntensities.Zero;
        intenseRumble.ScreenShake = new ScreenShakeIntensities(new Vector2(1.0f, 1.0f), 3);
        this.rumbleLoopClone.RumbleSettings = intenseRumble;
    }

    private void StartHammerHint()
    {
        this.hammerHintCoroutine = this.StartCoroutine(this.WaitAndShoutHint(5.0f, 10.0f, this.hintForHammer));
    }

    private void EndHammerHint()
    {
        // This assumes StartHammerHint already ran. A null coroutine here would be passed straight
        // to StopCoroutine.
        this.StopCoroutine(this.hammerHintCoroutine);
    }

    private void StartDashHint()
    {
        this.dashHintCoroutine = this.StartCoroutine(this.WaitAndShoutHint(5.0f, 10.0f, this.hintForDash));
        // The dash trigger is active only while the dash hint is pending, and it is switched off
        // again on first entry.
        this.dashCheckTrigger.gameObject.SetActive(true);
    }

    private void EndDashHint(Collider2D collider)
    {
        this.StopCoroutine(this.dashHintCoroutine);
        this.dashCheckTrigger.gameObject.SetActive(false);
    }

    /// <summary>
    /// Coroutine to wait for the companion to be out of dialogue, and then speak the hint node.
    /// </summary>
    /// <returns>The and speak hint.</returns>
    /// <param name="firstWaitDuration">First wait duration.</param>
    /// <param name="waitDurationAfterFirst">Wait duration after first. These are set separately because you want to give a bit more leeway after the first hint check.</param>
    /// <param name="hintNode">Hint node.</param>
    private IEnumerator WaitAndShoutHint(float firstWaitDuration, float waitDurationAfterFirst, DialogueNode hintNode)
    {
        bool firstWaitComplete = false;
        // Repeats until stopped externally. The first shout waits 5s and later ones 10s. A busy
        // companion delays the shout to the next interval without shortening the wait.
        while (true)
        {
            float waitDuration = (firstWaitComplete == false) ? firstWaitDuration : waitDurationAfterFirst;
            yield return new WaitForSeconds(waitDuration);

            Companion companion = this.LastSpawnedHero.Companion;
            if (companion != null)
            {
                // If the companion isn't already shouting, shout the dialog and mark the first wait complete.
                if (!companion.IsSpeaking)
                {
                    float dialogLingerTime = 3.0f;
                    companion.Talk(hintNode, dialogLingerTime);
                    firstWaitComplete = true;
                }
            }
        }
    }

    private void HandleAbandonEndCinematicComplete()
    {
        // Start rumble as we abandon in earnest
        Rumble intenseRumble = new Rumble();
        intenseRumble.ForceFeedback = ForceFeedbackIntensities.Zero;
        intenseRumble.ScreenShake = new ScreenShakeIntensities(new Vector2(3.0f, 3.0f), 3);
        this.rumbleLoopClone.RumbleSettings = intenseRumble;
    }

    private IEnumerator WaitThenStartCinematic(float waitTime, CinematicManager cinematic)
    {
        yield return new WaitForSeconds(waitTime);
        cinematic.StartCinematic();
    }

    private bool AllSludgesAreDead()
    {
        // An empty array counts as all dead, so the nail cinematic would start right after the
        // intro.
        for (int i = 0; i < this.sludges.Length; ++i)
        {
            if (this.sludges[i] != null)
            {
                return false;
            }
        }

        return true;
    }
}
