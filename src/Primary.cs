/*
 * Single-shot primary attack. On enter it fires one armor-piercing hitscan bullet for 1.8 times
 * damage, with muzzle flash, sound, recoil and bloom. It then waits 0.5 seconds, scaled down by
 * attack speed, before returning to the main state. Skill-level input can interrupt it, so a held
 * button can start the next shot.
 */
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using Path = System.IO.Path;

namespace Liberator
{
    class Primary : EntityStates.BaseSkillState
    {
        float baseDuration = 0.5f;
        float damageCoefficient = 1.8f;
        string muzzle = "Muzzle";
        float duration;
        /// <summary>
        /// The prefabs are loaded in field initializers, so the load happens each time a state
        /// instance is created.
        /// </summary>
        GameObject muzzleflash = Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/MuzzleflashBarrage.prefab");
        GameObject tracer = Prefabs.primaryTracer;
        GameObject hiteffect = Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFX.prefab") ;
        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 2 this gives 0.25 seconds between shots.
            duration = baseDuration / attackSpeedStat;
            Fire();
        }
        void Fire()
        {
            // Sound, flash, recoil and bloom run on every client. The bullet is created only where
            // the state has authority, so it is not doubled.
            AkSoundEngine.PostEvent("Play_Liberator_Attack", gameObject);
            EffectManager.SimpleMuzzleFlash(muzzleflash, gameObject, muzzle, false);
            float recoilUsed = 0.65f;
            base.AddRecoil(-1f * recoilUsed, -1.5f * recoilUsed, -0.25f * recoilUsed, 0.25f * recoilUsed);
            base.characterBody.AddSpreadBloom(0.5f);
            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                // Spread is 0.0425 degrees either way, so the bullet is almost perfectly accurate.
                float spread = 0.085f * 0.5f;
                new BulletAttack
                {
                    bulletCount = 1u,
                    aimVector = aimRay.direction,
                    origin = aimRay.origin,
                    damage = damageStat * damageCoefficient,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericPrimary | DamageType.BypassArmor,
                    falloffModel = BulletAttack.FalloffModel.None,
                    maxDistance = 300f,
                    force = 20f,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    minSpread = -spread,
                    maxSpread = spread,
                    isCrit = base.RollCrit(),
                    owner = base.gameObject,
                    muzzleName = muzzle,
                    smartCollision = false,
                    procChainMask = default(ProcChainMask),
                    procCoefficient = 1f,
                    radius = 0.08f,
                    sniper = false,
                    stopperMask = LayerIndex.CommonMasks.bullet,
                    weapon = null,
                    tracerEffectPrefab = tracer,
                    spreadPitchScale = 1f,
                    spreadYawScale = 1f,
                    hitEffectPrefab = hiteffect,
                }.Fire();
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority advances the state machine; other clients follow its state
            // changes.
            if (base.fixedAge >= duration && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.Skill;
        }

    }
}
