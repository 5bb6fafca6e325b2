/*
 * Builds a level whose HUD comes from HudPrefab, then tests how the HUD tracks the hero, shows
 * reward and purchase dialogs, and fades the boss bar. BuildLevel adds the prefab to the base
 * level so that Start spawns it, and the Hud property reads the spawned HUD back from the level
 * manager. Heroes, items, currencies and the inventory come from the EconomyTest base. The
 * currency views built by CurrencyView are given display times of 0 for scrap and 1 for sparklite,
 * which decide which count stays visible in the first test.
 */
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Economy;
using MelbeTiaGames.Tools.Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.Menus
{
    /// <summary>
    /// Job 37: the HUD a level spawns for the primary player's hero, and the reward and purchase dialogs it shows.
    /// </summary>
    public class HudTests : EconomyTest
    {
        /// <summary>
        /// Valid only after Start has spawned the HUD from the level built by BuildLevel.
        /// </summary>
        private HUD Hud
        {
            get { return (HUD)LevelManager.Instance.SpawnedHUD; }
        }

        /// <summary>
        /// The HUD follows the hero: a health bar of one segment a point of maximum health, filled as the hero's health; the energy
        /// bar only once an item uses energy (here a gun); the scrap count always shown, the sparklite count only
        /// briefly after a change.
        /// </summary>
        [Fact]
        public void TheHudFollowsTheHerosHealthCurrenciesAndEquipment()
        {
            // The gun's energy cost is set before Start, so the gun that is added later counts as
            // an item that uses energy.
            this.Gun.Get<EnergyCost>("energyCost").Set("baseCost", 1);
            this.Start();
            SegmentedFillBar health = this.Hud.Get<SegmentedFillBar>("healthBar");
            SegmentedFillBar energy = this.Hud.Get<SegmentedFillBar>("energyBar");
            List<CurrencyView> currencies = this.Hud.Get<List<CurrencyView>>("currencyViews");
            EngineLoop.RunFrame();
            // Ten segments for the hero's 10 maximum health points, fully filled.
            Assert.Equal(10, health.TotalSubdivisions);
            Assert.Equal(1f, health.FillPercentage);
            Assert.False(energy.gameObject.activeSelf);
            Assert.True(currencies[0].gameObject.activeSelf);
            // The sparklite count starts hidden because nothing has changed it yet, while scrap is
            // shown from the start.
            Assert.False(currencies[1].gameObject.activeSelf);

            // The health patch raises maximum health to 12 while health stays at 10. The fill is
            // therefore 10 / 12 ≈ 0.833, compared to three decimal places.
            this.Hero.PatchBoard.EquipPatch(this.HealthPatch, 0);
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 25));
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Sparklite, 3));
            this.Inventory.AddReward(this.Gun);
            EngineLoop.RunFrame();
            Assert.Equal(12, health.TotalSubdivisions);
            Assert.Equal(10f / 12f, health.FillPercentage, 3);
            Assert.True(energy.gameObject.activeSelf);
            Assert.Equal(10, energy.TotalSubdivisions);
            Assert.Equal(25, currencies[0].Value);
            // The currency views show new amounts after one frame. Sparklite becomes visible
            // because its amount changed.
            Assert.Equal(3, currencies[1].Value);
            Assert.True(currencies[1].gameObject.activeSelf);
            // The sparklite view hides itself again once its display time has passed after the
            // change, and the scrap view stays shown.
            RunUntil(() => !currencies[1].gameObject.activeSelf, 40);
            Assert.True(currencies[0].gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A reward's dialog names it and types what it does; Submit first finishes the typing, then closes the
        /// dialog and calls back. A shop item's purchase dialog shows its prompt and description; Submit does nothing
        /// while the hero cannot pay and Cancel closes it; with the money, Submit charges the cost and calls back.
        /// </summary>
        [Fact]
        public void RewardAndPurchaseDialogsWaitForThePlayersChoice()
        {
            // The reward's texts are set before Start.
            this.Cog.Set("displayName", MenuPrefabs.String("Cog")).Set("textWhenAcquired", MenuPrefabs.String("Used to invent gadgets."));
            this.Start();
            this.GoldCard.Set("descriptionText", MenuPrefabs.String("Shines."));
            int calls = 0;
            this.Hud.ShowRewardDialog(this.Cog, () => calls++);
            // After 0.3 seconds the description is still being typed, so it does not yet equal the
            // full text.
            Screens.Wait(0.3f);
            RewardDialog reward = this.Hud.Get<RewardDialog>("rewardDialog");
            Assert.Equal("Cog", Screens.TextOf(reward.transform.Find("Title")));
            Assert.NotEqual("Used to invent gadgets.", Screens.TextOf(reward.transform.Find("Text")));
            // The first Submit only completes the typing and keeps the dialog open. The second
            // Submit closes it and calls the callback, exactly once.
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Assert.Equal("Used to invent gadgets.", Screens.TextOf(reward.transform.Find("Text")));
            Assert.True(reward.IsShown);
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Assert.False(reward.IsShown);
            Assert.Equal(1, calls);

            int purchases = 0;
            ShopItemInteractable shop = Object.Instantiate(Objects.Prefab("Shop", go => go.AddComponent<ShopItemInteractable>().Set("rewardToGive", this.GoldCard).Set("interactPrompt", MenuPrefabs.String("Buy")))).GetComponent<ShopItemInteractable>();
            // The cost is 30 scrap. The hero starts with none, as the final balance shows.
            shop.InteractCost = new CurrencyAmount(this.Scrap, 30);
            this.Hud.ShowPurchaseDialog(shop, this.Hero.GetComponent<InteractableUser>(), () => purchases++);
            PurchaseDialog purchase = this.Hud.Get<PurchaseDialog>("purchaseDialog");
            Screens.Wait(0.3f);
            Assert.Equal("Buy", Screens.TextOf(purchase.transform.Find("Prompt")));
            Assert.Equal("Shines.", Screens.TextOf(purchase.transform.Find("Description")));
            // Submit is ignored while the hero cannot pay, and Cancel closes the dialog without a
            // purchase.
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Assert.True(purchase.IsShown);
            Screens.Press(RewiredConsts.Action.UI_Cancel);
            Assert.False(purchase.IsShown);

            // Adding 40 scrap makes a balance of 40. Buying at 30 leaves 10, which proves that the
            // cost was charged once.
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 40));
            this.Hud.ShowPurchaseDialog(shop, this.Hero.GetComponent<InteractableUser>(), () => purchases++);
            Screens.Wait(0.3f);
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Assert.False(purchase.IsShown);
            Assert.Equal(1, purchases);
            Assert.Equal(10, this.Inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The boss bar, shown again before its fade-out ends, fades back in and stays shown.
        /// </summary>
        [Fact]
        public void BossBarShownAgainWhileFadingOutStaysShown()
        {
            this.Start();
            BossDisplay bar = this.Hud.Get<BossDisplay>("bossDisplay");
            // Shown for a second, then hidden for 0.1 seconds into its fade-out, then shown again.
            // A second later it must be active at full alpha, so the running fade-out must not end
            // up hiding the bar.
            bar.Show();
            Screens.Wait(1f);
            bar.Hide();
            Screens.Wait(0.1f);
            bar.Show();
            Screens.Wait(1f);
            Assert.True(bar.gameObject.activeInHierarchy);
            Assert.Equal(1f, bar.Alpha);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <inheritdoc/>
        protected override GameLevelManager BuildLevel()
        {
            // Keeps the base level and only sets its HUD prefab.
            return base.BuildLevel().Set("hudPrefab", this.HudPrefab());
        }

        /// <summary>
        /// Builds a HUD prefab in which every field of the HUD gets an object. Fields the tests do
        /// not check are filled in loops with bare objects, images, widgets and text components
        /// named after the field.
        /// </summary>
        private UIDialog HudPrefab()
        {
            return Objects.Prefab(
                "HUD",
                go =>
                {
                    go.AddComponent<RectTransform>();
                    go.AddComponent<Canvas>();
                    GameObject energyBar = MenuPrefabs.UI(go, "EnergyBar");
                    MenuPrefabs.UI(energyBar, "Segments", typeof(GridLayoutGroup));
                    GameObject widgetDisplay = MenuPrefabs.UI(go, "WidgetDisplay");
                    MenuPrefabs.UI(widgetDisplay, "Text", typeof(TextMeshProUGUI));
                    GameObject boss = MenuPrefabs.UI(go, "Boss");
                    MenuPrefabs.UI(boss, "Health", typeof(Slider));
                    GameObject reward = MenuPrefabs.UI(go, "RewardDialog");
                    // The reward dialog starts inactive, so it stays hidden until
                    // ShowRewardDialog.
                    reward.SetActive(false);
                    GameObject dialog = MenuPrefabs.UI(go, "PurchaseDialog");
                    // The same purchase dialog instance is given both to the interact view and to
                    // the HUD, so both open one dialog.
                    PurchaseDialog purchase = dialog.AddComponent<PurchaseDialog>().Set("purchasePromptText", MenuPrefabs.Text(dialog, "Prompt")).Set("descriptionText", MenuPrefabs.Text(dialog, "Description"));
                    HUD hud = go.AddComponent<HUD>()
                        .Set("mainCanvasGroup", go.AddComponent<CanvasGroup>())
                        .Set("healthBar", MenuPrefabs.UI(go, "HealthBar").AddComponent<SegmentedFillBar>().Set("fillImage", MenuPrefabs.Image(go, "HealthFill")))
                        .Set("energyBar", energyBar.AddComponent<SegmentedFillBar>())
                        .Set("currencyViews", new List<CurrencyView> { this.CurrencyView(go, this.Scrap, 0f), this.CurrencyView(go, this.Sparklite, 1f) })
                        .Set("widgetDisplay", widgetDisplay.transform)
                        .Set("widgetUseView", MenuPrefabs.UI(go, "WidgetUse").AddComponent<WidgetUseView>().Set("widgetIcon", MenuPrefabs.Image(go, "UseIcon")).Set("circleImage", MenuPrefabs.Image(go, "UseCircle")))
                        .Set("bossDisplay", boss.AddComponent<BossDisplay>())
                        .Set("rewardDialog", reward.AddComponent<RewardDialog>().Set("titleText", MenuPrefabs.Text(reward, "Title")).Set("descriptionText", MenuPrefabs.Text(reward, "Text")))
                        .Set("interactView", MenuPrefabs.UI(go, "InteractView").AddComponent<InteractView>()
                            .Set("interactableDisplay", MenuPrefabs.Widget(go, "Display"))
                            .Set("interactButton", MenuPrefabs.Widget(go, "InteractButton"))
                            .Set("nameText", MenuPrefabs.Text(go, "Name"))
                            .Set("promptText", MenuPrefabs.Text(go, "Prompt"))
                            .Set("costView", this.CurrencyView(go, this.Scrap, 0f))
                            .Set("purchaseDialog", purchase))
                        .Set("purchaseDialog", purchase)
                        .Set("debugInfoContainer", MenuPrefabs.UI(go, "DebugInfo"));
                    foreach (string field in new[] { "energyHPContainer", "gadgetDisplay", "gunDisplay", "useCompanionDisplay", "clawfisherDisplay", "muckvacDisplay", "sparklightDisplay" })
                    {
                        hud.Set(field, MenuPrefabs.UI(go, field).transform);
                    }

                    foreach (string field in new[] { "titleImage", "gadgetIconImage", "gunIconImage", "widgetIconImage" })
                    {
                        hud.Set(field, MenuPrefabs.Image(go, field));
                    }

                    foreach (string field in new[] { "heroEquipsHUD", "robotEquipsHUD" })
                    {
                        hud.Set(field, MenuPrefabs.Widget(go, field));
                    }

                    foreach (string field in new[] { "pressStartText", "introCinematicText" })
                    {
                        hud.Set(field, MenuPrefabs.UI(go, field, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
                    }

                    foreach (string field in new[] { "debugToastText", "debugRoomText" })
                    {
                        hud.Set(field, MenuPrefabs.UI(go, field, typeof(Text)).GetComponent<Text>());
                    }
                }).GetComponent<UIDialog>();
        }

        /// <summary>
        /// Builds a currency view named after its currency, with a CanvasGroup, a count text
        /// starting at "0", and an icon. In the tests, scrap with display time 0 stays shown, and
        /// sparklite with 1 appears only briefly after a change.
        /// </summary>
        private CurrencyView CurrencyView(GameObject parent, Currency currency, float displayTime)
        {
            GameObject view = MenuPrefabs.UI(parent, currency.name, typeof(CanvasGroup));
            return view.AddComponent<CurrencyView>()
                .Set("currencyCategory", currency)
                .Set("displayTime", displayTime)
                .Set("countText", MenuPrefabs.Text(view, "Count").Set("gameString", MenuPrefabs.String("0")))
                .Set("icon", MenuPrefabs.Image(view, "Icon"));
        }
    }
}
