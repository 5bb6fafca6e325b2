using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// ProtectionAura buff FX is spawned with the protectionAuraActor and tints the sprites of
/// the object it is attached to while it exists.
/// </summary>
public class ProtectionAuraBuffFX : FX
{
    protected override void LateInitialize()
    { 
        base.LateInitialize();
        this.HACKSetShaderEnabled(true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        this.HACKSetShaderEnabled(false);
    }

    /// <summary>
    /// Searches from the parent, so the tint goes on the nearest WorldObject above the one holding
    /// this FX. Disabling resets every sprite to white, so any earlier tint is lost.
    /// </summary>
    private void HACKSetShaderEnabled(bool enable)
    {
        var boss = this.transform.parent.GetComponentInParent<WorldObject>();
        if (boss != null)
        {
            var spriteRenderers = boss.GetSpritesContainer().GetComponentsInChildrenPooled<SpriteRenderer>(false);
            foreach (var sprite in spriteRenderers)
            {
                var color = enable ? Color.yellow : Color.white;
                sprite.color = color;
            }
            // The list comes from a pool and must be freed after use.
            ListPool.Free(spriteRenderers);
        }
        
    }
}
