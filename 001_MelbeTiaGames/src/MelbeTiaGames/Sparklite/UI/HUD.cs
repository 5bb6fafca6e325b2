/*
 * Drives the in-game heads-up display for one watched player. Each frame, Update reads the player
 * object's health, energy, inventory and hero state and pushes them into the health and energy
 * bars, the equip-slot icons, the currency counters and a widget-use view that follows the fighter
 * on screen. The watched player and its Fighter component are looked up lazily and cached.
 * LateInitialize subscribes the buff status icons to the fighter's BuffUser events, and OnDisable
 * unsubscribes them. The GoTo methods switch between title, cinematic, playing and end-screen
 * layouts by toggling one shared set of in-game elements, while FadeIn and FadeOut tween the main
 * canvas group and cancel each other's running tween.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using System.Collections.Generic;
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using MelbeTiaGames.Tools.Fungus;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class HUD : UIDialog
    {
        [NotNull]
        [Tooltip("The canvas group associated with the primary HUD elements (guns, health, etc.)")]
        [SerializeField]
        private CanvasGroup mainCanvasGroup;

        [NotNull]
        [Tooltip("The health bar for the associated player.")]
        [SerializeField]
        private SegmentedFillBar healthBar;

        [NotNull]
        [Tooltip("The status icons for buffs")]
        [SerializeField]
        private List<BuffStatusIcon> buffStatusIcons;

        [NotNull]
        [Tooltip("The energy bar for the associated player.")]
        [SerializeField]
        private SegmentedFillBar energyBar;

        [Tooltip("The view for displaying all currencies.")]
        [SerializeField]
        private List<CurrencyView> currencyViews;

        [NotNull]
        [Tooltip("The Container for HP and Energy. This is only needed for the Caspar Demo, since we turned it off during title.")]
        [SerializeField]
        private RectTransform energyHPContainer;

        [NotNull]
        [Tooltip("The Title Image used for the Caspar Demo.")]
        [SerializeField]
        private Image titleImage;

        [Header("Hero HUD")]
        [NotNull]
        [SerializeField]
        private UIWidget heroEquipsHUD;

        [NotNull]
        [Tooltip("The Container for GadgetDisplay. This is only needed for the Caspar Demo, since we turned it off during title.")]
        [SerializeField]
        private RectTransform gadgetDisplay;

        [NotNull]
        [SerializeField]
        [Tooltip("The icon that shows the players equipped Gadget in the HUD")]
        private Image gadgetIconImage;

        [NotNull]
        [Tooltip("The Container for GunDisplay. This is only needed for the Caspar Demo, since we turned it off during title.")]
        [SerializeField]
        private RectTransform gunDisplay;

        [NotNull]
        [SerializeField]
        [Tooltip("The icon that shows the players equipped Gun in the HUD")]
        private Image gunIconImage;

        [NotNull]
        [Tooltip("The Container for WidgetDisplay.")]
        [SerializeField]
        private RectTransform widgetDisplay;

        [NotNull]
        [SerializeField]
        [Tooltip("The icon that shows the players equipped Widget in the HUD")]
        private Image widgetIconImage;

        [NotNull]
        [Tooltip("The Container for the Use Companion HUD element.")]
        [SerializeField]
        private RectTransform useCompanionDisplay;

        [NotNull]
        [SerializeField]
        private UIWidget robotEquipsHUD;

        [NotNull]
        [Tooltip("The Container for robot clawfisher.")]
        [SerializeField]
        private RectTransform clawfisherDisplay;

        [NotNull]
        [Tooltip("The Container for robot clawfisher.")]
        [SerializeField]
        private RectTransform muckvacDisplay;

        [NotNull]
        [Tooltip("The Container for robot clawfisher.")]
        [SerializeField]
        private RectTransform sparklightDisplay;

        [NotNull]
        [Tooltip("Reference to the WidgetUseView widget.")]
        [SerializeField]
        private WidgetUseView widgetUseView;

        [Header("Boss, Cinematics, Misc")]
        [NotNull]
        [Tooltip("Reference to the BossDisplay UI.")]
        [SerializeField]
        private BossDisplay bossDisplay;

        [NotNull]
        [Tooltip("The press start text element used for the Caspar Demo.")]
        [SerializeField]
        private TextMeshProUGUI pressStartText;

        [NotNull]
        [Tooltip("The intro cinematic text element used for the Caspar Demo.")]
        [SerializeField]
        private TextMeshProUGUI introCinematicText;

        [NotNull]
        [Tooltip("The dialog that pops up for new items")]
        [SerializeField]
        private RewardDialog rewardDialog;

        [NotNull]
        [Tooltip("The widget that pops up when near an Interactable")]
        [SerializeField]
        private InteractView interactView;

        [NotNull]
        [Tooltip("The dialog that pops up when attempting to purchase a shop item")]
        [SerializeField]
        private PurchaseDialog purchaseDialog;

        [NotNull]
        [Tooltip("Text that can be displayed like a toast message. For debug purposes.")]
        [SerializeField]
        private Text debugToastText;

        [NotNull]
        [Tooltip("Container for all the debug information we want to show when toggled on")]
        [SerializeField]
        private GameObject debugInfoContainer;

        [NotNull]
        [Tooltip("Text to show the current room.")]
        [SerializeField]
        private Text debugRoomText;

        private Player watchedPlayer;
        private Fighter watchedFighter;
        /// <summary>
        /// Last tweens started by FadeIn and FadeOut; each method kills the other's tween so the
        /// two never fight over the canvas group's alpha. Nothing resets these fields, so once one
        /// has been set, the opposite method no longer snaps alpha to its start value and fades
        /// from whatever alpha is current.
        /// </summary>
        private Tweener activeFadeInTween;
        private Tweener activeFadeOutTween;

        /// <summary>
        /// Caches Player.Primary on first read; while the result is still null, each later read
        /// tries again.
        /// </summary>
        public Player WatchedPlayer
        {
            get
            {
                if (this.watchedPlayer == null)
                {
                    this.watchedPlayer = Player.Primary;
                }

                return this.watchedPlayer;
            }
        }

        /// <summary>
        /// Resolves the Fighter component on the watched player's object once and caches it. While
        /// there is no player or player object yet, it returns null and repeats the lookup on the
        /// next read.
        /// </summary>
        private Fighter WatchedFighter
        {
            get
            {
                if (this.watchedFighter == null)
                {
                    var player = this.WatchedPlayer;
                    if (player != null && player.PlayerObject != null)
                    {
                        this.watchedFighter = player.PlayerObject.GetComponent<Fighter>();
                    }
                }

                return this.watchedFighter;
            }
        }

        /// <summary>
        /// The hidden state belongs to the global debug flag, not to this HUD;
        /// RecheckDebugVisibility is what applies it to the canvas group.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return SparkliteDebug.IsHUDHidden;
            }
        }

        /// <summary>
        /// Title layout: hides the in-game elements and shows the title image and the press-start
        /// text. The title fades to full alpha over 1 s after a 1 s delay, and the press-start text
        /// pulses in an endless yoyo loop, 3 s each way.
        /// </summary>
        public void GoToDemoTitle()
        {
            this.SetInGameHUDElementsActive(false);
            this.titleImage.gameObject.SetActive(true);
            this.pressStartText.gameObject.SetActive(true);
            this.introCinematicText.gameObject.SetActive(false);

            this.titleImage.DOFade(1.0f, 1.0f).SetDelay(1.0f);
            this.pressStartText.DOFade(1.0f, 3.0f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }

        /// <summary>
        /// Shows only the intro cinematic text, fading it to full alpha over 1 s after a 1 s delay;
        /// the title and press-start objects are deactivated, but their tweens are left as they
        /// are.
        /// </summary>
        public void GoToCinematic()
        {
            this.SetInGameHUDElementsActive(false);
            this.titleImage.gameObject.SetActive(false);
            this.pressStartText.gameObject.SetActive(false);
            this.introCinematicText.gameObject.SetActive(true);

            this.introCinematicText.DOFade(1.0f, 1.0f).SetDelay(1.0f);
        }

        /// <summary>
        /// Restores the HP/energy container and the always-shown currency views. The gadget and gun
        /// displays end up inactive, and UpdateHeroEquipSlots turns each one back on in Update when
        /// its slot holds an item. The title, press-start and intro texts are faded to zero alpha,
        /// so a later GoToDemoTitle or GoToCinematic fade starts from transparent.
        /// </summary>
        public void GoToPlaying()
        {
            this.energyHPContainer.gameObject.SetActive(true);
            this.SetCurrencyViewsVisible(true);

            // Changed these to take after the boss display. The problem was that Cast battle on the caspar demo
            // was replacing the gadget and gun displays when it found no boss, causing it so remain blank on restart demo,
            // and on boss death.
            this.gadgetDisplay.gameObject.SetActive(true);
            this.gadgetDisplay.gameObject.SetActive(false);
            this.gunDisplay.gameObject.SetActive(false);

            this.titleImage.gameObject.SetActive(false);
            this.pressStartText.gameObject.SetActive(false);
            this.introCinematicText.gameObject.SetActive(false);
            this.titleImage.DOFade(0.0f, 1.0f);
            this.pressStartText.DOFade(0.0f, 1.0f);
            this.introCinematicText.DOFade(0.0f, 1.0f);
        }

        /// <summary>
        /// End-screen layout: in-game elements, title, press-start and intro texts are all
        /// deactivated, and no tweens are started.
        /// </summary>
        public void GoToEndScreen()
        {
            this.SetInGameHUDElementsActive(false);
            this.titleImage.gameObject.SetActive(false);
            this.pressStartText.gameObject.SetActive(false);
            this.introCinematicText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the in-game element group is hidden; the title and cinematic elements keep whatever
        /// state they already had.
        /// </summary>
        public void HideElementsForGyroTutorial()
        {
            this.SetInGameHUDElementsActive(false);
        }

        /// <summary>
        /// Skipped while the debug flag hides the HUD, leaving the alpha that
        /// RecheckDebugVisibility set. Example: FadeOut(0.5f) called mid fade-in kills that fade-in
        /// and tweens from the alpha it had reached down to 0 over 0.5 s. If FadeIn has never run,
        /// alpha is first snapped to 1.
        /// </summary>
        public void FadeOut(float duration = 0.5f)
        {
            if (this.IsHidden)
            {
                return;
            }

            if (this.activeFadeInTween != null)
            {
                this.activeFadeInTween.Kill();
            }
            else
            {
                this.mainCanvasGroup.alpha = 1.0f;
            }

            this.activeFadeOutTween = this.mainCanvasGroup.DOFade(0.0f, duration);
        }

        /// <summary>
        /// Mirror of FadeOut: a running or past fade-out tween is killed and the fade starts from
        /// the current alpha. Alpha is snapped to 0 only when FadeOut has never been called.
        /// </summary>
        public void FadeIn(float duration = 0.5f)
        {
            if (this.IsHidden)
            {
                return;
            }

            if (this.activeFadeOutTween != null)
            {
                this.activeFadeOutTween.Kill();
            }
            else
            {
                this.mainCanvasGroup.alpha = 0.0f;
            }

            this.activeFadeInTween = this.mainCanvasGroup.DOFade(1.0f, duration);
        }

        /// <summary>
        /// Applies the debug hidden flag instantly, overriding any fade in progress. It also
        /// enables or disables the sprite renderer on a scene object named RechargeIcon, which is
        /// searched for by name on every call and skipped when none exists.
        /// </summary>
        public void RecheckDebugVisibility()
        {
            float alpha = this.IsHidden ? 0.0f : 1.0f;
            this.mainCanvasGroup.alpha = alpha;

            var pip = GameObject.Find("RechargeIcon");
            if (pip != null)
            {
                pip.GetComponent<SpriteRenderer>().enabled = !this.IsHidden;
            }
        }

        public void ShowRewardDialog(Reward reward, UnityAction closedCallback)
        {
            this.rewardDialog.Show();
            this.rewardDialog.SetData(reward, closedCallback);
        }

        /// <summary>
        /// Passing true includes inactive children, so the view is found even while hidden; the
        /// search runs on every call, with no caching.
        /// </summary>
        public DialogueNodeView GetDialogueNodeView()
        {
            return this.transform.GetComponentInChildren<DialogueNodeView>(true);
        }

        public void ShowInteractPrompt(Interactable interactable)
        {
            // The cost is passed only when the interactable reports one; otherwise null goes in
            // its place.
            this.interactView.ShowInteractable(interactable.DisplayInfo.Name, interactable.InteractPrompt, interactable.HasCost ? interactable.InteractCost : null);
        }

        public void HideInteractPrompt()
        {
            this.interactView.Hide();
        }

        public void ShowPurchaseDialog(Interactable shopItem, InteractableUser user, UnityAction purchaseCallback)
        {
            // Passes the HUD's watched player along with the user who triggered the purchase.
            this.purchaseDialog.ShowPurchaseable(shopItem, user, this.WatchedPlayer, purchaseCallback);
        }

        public void HidePurchaseDialog()
        {
            this.purchaseDialog.Hide();
        }

        // Currency Views
        public void ShowCurrencyView(Currency currencyToShow)
        {
            foreach (var currencyView in this.currencyViews)
            {
                if (currencyView.CurrencyCategory == currencyToShow)
                {
                    currencyView.ShowCurrencyBriefly();
                }
            }
        }

        /// <summary>
        /// Any tweens already on the text are killed, so a new toast restarts cleanly. The text
        /// then fades in over 0.25 s, and a separate fade-out of 0.25 s starts secondsToDisplay
        /// seconds after the call. Example: with 2, the text is fully visible from 0.25 s to 2 s
        /// and gone by 2.25 s.
        /// </summary>
        public void ShowDebugToast(string stringToDisplay, float secondsToDisplay)
        {
            this.debugToastText.text = stringToDisplay;
            this.debugToastText.DOKill();
            var sequence = DOTween.Sequence();
            var fadeIn = this.debugToastText.DOFade(1.0f, 0.25f);
            sequence.Append(fadeIn);
            this.debugToastText.DOFade(0.0f, 0.25f).SetDelay(secondsToDisplay);
            sequence.Play();
        }

        public void ToggleDebugDisplay()
        {
            this.debugInfoContainer.SetActive(!this.debugInfoContainer.activeSelf);
        }

        public void SetRoomText(string roomName)
        {
            this.debugRoomText.text = roomName;
        }

        public void ShowBossDisplay(Boss boss)
        {
            this.bossDisplay.SetBoss(boss);
            this.bossDisplay.Show();
        }

        public void HideBossDisplay()
        {
            this.bossDisplay.Hide();
        }

        /// <summary>
        /// After base setup, shows the always-shown currency views, applies the debug hidden flag
        /// and hooks the watched fighter's BuffUser events to the status icons. RefreshAllBuffs
        /// then syncs the icons with buffs that are already active, because the events only report
        /// later changes. This step dereferences the watched fighter directly, so the player object
        /// and its Fighter must exist by now.
        /// </summary>
        protected override void LateInitialize()
        {
            base.LateInitialize();

            this.SetCurrencyViewsVisible(true);
            this.RecheckDebugVisibility();

            var expectedWatchFighter = this.WatchedFighter.GetExpectedComponent<BuffUser>();
            expectedWatchFighter.BuffApplied += this.DisplayBuff;
            expectedWatchFighter.BuffRemoved += this.HideBuff;
            this.RefreshAllBuffs(expectedWatchFighter.ActiveBuffs);
        }

        /// <summary>
        /// Removes the same two handlers that LateInitialize added. The null check skips this when
        /// no fighter can be resolved, and reading WatchedFighter here may itself resolve and cache
        /// one.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            if (this.WatchedFighter != null)
            {
                var expectedWatchFighter = this.WatchedFighter.GetExpectedComponent<BuffUser>();
                expectedWatchFighter.BuffApplied -= this.DisplayBuff;
                expectedWatchFighter.BuffRemoved -= this.HideBuff;
            }
        }

        /// <summary>
        /// Editor reset hook: fills healthBar with the first SegmentedFillBar found on this object
        /// or its children.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            this.healthBar = this.GetComponentInChildren<SegmentedFillBar>();
        }

        /// <summary>
        /// Per-frame sync. It is skipped while there is no player, no player object, or no Hero
        /// component on that object; the equip and widget helpers below treat the watched fighter
        /// as a Hero and rely on this check.
        /// </summary>
        private void Update()
        {
            if (!this.WatchedPlayer?.PlayerObject || !this.WatchedPlayer.PlayerObject.HasComponent<Hero>())
            {
                return;
            }

            var healthuser = this.WatchedPlayer.PlayerObject.GetComponent<HealthUser>();
            // One segment per point of max health, rounded up: max health 5.5 gives 6 segments,
            // and FillPercentage then fills the current share of them.
            this.healthBar.TotalSubdivisions = Mathf.CeilToInt(healthuser.Health.MaxHealth);
            this.healthBar.FillPercentage = healthuser.Health.CurrentHealthPercentage;

            // The energy bar is active only while the inventory holds an item that uses energy;
            // otherwise it is switched off each frame.
            if (this.WatchedPlayer.PlayerObject.GetComponent<InventoryUser>().Inventory.HasItemThatUsesEnergy())
            {
                this.energyBar.gameObject.SetActive(true);
                var energyUser = this.WatchedPlayer.PlayerObject.GetComponent<EnergyUser>();
                Energy energy = energyUser.Energy;
                this.energyBar.TotalSubdivisions = energy.MaxEnergy;
                this.energyBar.FillPercentage = energy.CurrentEnergyPercentage;
                // The grid's constraint count follows the segment count; max energy 4 gives a
                // constraint of 4, so the fixed row or column count matches the segments.
                this.energyBar.GetComponentInChildren<GridLayoutGroup>().constraintCount = this.energyBar.TotalSubdivisions;
            }
            else
            {
                this.energyBar.gameObject.SetActive(false);
            }

            this.UpdateEquipSlots();
            this.UpdateCurrencyViews();
            this.UpdateWidgetUse();
        }

        /// <summary>
        /// Switches between the hero and robot equip panels depending on whether the hero is
        /// controlling its companion. Because IsShown is checked first, Show and Hide run only on
        /// the frame the state changes, while slot contents are refreshed every frame. The
        /// use-companion prompt is active only when the hero has a companion and the loaded save
        /// has unlocked it; with no save data it stays inactive.
        /// </summary>
        private void UpdateEquipSlots()
        {
            var hero = this.WatchedFighter as Hero;
            if (!hero.IsControllingCompanion)
            {
                if (!this.heroEquipsHUD.IsShown)
                {
                    this.heroEquipsHUD.Show();
                    this.robotEquipsHUD.Hide();
                }

                this.UpdateHeroEquipSlots(hero);
            }
            else if (hero.IsControllingCompanion)
            {
                if (!this.robotEquipsHUD.IsShown)
                {
                    this.heroEquipsHUD.Hide();
                    this.robotEquipsHUD.Show();
                }

                this.UpdateRobotEquipSlots(hero.Companion);
            }

            SaveGameData saveData = ApplicationManager.Instance.CurrentSaveGameData;
            bool hasUnlockedRobot = saveData != null && saveData.HasUnlockedCompanion;
            this.useCompanionDisplay.gameObject.SetActive(hero.Companion != null && hasUnlockedRobot);
        }

        /// <summary>
        /// Slot 0 drives the gun display and slot 1 the gadget display. Each display is active
        /// exactly when its slot is filled, and its icon is set to the item's reward sprite. The
        /// widget display also writes the widget's charge count into a child named Text, which is
        /// looked up by name each frame.
        /// </summary>
        private void UpdateHeroEquipSlots(Hero hero)
        {
            // Weapon item (index 0)
            // Write this like this instead of a single statement, for readability
            bool shouldHaveDisplay = hero.EquippedItems[0] != null;
            this.gunDisplay.gameObject.SetActive(shouldHaveDisplay);
            if (shouldHaveDisplay)
            {
                this.SetHUDGadgetDisplayIcon(this.gunIconImage, hero.EquippedItems[0].Data.RewardSprite);
            }

            // Gadget item (index 1)
            bool shouldShowGadget = hero.EquippedItems[1] != null;
            this.gadgetDisplay.gameObject.SetActive(shouldShowGadget);
            if (shouldShowGadget)
            {
                this.SetHUDGadgetDisplayIcon(this.gadgetIconImage, hero.EquippedItems[1].Data.RewardSprite);
            }

            bool shouldShowWidget = hero.EquippedWidget != null;
            this.widgetDisplay.gameObject.SetActive(shouldShowWidget);
            if (shouldShowWidget)
            {
                this.SetHUDGadgetDisplayIcon(this.widgetIconImage, hero.EquippedWidget.Data.RewardSprite);
                var numChargesText = this.widgetDisplay.Find("Text").GetComponent<TextMeshProUGUI>();
                numChargesText.text = hero.EquippedWidget.NumCharges.ToString();
            }
        }

        /// <summary>
        /// With preserveAspect set, SetNativeSize resizes the image to the sprite's own size, so
        /// the icon's size follows the sprite rather than a fixed rect.
        /// </summary>
        private void SetHUDGadgetDisplayIcon(Image image, Sprite sprite)
        {
            image.sprite = sprite;
            image.preserveAspect = true;
            image.SetNativeSize();
        }

        /// <summary>
        /// Each robot ability display is active only while the companion reports that ability as
        /// available; all three are re-evaluated every frame.
        /// </summary>
        private void UpdateRobotEquipSlots(Companion companion)
        {
            this.muckvacDisplay.gameObject.SetActive(companion.IsMuckVacAbilityAvailable());
            this.clawfisherDisplay.gameObject.SetActive(companion.IsClawFisherAbilityAvailable());
            this.sparklightDisplay.gameObject.SetActive(companion.IsSparkLightAbilityAvailable());
        }

        /// <summary>
        /// A view is active only when visible is true and the view is flagged AlwaysShow. Views
        /// without the flag are switched off even when true is passed.
        /// </summary>
        private void SetCurrencyViewsVisible(bool visible)
        {
            foreach (var currencyView in this.currencyViews)
            {
                currencyView.gameObject.SetActive(currencyView.AlwaysShow && visible);
            }
        }

        /// <summary>
        /// Copies each currency amount from the player's inventory into its view every frame,
        /// comparing before SetValue so a flash happens only on a change. Example: 10 coins last
        /// frame and 12 now sets 12 and flashes once; the next frame sees 12 again and only re-sets
        /// it.
        /// </summary>
        private void UpdateCurrencyViews()
        {
            InventoryUser heroInventoryUser = this.WatchedPlayer.PlayerObject.GetComponent<InventoryUser>();
            foreach (var currencyView in this.currencyViews)
            {
                int amount = heroInventoryUser.Inventory.GetAmountOfCurrency(currencyView.CurrencyCategory);
                var changed = (currencyView.Value != amount);
                currencyView.SetValue(amount);
                if (changed)
                {
                    currencyView.ShowCurrencyBriefly();
                }
            }
        }

        /// <summary>
        /// Positions the widget-use view over the fighter. The fighter's world position becomes a
        /// viewport point (0 to 1 per axis), is scaled by the HUD's sizeDelta into HUD units, and
        /// is shifted back by half the view's size to centre it. Example: viewport (0.5, 0.5) on a
        /// 1920x1080 HUD with a 200x50 view gives (860, 515), and the top offset lifts it to (860,
        /// 555).
        /// </summary>
        private void UpdateWidgetUse()
        {
            Vector2 widgetWorldPosition = this.CameraToShowOn.WorldToViewportPoint(this.WatchedFighter.Root.TopDownPosition.WorldSpaceVector);
            Vector2 hudSize = this.RectTransform.sizeDelta;
            Vector2 widgetUseSize = this.widgetUseView.RectTransform.sizeDelta;
            Vector2 hudPosition = new Vector2(widgetWorldPosition.x * hudSize.x, widgetWorldPosition.y * hudSize.y) - (widgetUseSize / 2.0f);
            Vector2 topOffset = Vector2.up * 40.0f;
            Vector2 undersideOffset = Vector2.down * 16.0f;

            // If there is not enough room to display the text on top, show it on the underside
            Vector2 offset = (hudPosition + topOffset).y > hudSize.y - widgetUseSize.y ? undersideOffset : topOffset;
            // Flip example with the same sizes: viewport y 0.97 gives 1022.6, and adding 40 makes
            // 1062.6, which is above the limit of 1080 - 50 = 1030, so the view is placed 16 units
            // down instead.
            this.widgetUseView.RectTransform.anchoredPosition = hudPosition + offset;

            // Position is updated every frame even while the view is hidden, but the view is shown
            // only while a Hero is actively using an equipped widget. Show and Hide are guarded by
            // IsShown so they fire only when that state changes.
            if (this.WatchedFighter is Hero hero && hero.IsUsingWidget && hero.EquippedWidget != null)
            {
                if (!this.widgetUseView.IsShown)
                {
                    this.widgetUseView.Show();
                }

                this.widgetUseView.UpdateView(hero.EquippedWidget, hero.WidgetChargePercent);
            }
            else
            {
                if (this.widgetUseView.IsShown)
                {
                    this.widgetUseView.Hide();
                }
            }
        }

        /// <summary>
        /// Turns on every status icon mapped to the applied template; a buff with no matching icon
        /// is ignored.
        /// </summary>
        private void DisplayBuff(BuffTemplate buffTemplateToDisplay)
        {
            foreach (var buffStatusIcon in this.buffStatusIcons)
            {
                if (buffStatusIcon.BuffToDisplay == buffTemplateToDisplay)
                {
                    buffStatusIcon.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Uses the same matching as DisplayBuff, but skips list entries that are null or
        /// destroyed.
        /// </summary>
        private void HideBuff(BuffTemplate buffTemplateToHide)
        {
            foreach (var buffStatusIcon in this.buffStatusIcons)
            {
                if (buffStatusIcon != null
                    && buffStatusIcon.BuffToDisplay == buffTemplateToHide)
                {
                    buffStatusIcon.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Switches every icon off, then turns on each icon whose template matches any active buff.
        /// The icons therefore reflect the full list, including buffs applied before the handlers
        /// were attached; two buffs with the same template light the same icon.
        /// </summary>
        private void RefreshAllBuffs(List<Buff> buffsToDisplay)
        {
            foreach (var buffStatusIcon in this.buffStatusIcons)
            {
                buffStatusIcon.gameObject.SetActive(false);
            }

            foreach (var buff in buffsToDisplay)
            {
                foreach (var buffStatusIcon in this.buffStatusIcons)
                {
                    if (buffStatusIcon.BuffToDisplay == buff.Template)
                    {
                        buffStatusIcon.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the HP/energy container, the currency views and the gadget, gun and widget
        /// displays as one group. The hero and robot equip panels and the use-companion display are
        /// not touched here.
        /// </summary>
        private void SetInGameHUDElementsActive(bool active)
        {
            this.energyHPContainer.gameObject.SetActive(active);
            this.SetCurrencyViewsVisible(active);
            this.gadgetDisplay.gameObject.SetActive(active);
            this.gunDisplay.gameObject.SetActive(active);
            this.widgetDisplay.gameObject.SetActive(active);
        }
    }
}
