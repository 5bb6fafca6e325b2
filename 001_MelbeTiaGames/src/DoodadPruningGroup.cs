/*
 * A ScriptableObject asset that prunes an array of GameObjects in two configurable steps:
 * PruneGroupFunctionID picks which members are pruned, and PruningFunctionID picks what happens to
 * each one. PruneGroup maps the first choice to a delegate and invokes it. KeepOne and
 * RandomChanceToKeep then call PruneGameObject for each member to prune, which maps the second
 * choice to destroying it, spawning fruit or swapping its AnimTemplate. Each random roll takes the
 * caller's System.Random. The static Empty instance is a shared fallback for users with no asset
 * assigned.
 */
using System;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Functions for "Pruning" groups of GameObjects, which may need to systematically affect Doodads in groups
/// (e.g. weeding all of the plants in a room).
/// </summary>
public class DoodadPruningGroup : ScriptableObject
{
    /// <summary>
    /// Chooses which members of a group survive, and PruneGroup maps each value to the private
    /// method of the same name. KeepAll is the default value, so a freshly created instance keeps
    /// everything.
    /// </summary>
    public enum PruneGroupFunctionID
    {
        KeepAll,
        KeepOne,
        RandomChanceToKeep
    }

    public enum PruningFunctionID
    {
        Destroy,
        SpawnFruit,
        ChangeAnimTemplate
    }

    private delegate void PruneGroupFunction(GameObject[] group, System.Random rng, bool forceAtLeastOneOn = false);

    private delegate void PruneGameObjectFunction(GameObject gameObject);

    /// <summary>
    /// Lazily created shared fallback returned by Empty. With default field values it uses KeepAll,
    /// so pruning through it changes nothing.
    /// </summary>
    private static DoodadPruningGroup empty;

    /// <summary>
    /// Read as a percent. KeepOne uses it directly as the single chance that any member survives,
    /// while RandomChanceToKeep rolls 100 minus it per member as the chance to prune.
    /// </summary>
    [SerializeField]
    [Tooltip("The chance to keep the doodad around (NOT to prune it)")]
    private int percentageChanceToKeep;

    [SerializeField]
    [Tooltip("The function to use to determine which GameObjects get pruned.")]
    private PruneGroupFunctionID pruneGroupFunctionID;

    [SerializeField]
    [Tooltip("The function to use when a GameObject is pruned")]
    private PruningFunctionID pruningFunctionID;

    [SerializeField]
    [MelbeTiaGames.Tools.ConditionalShow("pruningFunctionID", true, (int)PruningFunctionID.ChangeAnimTemplate)]
    [Tooltip("The AnimTemplate to swap to when pruned using the ChangeAnimTemplate Pruning function.")]
    private AnimTemplate prunedAnimTemplate;

    public static DoodadPruningGroup Empty
    {
        get
        {
            if (empty == null)
            {
                // Generate an Empty Weeding Group by default. This is done so that there shouldn't be
                // weird null exceptions if we get runtime data that isn't properly set up.
                empty = ScriptableObject.CreateInstance<DoodadPruningGroup>();
            }

            return empty;
        }
    }

    public void PruneGroup(GameObject[] group, System.Random rng, bool forceAtLeastOneOn = false)
    {
        PruneGroupFunction pruneInvokable = null;
        switch (this.pruneGroupFunctionID)
        {
            case PruneGroupFunctionID.KeepAll:
                pruneInvokable = this.KeepAll;
                break;
            case PruneGroupFunctionID.KeepOne:
                pruneInvokable = this.KeepOne;
                break;
            case PruneGroupFunctionID.RandomChanceToKeep:
                pruneInvokable = this.RandomChanceToKeep;
                break;
            // Reached only for a value outside the declared members, such as a bad serialized
            // integer, and the group is then left untouched.
            default:
                // No function was set. return.
                return;
        }

        pruneInvokable.Invoke(group, rng, forceAtLeastOneOn);
    }

    private void KeepAll(GameObject[] group, System.Random rng, bool forceAtLeastOneOn = false)
    {
        // No-op, we want to keep them all.
    }

    private void KeepOne(GameObject[] group, System.Random rng, bool forceAtLeastOneOn = false)
    {
        GameObject gameObjectToKeep = null;
        // One roll decides for the whole group. On success one random member is spared. On failure
        // gameObjectToKeep stays null and every non-null member is pruned.
        if (MelbeTiaGames.Tools.RandomUtilities.RandomChance(rng, this.percentageChanceToKeep))
        {
            gameObjectToKeep = group.GetRandomElement(rng);
        }
        else
        {
            gameObjectToKeep = null;
        }

        foreach (var gameObject in group)
        {
            if (gameObject != gameObjectToKeep)
            {
                this.PruneGameObject(gameObject);
            }
        }
    }

    private void RandomChanceToKeep(GameObject[] group, System.Random rng, bool forceAtLeastOneOn = false)
    {
        foreach (var gameObject in group)
        {
            // Example: a keep chance of 30 gives a 70 prune chance, rolled independently for each
            // member, so anywhere from none to all of them may be pruned.
            int percentageChance = 100 - this.percentageChanceToKeep;
            if (MelbeTiaGames.Tools.RandomUtilities.RandomChance(rng, percentageChance))
            {
                this.PruneGameObject(gameObject);
            }
        }
    }

    private void PruneGameObject(GameObject gameObject)
    {
        PruneGameObjectFunction pruneInvokable = null;
        switch (this.pruningFunctionID)
        {
            case PruningFunctionID.Destroy:
                pruneInvokable = this.DestroyGameObject;
                break;
            case PruningFunctionID.SpawnFruit:
                pruneInvokable = this.SpawnFruit;
                break;
            case PruningFunctionID.ChangeAnimTemplate:
                pruneInvokable = this.ChangeAnimTemplate;
                break;
            default:
                // No function was set. return.
                return;
        }

        pruneInvokable.Invoke(gameObject);
    }

    /// <summary>
    /// An object is destroyed only if it has no enabled DoorSpawner and no LootDropper with a
    /// BeatID above zero.
    /// </summary>
    private void DestroyGameObject(GameObject gameObject)
    {
        // Ideally we don't want to destroy a Geist.
		var geist = gameObject.GetComponent<DoorSpawner>();
		if (geist == null || !geist.enabled) 
		{
            var loot = gameObject.GetComponent<LootDropper>();
            if (loot == null || loot.BeatID <= 0) {
                GameObject.Destroy(gameObject);
            }
        }
    }

    private void SpawnFruit(GameObject gameObject)
    {
        var giantPlant = gameObject.GetComponent<GiantPlant>();
        // The HasFruit check stops a second spawn, because GiantPlant.SpawnFruit overwrites its
        // spawnedFruit reference.
        if (giantPlant != null && !giantPlant.HasFruit)
        {
            giantPlant.SpawnFruit();
        }
    }

    private void ChangeAnimTemplate(GameObject gameObject)
    {
        WorldObject wo = gameObject.GetComponent<WorldObject>();
        if(wo != null)
        {
            var loot = wo.GetComponent<LootDropper>();
            // This is the same BeatID guard as DestroyGameObject. After the template swap, only
            // the LootDropper component is destroyed, and the GameObject stays in place.
            if (loot == null || loot.BeatID <= 0)
            {
                wo.CurrentAnimTemplate = prunedAnimTemplate;
                if (loot != null)
                {
                    GameObject.Destroy(loot);
                }
            }
        }
    }
}
