/*
 * Performs a short dash. Entry fixes a direction and a speed multiplier, posts the dash sounds,
 * asks the camera for the aura aim type, spawns the dash effect and lays a fading overlay on the
 * model. Each fixed tick then adds root motion along that direction, at a speed that eases from
 * full to zero over 0.25 s, and after that the authority returns the machine to its main state.
 * Exit releases the camera request and stops the sound whose playing ID was saved on entry.
 */
using EntityStates;
using RoR2;
using System;
using UnityEngine;

namespace Liberator
{
	class Secondary2 : LiberatorState
	{
		private float duration = 0.25f;
		/// <summary>
		/// Eases from 1 at the start of the dash to 0 at its end, so the push is strongest on the
		/// first tick.
		/// </summary>
		private AnimationCurve curve = AnimationCurve.EaseInOut(0, 1, 1, 0);
		private float speedCoefficient { get => 145f; }
		private float speedMult;
		private uint ID;
		private CameraTargetParams.AimRequest request;
		private Vector3 forward;

		public override void OnEnter()
		{
			base.OnEnter();
			// Only faster-than-base movement lengthens the dash: moveSpeedStat 10.5 against a base
			// of 7 gives 1.5, and any slower stat is held at 1.
			speedMult = MathF.Max(1, moveSpeedStat / base.characterBody.baseMoveSpeed);
			
			ID = AkSoundEngine.PostEvent(EntityStates.Toolbot.ToolbotDash.startSoundString, base.gameObject);

			request = base.cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);

			SmallHop(characterMotor, 0);

			// With no move input the dash follows the facing; otherwise the move input sets the
			// direction.
			forward = (inputBank.moveVector == Vector3.zero) ? characterDirection.forward : inputBank.moveVector;

			if (isAuthority)
			{
				var effectData = new EffectData
				{
					origin = FindModelChild("center").position,
					rotation = Quaternion.LookRotation(forward),
				};
				EffectManager.SpawnEffect(Prefabs.dashEffect, effectData, true);
			}
			AkSoundEngine.PostEvent("Play_Liberator_Dash", base.gameObject);

			Transform modelTransform = GetModelTransform();
			TemporaryOverlayInstance temporaryOverlay = TemporaryOverlayManager.AddOverlay(modelTransform.gameObject);
			temporaryOverlay.duration = 0.35f;
			temporaryOverlay.animateShaderAlpha = true;
			temporaryOverlay.destroyComponentOnEnd = true;
			temporaryOverlay.alphaCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
			// The extra key holds the overlay near full alpha until 90% of its 0.35 s, so the fade
			// comes late.
			temporaryOverlay.alphaCurve.AddKey(0.9f, 1);
			temporaryOverlay.originalMaterial = Prefabs.dashOverlay;
			temporaryOverlay.AddToCharacterModel(modelTransform.GetComponent<CharacterModel>());
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			float percent = curve.Evaluate(fixedAge / duration);
			float speed = speedCoefficient * speedMult * percent;

			characterMotor.rootMotion += forward * speed * Time.fixedDeltaTime;

			if (fixedAge >= duration && isAuthority)
			{
				outer.SetNextStateToMain();
				return;
			}
		}

		public override void OnExit()
		{
            if (cameraTargetParams)
            {
				request.Dispose();
			}
			// Uses the ID saved on entry, so only that start sound is stopped.
			AkSoundEngine.StopPlayingID(ID);
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
