/*
 * Fires a pair of homing micro-missiles at the tracked target. When the state starts it takes the
 * target from Behaviour, starts the missile animation and plays a sound. After a fixed 0.35
 * seconds it fires one missile from each side muzzle, angled 25 degrees outward, and it exits once
 * the missiles have fired and the full duration has passed. Without a target, the shot does
 * nothing but the state still runs.
 */
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using RoR2.Projectile;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using Path = System.IO.Path;

namespace Liberator
{
    class Secondary : LiberatorState
    {
        float fireDuration => 0.35f;
        float duration;
        bool hasFired = false;
        GameObject muzzleFlash = Prefabs.missileMuzzleEffect;
        GameObject target;
        GameObject projectile = Prefabs.microMissile;
        Transform muzzleL;
        Transform muzzleR;
        bool played;
        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1 this gives 0.7 seconds. At attack speed 2 it gives 0.35, the same
            // moment the missiles fire, so the state ends on that same tick.
            duration = fireDuration * 2 / attackSpeedStat;
            // The target is taken once, so switching targets during the state does not change
            // where the missiles go.
            target = behaviour.trackingTarget ? behaviour.trackingTarget.gameObject : null;
            PlayAnimation("Missile", "Start", "Utility", fireDuration);
            muzzleL = FindModelChild("misMuzzleL");
            muzzleR = FindModelChild("misMuzzleR");
            AkSoundEngine.PostEvent("Play_Liberator_Missile_On", gameObject);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The firing time ignores attack speed, so missiles always leave 0.35 seconds after
            // entering.
            if (!hasFired && base.fixedAge >= fireDuration)
            {
                hasFired = true;
                // The left muzzle gets -1 and the right gets 1, which turns each missile 25
                // degrees to its own side.
                FireProjectile(muzzleL, -1f);
                FireProjectile(muzzleR, 1f);
            }
            if (base.isAuthority && base.fixedAge >= duration && hasFired)
            {
                outer.SetNextStateToMain();
            }
        }
        void FireProjectile(Transform muzzle, float mult)
        {
            // With no target, no missiles, flash or attack sound are produced.
            if (!target) return;
            // Stops the attack sound from playing twice, since this method runs once for each
            // muzzle.
            if (!played)
            {
                played = true;
                AkSoundEngine.PostEvent("Play_Liberator_Missile_Attack", gameObject);
            }
            // Runs on every client, before the authority check, so everyone sees the flash.
            EffectManager.SimpleEffect(muzzleFlash, muzzle.position, Quaternion.identity, false);
            if (!isAuthority) return;
            // Each missile deals 3 times damage with force 150. A fuse override of -1 and the
            // chosen target are passed to the projectile.
            ProjectileManager.instance.FireProjectile(projectile, muzzle.position, Quaternion.LookRotation(Quaternion.AngleAxis(25f * mult, Vector3.up) * GetAimRay().direction), gameObject, damageStat * 3, 150f, RollCrit(), target: target, fuseOverride: -1f, damageType: DamageTypeCombo.GenericSecondary | DamageType.BypassArmor);
        }

        public override void OnExit()
        {
            AkSoundEngine.PostEvent("Play_Liberator_Missile_Off", gameObject);
            PlayAnimation("Missile", "End", "Utility", fireDuration);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }

    }
}
