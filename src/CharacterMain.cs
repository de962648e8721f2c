/*
 * Replaces jumping with a flight toggle. While flight is on and the character has shield, it
 * registers as one anti-gravity granter and one flight granter on the body. Airborne flight drains
 * 5 shield per second on the server and keeps the body in danger. The model also turns toward the
 * aim direction each physics step, faster at higher move speed. OnExit stops flight so the body
 * keeps no granter counts from this state.
 */
using EntityStates;
using RoR2;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Liberator
{
    class CharacterMain : GenericCharacterMain
    {
        /// <summary>
        /// Starts true, so the character flies from the moment the state begins if it has shield.
        /// </summary>
        bool flightOn = true;
        private bool _providingAntiGravity;
        private bool _providingFlight;
        ICharacterGravityParameterProvider targetCharacterGravityParameterProvider;
        ICharacterFlightParameterProvider targetCharacterFlightParameterProvider;
        Behaviour behaviour;
        /// <summary>
        /// Each real change adds or removes exactly one granter, and setting the same value again
        /// does nothing. That lets StartFlight and StopFlight be called every tick without stacking
        /// counts.
        /// </summary>
        private bool providingAntiGravity
        {
            get
            {
                return this._providingAntiGravity;
            }
            set
            {
                if (this._providingAntiGravity == value)
                {
                    return;
                }
                this._providingAntiGravity = value;
                if (this.targetCharacterGravityParameterProvider != null)
                {
                    CharacterGravityParameters gravityParameters = this.targetCharacterGravityParameterProvider.gravityParameters;
                    // The parameters are a copy, so the changed value must be written back through
                    // the provider for the count to take effect.
                    gravityParameters.channeledAntiGravityGranterCount += (this._providingAntiGravity ? 1 : -1);
                    this.targetCharacterGravityParameterProvider.gravityParameters = gravityParameters;
                }
            }
        }

        private bool providingFlight
        {
            get
            {
                return this._providingFlight;
            }
            set
            {
                if (this._providingFlight == value)
                {
                    return;
                }
                this._providingFlight = value;
                if (this.targetCharacterFlightParameterProvider != null)
                {
                    CharacterFlightParameters flightParameters = this.targetCharacterFlightParameterProvider.flightParameters;
                    flightParameters.channeledFlightGranterCount += (this._providingFlight ? 1 : -1);
                    this.targetCharacterFlightParameterProvider.flightParameters = flightParameters;
                }
            }
        }

        private void StartFlight()
        {
            // Makes the model match the floor's slope while flying.
            base.modelLocator.normalizeToFloor = true;
            this.providingAntiGravity = true;
            this.providingFlight = true;
            // Only the side with authority over the body ungrounds it, and only when it is
            // grounded; otherwise the motor would keep it stuck to the floor.
            if (base.characterBody.hasEffectiveAuthority && base.characterBody.characterMotor && base.characterBody.characterMotor.isGrounded)
            {
                base.characterBody.characterMotor.Motor.ForceUnground();
            }
        }
        public override void OnEnter()
        {
            base.OnEnter();
            behaviour = base.GetComponent<Behaviour>();
            // Both providers are looked up once here; if one is missing, its property setter still
            // records the flag but changes no count.
            targetCharacterGravityParameterProvider = base.characterBody.GetComponent<ICharacterGravityParameterProvider>();
            targetCharacterFlightParameterProvider = base.characterBody.GetComponent<ICharacterFlightParameterProvider>();
        }
        private void StopFlight()
        {
            // Called every tick while flight is off, so aim mode is kept renewed for 2 seconds.
            base.StartAimMode(2f, false);
            this.providingFlight = false;
            this.providingAntiGravity = false;
            base.modelLocator.normalizeToFloor = false;
        }

        /// <summary>
        /// Charged only while hovering, which means no world geometry within 2.5 units straight
        /// down. Standing on or close to the ground costs nothing.
        /// </summary>
        public virtual void HandleCost()
        {
            if (behaviour)
            {
                if (!Physics.Raycast(transform.position, Vector3.down, 2.5f, LayerIndex.world.mask))
                {
                    base.healthComponent.isShieldRegenForced = false;
                    if (NetworkServer.active)
                    {
                        base.characterBody.outOfDangerStopwatch = 0f;
                        base.characterBody.outOfDanger = false;
                        // Drains 5 shield per second, never below zero. Resetting the
                        // out-of-danger stopwatch stops out-of-combat regeneration from refilling
                        // it meanwhile.
                        base.healthComponent.Networkshield = Math.Max(0, base.healthComponent.Networkshield - (5f * Time.fixedDeltaTime));
                    }
                }
            }
        }
        /// <summary>
        /// Left empty so that pressing jump only toggles flight in FixedUpdate and never makes the
        /// character jump.
        /// </summary>
        public override void ProcessJump()
        {

        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.inputBank.jump.justPressed)
            {
                flightOn = !flightOn;
            }

            // Turn rate is 5 times the speed ratio, never below 5. At move speed 14 with base 7
            // the blend factor per second is 10.
            base.modelLocator.modelTransform.forward = Vector3.Lerp(base.modelLocator.modelTransform.forward, GetAimRay().direction, 5f * Math.Max(1, base.characterBody.moveSpeed / base.characterBody.baseMoveSpeed) * Time.fixedDeltaTime); 
            if (!flightOn)
            {
                StopFlight();
                return;
            }
            // Flight stops whenever shield is empty or air control is disabled, for example after
            // a launch. It resumes on its own once shield is above zero again.
            if (base.characterBody.characterMotor.disableAirControlUntilCollision || base.healthComponent.shield <= 0f)
            {
                StopFlight();
            }
            else if (base.healthComponent.shield > 0f)
            {
                StartFlight();
            }
            if (this.providingFlight)
            {
                HandleCost();
            }
        }
        public override void OnExit()
        {
            StopFlight();
            base.modelLocator.normalizeToFloor = false;
            base.OnExit();
        }
    }
}
