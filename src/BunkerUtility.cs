/*
 * Fires a sustained laser for 3 seconds. On entering it spends the full bar and blocks the bar
 * from recharging until exit. It creates a laser visual at the bunker muzzle, starts a looping
 * sound and switches the camera to aura aim. Every frame, Update points the muzzle and the laser
 * at the aim ray and ends the laser at the first world hit. FixedUpdate fires a 3.5x
 * armor-piercing bullet every fireInterval seconds. OnExit undoes each setup step in turn.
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
    class BunkerUtility : LiberatorState
    {
        float duration = 3f;
        /// <summary>
        /// Divided by attack speed in OnEnter; at 1.25 attack speed it becomes 0.24 seconds.
        /// </summary>
        float fireInterval = 0.3f;
        float damageCoefficient = 3.5f;
        /// <summary>
        /// Starts at 1 so that the first FixedUpdate fires at once whenever fireInterval is at most
        /// 1 second.
        /// </summary>
        float fireStopwatch = 1f;
        GameObject laserEffect;
        Transform laserPoint;
        Transform muzzleRoot;
        /// <summary>
        /// Playing ID of the looping laser sound, so OnExit can stop that instance alone.
        /// </summary>
        uint ID;
        CameraTargetParams.AimRequest request;
        public override void OnEnter()
        {
            base.OnEnter();
            // Keeps the bar at its spent level while the laser runs; OnExit turns charging back
            // on.
            barBehaviour.canCharge = false;
            if (NetworkServer.active)
            {
                // Only the server changes the bar.
                barBehaviour.ConsumeBar(100);
            }
            fireInterval /= attackSpeedStat;
            muzzleRoot = behaviour.bunkerChildLocator.FindChild("muzzleRoot");
            Transform muzzle = behaviour.bunkerChildLocator.FindChild("muzzle");
            laserEffect = UnityEngine.Object.Instantiate<GameObject>(Prefabs.bunkerLaser, muzzle.position, UnityEngine.Quaternion.identity, muzzle);
            ChildLocator childLocator = laserEffect.GetComponent<ChildLocator>();
            laserPoint = childLocator.FindChild("LaserEnd");
            AkSoundEngine.PostEvent("Play_Liberator_Laser_Start", gameObject);
            // Keeps the ID of the loop so it can be stopped later; the start and end sounds are
            // one-shots.
            ID = AkSoundEngine.PostEvent("Play_Liberator_Laser_Loop", gameObject);
            // The request stays active until it is disposed in OnExit.
            request = base.cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
        }
        /// <summary>
        /// Update runs every frame, so the visuals follow the aim more smoothly than the fixed-rate
        /// shots.
        /// </summary>
        public override void Update()
        {
            base.Update();
            Ray aimRay = base.GetAimRay();
            if (muzzleRoot)
            {
                Vector3 direction = aimRay.direction;
                muzzleRoot.forward = Utils.GetForwardDirection(direction);
            }
            if (laserEffect)
            {
                // The laser reaches 999 units when the raycast hits no world geometry.
                float distance = 999f;
                laserEffect.transform.forward = aimRay.direction;
                Vector3 point = aimRay.GetPoint(distance);
                // Only the world mask is tested, so the beam visually passes through characters
                // and stops on terrain.
                if (Util.CharacterRaycast(base.gameObject, aimRay, out var hitInfo, distance, LayerIndex.world.mask, QueryTriggerInteraction.UseGlobal))
                {
                    point = hitInfo.point;
                }
                laserPoint.position = point;
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            fireStopwatch += UnityEngine.Time.fixedDeltaTime;
            if (fireStopwatch >= fireInterval)
            {
                // Resetting to zero instead of subtracting drops the leftover time, so the real
                // gap between shots rounds up to whole physics steps.
                fireStopwatch = 0f;
                Fire();
            }
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }
        void Fire()
        {
            float recoilUsed = 0.65f;
            // Recoil and bloom run on every client; only the authority creates the bullet.
            base.AddRecoil(-1f * recoilUsed, -1.5f * recoilUsed, -0.25f * recoilUsed, 0.25f * recoilUsed);
            base.characterBody.AddSpreadBloom(0.5f);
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
                    damageType = DamageTypeCombo.GenericUtility | DamageType.BypassArmor,
                    falloffModel = BulletAttack.FalloffModel.None,
                    maxDistance = 999f,
                    force = 770f,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    minSpread = -spread,
                    maxSpread = spread,
                    isCrit = base.RollCrit(),
                    owner = base.gameObject,
                    muzzleName = "",
                    smartCollision = false,
                    procChainMask = default(ProcChainMask),
                    procCoefficient = 1f,
                    radius = 0.25f,
                    sniper = false,
                    stopperMask = LayerIndex.CommonMasks.bullet,
                    weapon = null,
                    tracerEffectPrefab = null,
                    spreadPitchScale = 1f,
                    spreadYawScale = 1f,
                    hitEffectPrefab = Prefabs.bunkerLaserHitEffect,
                }.Fire();
            }
        }
        public override void OnExit()
        {
            // The aim request is disposed only while the camera component still exists.
            if (base.cameraTargetParams)
                request.Dispose();
            if (laserEffect)
            {
                EntityStates.EntityState.Destroy(laserEffect);
            }
            AkSoundEngine.StopPlayingID(ID);
            AkSoundEngine.PostEvent("Play_Liberator_Laser_End", gameObject);
            // Runs before base.OnExit, so the bar can charge again once the laser ends.
            barBehaviour.canCharge = true;
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
