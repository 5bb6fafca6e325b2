/*
 * Pressing Space starts a coroutine that builds one melee knockback DamageInfo (4 damage, friendly
 * fire and self-damage allowed). It runs each configured test in order, waiting timeBetweenTests
 * seconds after each. A test sets its own force, normalizes its direction and damages the victim's
 * HealthUser with the victim itself as owner; a victim with no HealthUser is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KnockbackTester : RBMonoBehaviour
{
    [SerializeField]
    private float timeBetweenTests;

    [SerializeField]
    private KnockbackTest[] knockbackTests;

     private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            StartCoroutine(this.PerformTests());
        }
    }

    private IEnumerator PerformTests()
    {
        // A fresh instance is made on each press; pressing Space during a run starts a parallel
        // coroutine with its own DamageInfo.
        DamageInfo damageInfo = ScriptableObject.CreateInstance<DamageInfo>();
        damageInfo.Amount = 4;
        damageInfo.DefaultForce = 1200;
        damageInfo.Reaction = DamageInfo.HitReaction.Knockback;
        damageInfo.Method = DamageInfo.DamageMethod.Melee;
        damageInfo.AllowFriendlyFire = true;
        damageInfo.AllowDamageToOwner = true;

        for (int testIndex = 0; testIndex < this.knockbackTests.Length; testIndex++)
        {
            this.knockbackTests[testIndex].Execute(damageInfo);

            yield return new WaitForSeconds(this.timeBetweenTests);
        }
    }

    [System.Serializable]
    private struct KnockbackTest
    {
        public WorldObject Victim;
        public float Force;
        public Vector3 Direction;

        public void Execute(DamageInfo damageInfo)
        {
            // This changes the shared DamageInfo, so the initial 1200 is replaced by the first
            // test's force before any damage is dealt.
            damageInfo.DefaultForce = this.Force;

            // Apply damage
            HealthUser healthUser = this.Victim.GetComponent<HealthUser>();
            if (healthUser != null)
            {
                TopDown2DVector normalizedDirection = new TopDown2DVector((Vector2)this.Direction, this.Direction.z);
                normalizedDirection.Normalize();
                healthUser.Health.TakeDamage(new Damage(damageInfo, Victim.Root.TopDownPosition, normalizedDirection, new DamageOwner(this.Victim)));
            }
        }
    }
}
