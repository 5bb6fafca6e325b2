/*
 * Base for single-use gadgets. When the item state machine enters Equipped.Execute, Use runs: it
 * spawns optional FX on the owner, then the configured doodad, and keeps that doodad in
 * SpawnedDoodad. Subclasses override SpawnGadgetDoodad or Use to change what is spawned, and their
 * own state machines then talk to the stored doodad.
 */
using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// Control a gadget, a tool that can be used once to spawn a Doodad.
/// </summary>
public abstract class Gadget : Item
{
    [Header("Gadget")]
    [SerializeField]
    [Tooltip("FX to spawn on the User when a Gadget is used.")]
    private FX ownerFXPrefab;

    [SerializeField]
    [Tooltip("The doodad that this Gadget generates when it's used.")]
    private Doodad doodadPrefab;

    protected Doodad DoodadPrefab
    {
        get { return this.doodadPrefab; }
    }

    /// <summary>
    /// Assigned by Use and null when the base SpawnGadgetDoodad finds no prefab, so readers must
    /// expect null.
    /// </summary>
    protected Doodad SpawnedDoodad
    {
        get;
        set;
    }

    /// <summary>
    /// The FX comes first, then the doodad; each use replaces the previously stored doodad.
    /// </summary>
    protected virtual void Use()
    {
        this.SpawnOwnerFX();
        this.SpawnedDoodad = this.SpawnGadgetDoodad();
    }

    protected virtual FX SpawnOwnerFX()
    {
        if (this.ownerFXPrefab != null)
        {
            return this.SpawnFX(this.ownerFXPrefab, this.Owner.transform, true);
        }

        return null;
    }

    protected virtual Doodad SpawnGadgetDoodad()
    {
        if (this.doodadPrefab != null)
        {
            return (Doodad)this.SpawnFX(this.doodadPrefab, this.Owner.transform, false);
        }

        return null;
    }

    protected class GadgetStateMachine : ItemStateMachine
    {
        protected class Equipped : ItemStateMachine.Equipped
        {
            protected class Execute : ItemStateMachine.Equipped.Execute
            {
                /// <summary>
                /// Runs on entering the Execute state; the cast assumes the state machine's user is
                /// a Gadget.
                /// </summary>
                private static void Enter(StateMachine.Instance instance)
                {
                    ((Gadget)instance.User).Use();
                }
            }
        }
    }
}
