/*
 * Runs a short vent burst around the character. On the server it damages every living enemy within
 * 15 units and knocks each one outward in proportion to its mass. A colored vent effect is
 * parented to the character for the burst, and the state returns to the main state after 0.65
 * seconds. Nothing but death can interrupt it.
 */
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using System;
using Path = System.IO.Path;

namespace Liberator
{
    class BunkerSecondary : EntityStates.BaseSkillState
    {
        Behaviour behaviour;
        /// <summary>
        /// Sets both the state length and the particle duration of the vent effect, so the visuals
        /// end when the state does.
        /// </summary>
        float duration = 0.65f;
        GameObject effectInstance;
        public override void OnEnter()
        {
            base.OnEnter();
            behaviour = base.GetComponent<Behaviour>();
            AkSoundEngine.PostEvent("Play_commando_shift", gameObject);
            // The effect is parented to the character so it follows it, and it is destroyed in
            // OnExit.
            effectInstance = UnityEngine.Object.Instantiate<GameObject>(Prefabs.ventEffectColored, base.transform.position, UnityEngine.Quaternion.identity, base.transform);
            // Places the vent 1.5 units below the character's origin and pitches it -90 degrees.
            effectInstance.transform.localPosition = UnityEngine.Vector3.up * -1.5f;
            effectInstance.transform.localRotation = UnityEngine.Quaternion.Euler(-90f, 0f, 0f);
            effectInstance.GetComponent<RoR2.ScaleParticleSystemDuration>().newDuration = duration;
            float radius = 15f;
            // Damage and knockback are applied only on the server; clients only show the effect
            // and play the sound.
            if (NetworkServer.active)
            {
                SphereSearch sphereSearch = new SphereSearch();
                sphereSearch.origin = base.transform.position;
                sphereSearch.radius = radius;
                sphereSearch.mask = LayerIndex.entityPrecise.mask;
                // Keeps hurtboxes on enemy teams only and one hurtbox per entity, so each target
                // is hit once however many colliders it has.
                HurtBox[] hurtBoxes = sphereSearch.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(base.teamComponent.teamIndex)).FilterCandidatesByDistinctHurtBoxEntities().OrderCandidatesByDistance().GetHurtBoxes();
                foreach (HurtBox hurtBox in hurtBoxes)
                {
                    if (hurtBox.healthComponent.alive)
                    {
                        // Stays 0 when the body has neither a character motor nor a rigidbody
                        // motor, and then the force vector is zero.
                        float mass = 0f;
                        RoR2.RigidbodyMotor rigidbodyMotor = hurtBox.healthComponent.GetComponent<RoR2.RigidbodyMotor>();
                        if (hurtBox.healthComponent.body.characterMotor)
                        {
                            mass = hurtBox.healthComponent.body.characterMotor.mass;
                        }
                        else if (rigidbodyMotor)
                        {
                            mass = rigidbodyMotor.mass;
                        }
                        DamageInfo damageInfo = new DamageInfo();
                        damageInfo.position = hurtBox.transform.position;
                        damageInfo.attacker = base.gameObject;
                        damageInfo.procCoefficient = 1f;
                        damageInfo.damage = damageStat * 1.5f;
                        damageInfo.crit = base.RollCrit();
                        damageInfo.damageType = DamageTypeCombo.GenericSecondary;
                        // The push points from the character to the target and scales with mass,
                        // so heavy and light enemies move about equally far. For example, mass 200
                        // with a knockbackCoeff of 10 gives a force of 2000 along that direction.
                        damageInfo.force = (hurtBox.transform.position - base.transform.position).normalized * mass * behaviour.knockbackCoeff;
                        // Stops the target from refusing the push.
                        damageInfo.canRejectForce = false;
                        hurtBox.healthComponent.TakeDamage(damageInfo);
                    }
                }
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // The guard covers the case where the effect has already been destroyed.
            if (effectInstance)
                EntityStates.EntityState.Destroy(effectInstance);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.Death;
        }
    }
}
