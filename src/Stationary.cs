/*
 * Variant of the flying main state that shows a bunker camera. While consumeShield is false the
 * character cannot move, and on the server it regains 15 percent of its full shield per second.
 * While true it can move, turns toward the aim, and drains 10 shield per second on the server. The
 * flag is written into the state's network data so that every machine applies the same branch.
 */
using EntityStates.GoldGat;
using R2API;
using RoR2;
using RoR2.Navigation;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Liberator
{
    class Stationary : CharacterMain
    {
        /// <summary>
        /// Stays false until something sets it. The serialize methods keep the value the same on
        /// every machine.
        /// </summary>
        public bool consumeShield = false;
        CameraTargetParams.CameraParamsOverrideHandle handle;
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(consumeShield);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            consumeShield = reader.ReadBoolean();
        }
        public override void OnEnter()
        {
            base.OnEnter();
            CameraTargetParams.CameraParamsOverrideRequest overrideRequest = new CameraTargetParams.CameraParamsOverrideRequest()
            {
                cameraParamsData = Prefabs.bunkerCameraParams.data,
                priority = 0.1f,
            };
            // Blends in over 0.5 seconds; the handle is kept so OnExit can blend it out.
            handle = base.cameraTargetParams.AddParamsOverride(overrideRequest, 0.5f);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!consumeShield)
            {
                if (NetworkServer.active)
                {
                    // At full shield 200 this adds 30 per second, scaled by the step length.
                    base.healthComponent.RechargeShield(base.healthComponent.fullShield * 0.15f * Time.fixedDeltaTime);
                }
            }
            else
            {
                // The base FixedUpdate already lerps the model toward the aim, so in this branch
                // the turn is applied twice per step.
                base.modelLocator.modelTransform.forward = Vector3.Lerp(base.modelLocator.modelTransform.forward, GetAimRay().direction, 5f * Math.Max(1, base.characterBody.moveSpeed / base.characterBody.baseMoveSpeed) * Time.fixedDeltaTime);
                base.healthComponent.isShieldRegenForced = false;
                if (NetworkServer.active)
                {
                    base.characterBody.outOfDangerStopwatch = 0f;
                    base.characterBody.outOfDanger = false;
                    // Drains 10 shield per second, twice the flying cost; when shield reaches
                    // zero, the base flight logic stops flight.
                    base.healthComponent.Networkshield = Math.Max(0, base.healthComponent.Networkshield - (10f * Time.fixedDeltaTime));
                }

            }
        }

        /// <summary>
        /// Left empty so the base state's 5-per-second flight drain does not apply; this state's
        /// own drain in FixedUpdate replaces it.
        /// </summary>
        public override void HandleCost()
        {

        }
        public override void HandleMovements()
        {
            // Skipping base movement handling while consumeShield is false holds the character in
            // place.
            if (consumeShield)
            {
                base.HandleMovements();
            }
        }
        public override void OnExit()
        {
            if (handle.isValid)
                base.cameraTargetParams.RemoveParamsOverride(handle, 0.5f);
            base.OnExit();
        }
    }
}
