/*
 * Keys 1–3 query this object's AnimTemplate with the parent's Spawn, Idle and Die values, and key
 * 4 queries it with this class's own Dodge value. Each value is passed as a System.Enum.
 */
using System;
using UnityEngine;

public class ZAnimTemplateUser_Child : ZAnimTemplateUser_Parent
{
    /// <summary>
    /// This private nested enum hides the parent's inherited Animations within this class, so the
    /// bare name means this enum, and the parent's values need the full qualifier.
    /// </summary>
    private enum Animations
    {
        Dodge = 0
    }

    protected void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            ZAnimTemplateUser_Parent.Animations animIndex = ZAnimTemplateUser_Parent.Animations.Spawn;
            this.QueryAnimationTemplateForEnum(animIndex);
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            ZAnimTemplateUser_Parent.Animations animIndex = ZAnimTemplateUser_Parent.Animations.Idle;
            this.QueryAnimationTemplateForEnum(animIndex);
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            ZAnimTemplateUser_Parent.Animations animIndex = ZAnimTemplateUser_Parent.Animations.Die;
            this.QueryAnimationTemplateForEnum(animIndex);
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            // Dodge and Spawn share the value 0 but are different enum types, so GetAnimFromEnum
            // receives distinct boxed values.
            Animations animIndex = ZAnimTemplateUser_Child.Animations.Dodge;
            this.QueryAnimationTemplateForEnum(animIndex);
        }
    }

    private void QueryAnimationTemplateForEnum(Enum enumeration)
    {
        bool isValidIndex = this.GetComponent<AnimTemplate>().GetAnimFromEnum(enumeration) != null;
    }
}
