/*
 * On entering, only the authority fires one blast centered radius units ahead of the body, dealing
 * damageStat times damageCoefficient with no falloff. FixedUpdate then returns the machine to its
 * main state once fixedAge reaches duration. BasicMeleeSkillState inherits all of this unchanged.
 */
using EntityStates;
using RoR2;

namespace Liberator
{
    /// <summary>
    /// On entry the authority blasts enemies in front of the body once; the state returns to main
    /// after its duration.
    /// </summary>
    class MeleeSkillState : BaseSkillState
    {
        public float damageCoefficient = 2f;
        public float duration = 0.5f;
        public float radius = 3f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                new BlastAttack
                {
                    // Because the center is pushed out by radius, the sphere reaches forward from
                    // the body's own position: radius 3 covers from 0 to 6 units ahead.
                    position = transform.position + characterDirection.forward * radius,
                    attacker = gameObject,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    baseDamage = damageStat * damageCoefficient,
                    radius = radius,
                    crit = RollCrit(),
                    falloffModel = BlastAttack.FalloffModel.None,
                    procCoefficient = 1f,
                    teamIndex = teamComponent.teamIndex,
                    damageType = DamageTypeCombo.GenericPrimary
                }.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }
    }

    class BasicMeleeSkillState : MeleeSkillState
    {
    }
}
