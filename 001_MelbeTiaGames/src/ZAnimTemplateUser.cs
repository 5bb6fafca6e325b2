/*
 * Every frame, in edit mode too, assigns the template's generated controller to this object's
 * Animator when both the template and an Animator are present.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ZAnimTemplateUser : RBMonoBehaviour
{
    [Tooltip("The AnimTemplate to use.")]
    [SerializeField]
    private AnimTemplate template;

    private void Update()
    {
        if (this.template != null)
        {
            var animator = this.GetComponent<Animator>();

            if (animator != null)
            {
                animator.runtimeAnimatorController = this.template.GeneratedController;
            }
        }
    }
}
