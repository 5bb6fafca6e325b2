/*
 * Spawns a copy of the level's hero prefab 20 units to the right, makes it AI controlled and
 * strips its InteractableUser. Each frame, Update copies the original Hero's intentions onto the
 * copy and matches its energy. As a result the clone mirrors the original's inputs.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class HeroCloneController : RBMonoBehaviour {
	private Hero cloneHero;

	protected override void LateInitialize () {
		base.LateInitialize();

		this.cloneHero = GameObject.Instantiate(((GameLevelManager)LevelManager.Instance).HeroPrefab).GetComponent<Hero>();
		cloneHero.name = cloneHero.name + " - Gadget Clone";
		cloneHero.transform.position = (this.gameObject.transform.position + new Vector3(20.0f, 0.0f, 0.0f));
		cloneHero.IsAIControlled = true;
		GameObject.Destroy(cloneHero.GetComponent<InteractableUser>());
	}

	void Update () {
		Hero orig = this.gameObject.GetComponent<Hero>();
		cloneHero.WantsTo = orig.WantsTo.Clone();
		cloneHero.WantsToHero = orig.WantsToHero.Clone();
		cloneHero.WantsToHero.UseBestInteractable = false; // This prevents an infinite loop from occurring due to the below logic. Also makes more sense for the clone, since we're replicating the original Hero's wants.
		if (cloneHero.WantsToHero.StartEquippedItemUse) {
			// Blocks both starting and holding use when the selected slot holds an
			// AutonomousReplicatorDispenser, so the clone never uses that item even when the
			// original does.
			Item heldItem = cloneHero.EquippedItems[cloneHero.WantsToHero.EquippedItemSlot];
			if (heldItem is AutonomousReplicatorDispenser) {
				cloneHero.WantsToHero.StartEquippedItemUse = false;
				cloneHero.WantsToHero.MaintainEquippedItemUse = false;
			}
		}
		// The argument is the gap between the two energy levels. For example, original 50 and
		// clone 70 gives -20, which pulls the clone's energy toward the original's every frame.
		cloneHero.GetComponent<EnergyUser>().Energy.GainEnergy(orig.GetComponent<EnergyUser>().Energy.CurrentEnergy - cloneHero.GetComponent<EnergyUser>().Energy.CurrentEnergy);
	}
}
