using System;
using UnityEngine;

/// <summary>
/// A widget the hero owns: its kind and the charges left.
/// </summary>
[Serializable]
public class Widget
{
    [SerializeField]
    private WidgetData data;

    [SerializeField]
    private int numCharges;

    /// <summary>
    /// Creates a widget of kind <paramref name="data"/> with <paramref name="numCharges"/> charges.
    /// </summary>
    public Widget(WidgetData data, int numCharges)
    {
        this.data = data;
        this.numCharges = numCharges;
    }

    /// <summary>
    /// Gets the kind of widget.
    /// </summary>
    public WidgetData Data
    {
        get { return this.data; }
    }

    /// <summary>
    /// Gets the charges left.
    /// </summary>
    public int NumCharges
    {
        get { return this.numCharges; }
    }

    /// <summary>
    /// Adds charges, as when another widget of the same kind is acquired.
    /// </summary>
    public void AddCharges(int amount)
    {
        this.numCharges += amount;
    }

    /// <summary>
    /// Uses up one charge, never going below zero.
    /// </summary>
    public void ConsumeCharge()
    {
        this.numCharges = Mathf.Max(0, this.numCharges - 1);
    }

    /// <summary>
    /// Gives <paramref name="hero"/> the widget's benefit. The charge is consumed separately,
    /// through the inventory.
    /// </summary>
    public void Execute(Hero hero)
    {
        switch (this.data.Benefit)
        {
            case WidgetData.WidgetBenefit.Heal:
                hero.HealthUser.Health.Heal(this.data.Amount);
                break;
            case WidgetData.WidgetBenefit.Revive:
                Health health = hero.HealthUser.Health;
                health.Heal(health.MaxHealth);
                break;
            case WidgetData.WidgetBenefit.RestoreEnergy:
                EnergyUser energyUser = hero.GetComponent<EnergyUser>();
                if (energyUser != null)
                {
                    energyUser.Energy.GainEnergy(this.data.Amount);
                }

                break;
            case WidgetData.WidgetBenefit.UsePrototypeItem:
                hero.SendMsg(new Hero.Messages.UseProtoWidget { protoItemData = this.data.PrototypeItem });
                break;
        }
    }
}
