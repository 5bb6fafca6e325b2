/*
 * After initialization, shows every active WorldObject under this object in demo mode and hides
 * them otherwise; children that are already inactive are not found.
 */
using UnityEngine;

public class DemoWOGroup : RBMonoBehaviour
{
	protected override void LateInitialize()
	{
		SetDemoObjectActive(ApplicationManager.IsInDemoMode);
	}

	private void SetDemoObjectActive(bool active)
	{
		WorldObject[] components = GetComponentsInChildren<WorldObject>();
		foreach (WorldObject component in components)
		{
			component.gameObject.SetActive(active);
		}
	}
}
