/*
 * Heavy single shot that can take the place of the primary attack. It plays the turret fire
 * animation and sound, applies strong recoil and bloom, and on the authority fires one
 * armor-piercing bullet for 30 times damage. The hit is tagged as special-skill damage. Like the
 * normal primary, it lasts 0.5 seconds divided by attack speed and then returns to the main state.
 */
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using Path = System.IO.Path;

namespace Liberator
{
    class PrimaryOverride : EntityStates.BaseSkillState
    {
        float baseDuration = 0.5f;
        float damageCoefficient = 30f;
        string muzzle = "Muzzle";
        float duration;
        /// <summary>
        /// Loaded in a field initializer, so the load happens each time a state instance is
        /// created.
        /// </summary>
        GameObject muzzleflash = Prefabs.Load<GameObject>("RoR2/Base/Commando/HitsparkCommandoShotgun.prefab");
        GameObject hiteffect = Prefabs.sniperImpactVFX;
        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1.5 this is about 0.33 seconds.
            duration = baseDuration / attackSpeedStat;
            Fire();
        }
        void Fire()
        {
            // The animation plays on the "Turret" layer, and its speed is set by the "M1"
            // parameter over 0.3 seconds.
            base.PlayAnimation("Turret", "Fire", "M1", 0.3f);
            AkSoundEngine.PostEvent("Play_Liberator_Sniper_Attack", gameObject);

            EffectManager.SimpleMuzzleFlash(muzzleflash, gameObject, muzzle, false);
            // About seven times the recoil of the normal primary, with bloom of 5 instead of 0.5,
            // to reflect the 30x damage.
            float recoilUsed = 4.5f;
            base.AddRecoil(-1f * recoilUsed, -1.5f * recoilUsed, -0.25f * recoilUsed, 0.25f * recoilUsed);
            base.characterBody.AddSpreadBloom(5f);
            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                float spread = 0.085f * 0.5f;
                new BulletAttack
                {
                    bulletCount = 1u,
                    aimVector = aimRay.direction,
                    origin = aimRay.origin,
                    damage = damageStat * damageCoefficient,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericSpecial | DamageType.BypassArmor,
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
                    radius = 0.18f,
                    sniper = false,
                    stopperMask = LayerIndex.CommonMasks.bullet,
                    weapon = null,
                    tracerEffectPrefab = Prefabs.sniperTracer2,
                    spreadPitchScale = 1f,
                    spreadYawScale = 1f,
                    hitEffectPrefab = hiteffect,
                }.Fire();
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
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
