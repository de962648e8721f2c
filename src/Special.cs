/*
 * Runs one of three modes picked on entry. Sprinting gives the tank, being grounded without
 * sprinting gives the bunker, and anything else gives a cloak that needs shield to start. Each
 * mode swaps skills through overrides keyed to this state, spawns an attachment and moves the body
 * machine into another state. The tank and bunker flags stay fixed for the state's life, so OnExit
 * undoes exactly the branch chosen on entry. FixedUpdate keeps aim, plays voice lines and tints
 * the bunker, while PrintIn and PrintOut drive the dissolve animations of the model and
 * attachments.
 */
using EntityStates;
using RoR2;
using R2API;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Liberator
{
	class Special : LiberatorState
	{
		private GameObject attachment;
		private GameObject bunkerCollider;
		private EntityStateMachine bodyMachine;
		private bool bunker;
		private bool tank;
		private Material bunkerMat;
		private PrintController controller;
		private float voStopwatch;
		private Renderer mesh;
		private EntityStateMachine cannonMachine;
		private CameraTargetParams.AimRequest request;
		private GameObject meshObj;

		public override void OnEnter()
		{
			base.OnEnter();
			// Tank is tested first in every branch below, and bunker already excludes sprinting,
			// so the two flags are never both true.
			bunker = behaviour.grounded && !characterBody.isSprinting;
			tank = characterBody.isSprinting;
			controller = GetModelTransform().GetComponent<PrintController>();
			// A cloak attempt with no shield ends at once on the authority; the return skips all
			// of the setup below.
			if (isAuthority && !bunker && !tank && healthComponent.shield <= 0)
			{
				outer.SetNextStateToMain();
				return;
			}

			PlayAnimation("Mode", "Enter", "Special", 0.85f);
			AkSoundEngine.PostEvent("Play_Liberator_Mode_On", gameObject);

			if (tank)
			{
				skillLocator.primary.SetSkillOverride(this, MainPlugin.tankPrimaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.secondary.SetSkillOverride(this, MainPlugin.tankSecondaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.utility.SetSkillOverride(this, MainPlugin.tankUtilityOverride, GenericSkill.SkillOverridePriority.Replacement);
				// Halves walking speed while in the tank; OnExit puts it back to 1.
				characterMotor.walkSpeedPenaltyCoefficient = 0.5f;

				bunkerCollider = FindModelChild("bunkerCollider").gameObject;
				bunkerCollider.SetActive(true);

				meshObj = modelLocator.modelTransform.GetComponentInChildren<SkinnedMeshRenderer>(false).gameObject;
				// Hides the character's own skinned mesh so that only the tank model shows; OnExit
				// turns the same object back on.
				meshObj.SetActive(false);

				controller.enabled = false;
				attachment = UnityEngine.Object.Instantiate(Prefabs.tank, transform.position, Quaternion.identity);
				attachment.transform.parent = modelLocator.modelBaseTransform;
				// Parented under the model base and sunk 1.9 units, so the tank moves with the
				// body.
				attachment.transform.localPosition = Vector3.up * -1.9f;
				attachment.transform.localRotation = Quaternion.identity;
				attachment.transform.localScale = Vector3.one * 1.5f;

				// TankPrimary and TankSecondary reach the tank through behaviour.tankBehaviour, so
				// this link has to be set before the cannon machine enters TankPrimary below.
				behaviour.tankBehaviour = attachment.GetComponent<TankBehaviour>();
				behaviour.tankBehaviour.baseAnimator = GetModelAnimator();
				behaviour.tankBehaviour.baseBody = characterBody;

				modelLocator.autoUpdateModelTransform = true;

				characterDirection.turnSpeed = 160;

				PrintIn(attachment.GetComponent<PrintController>());

				if (isAuthority)
				{
					// The machine is found by its custom name, and the tank starts in the firing
					// state that TankUtility toggles.
					cannonMachine = Array.Find(gameObject.GetComponents<EntityStateMachine>(), (x) => x.customName == "Cannon");
					cannonMachine.SetNextState(new TankPrimary());
				}

				request = cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
			}
			else if (bunker)
			{
				AkSoundEngine.PostEvent("Play_Liberator_Bunker_Cast", gameObject);
	
				barBehaviour.canCharge = true;
				barBehaviour.Enable();

				// The inverted curve runs from 1 to 0, printing the character out while the bunker
				// prints in.
				PrintIn(controller, true);

				if (NetworkServer.active)
				{
					characterBody.AddBuff(Prefabs.bunkerBuff);
				}

				skillLocator.primary.SetSkillOverride(this, MainPlugin.bunkerPrimaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.secondary.SetSkillOverride(this, MainPlugin.bunkerSecondaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.utility.SetSkillOverride(this, MainPlugin.bunkerUtilityOverride, GenericSkill.SkillOverridePriority.Replacement);

				attachment = UnityEngine.Object.Instantiate(Prefabs.bunker, transform.position - Vector3.up, Quaternion.identity);
	
				var skinMesh = attachment.GetComponent<ChildLocator>().FindChild("mesh").GetComponent<SkinnedMeshRenderer>();
				// A private copy of the material, so the charge tint set in FixedUpdate leaves the
				// shared material untouched.
				bunkerMat = new Material(skinMesh.material);
				skinMesh.material = bunkerMat;

				var bunkerBehaviour = attachment.GetComponent<BunkerBehaviour>();
				bunkerBehaviour.bunkerMat = bunkerMat;
				bunkerBehaviour.baseBody = characterBody;
				behaviour.bunkerChildLocator = attachment.GetComponent<ChildLocator>();

				PrintIn(attachment.GetComponent<PrintController>());

				mesh = controller.GetComponentInChildren<SkinnedMeshRenderer>(false);
				// Keeps only the first material and drops any extra ones, such as the shield
				// overlay; OnExit adds the energy-shield material back when shield remains.
				mesh.materials = new Material[] { mesh.material };

				bunkerCollider = FindModelChild("bunkerCollider").gameObject;
				bunkerCollider.SetActive(true);
			}
			else
			{
				skillLocator.primary.SetSkillOverride(this, MainPlugin.primaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.utility.SetSkillOverride(this, MainPlugin.utilityOverride, GenericSkill.SkillOverridePriority.Replacement);

				AkSoundEngine.PostEvent("Play_Liberator_Cloak_On", gameObject);

				if (NetworkServer.active)
				{
					attachment = UnityEngine.Object.Instantiate(Prefabs.invisWard, transform.position, Quaternion.identity);
					attachment.GetComponent<TeamFilter>().teamIndex = teamComponent.teamIndex;
					attachment.GetComponent<NetworkedBodyAttachment>().AttachToGameObjectAndSpawn(gameObject);
	
					characterBody.AddBuff(Prefabs.invisBuff);
				}
			}

			if (isAuthority)
			{
				// The tank frees the body machine to move normally, while bunker and cloak hold it
				// in Stationary, which consumes shield only for the cloak.
				bodyMachine = GetComponent<EntityStateMachine>();
				if (tank)
				{
					bodyMachine.SetNextState(new EntityStates.GenericCharacterMain());
				}
				else
				{
					bodyMachine.SetNextState(new Stationary() { consumeShield = !bunker });
				}
			}
		}

		private void PrintOut(PrintController printController, bool destroy = false)
		{
			// The curve runs from 1 to 0 when destroying and from 0 to 1 otherwise; age 0 restarts
			// the animation, and the controller stays enabled when it finishes.
			printController.printCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
			if (!destroy)
			{
				printController.printCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
			}
			printController.enabled = true;
			printController.age = 0;
			printController.disableWhenFinished = false;

            if (destroy)
            {
                // Destruction relies on a DestroyOnTimer on the same object; without one, the
                // attachment stays after printing out.
                var destroyTimer = printController.GetComponent<DestroyOnTimer>();
                if (destroyTimer)
                {
                    destroyTimer.enabled = true;
                }
            }
        }

		private void PrintIn(PrintController printController, bool invert = false)
		{
			// The default curve runs from 0 to 1, and invert flips it to run from 1 to 0.
			printController.printCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
			if (invert)
			{
				printController.printCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
			}
			printController.enabled = true;
			printController.age = 0;
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			// Refreshed every tick for 2 s, so bunker and cloak keep facing the aim direction; the
			// tank turns by its own turn speed instead.
			if (!tank)
				StartAimMode(2f);

			// Only the bunker branch sets mesh; the 0.65 s wait lets the print-out play before the
			// object is hidden.
			if (mesh && fixedAge >= 0.65f)
			{
				if (mesh.gameObject.activeInHierarchy)
					mesh.gameObject.SetActive(false);
			}

			voStopwatch += Time.fixedDeltaTime;
			// One voice line plays every 20 s in the mode, and tank and cloak both use the
			// Adjutant line.
			if (voStopwatch >= 20f)
			{
				voStopwatch = 0;

				behaviour.PlayVO(bunker ? "Play_Liberator_Marine_VO" : "Play_Liberator_Adjutant_VO");
			}

			if (bunkerMat)
			{
				// Shifts from white to red with the bar's charge; at 0.5 the colour is (1, 0.5,
				// 0.5).
				bunkerMat.SetColor("_Color", Color.Lerp(Color.white, Color.red, barBehaviour.barPercentage));
			}

			// The authority ends the mode on a press after 0.4 s, or when cloak runs out of shield.
			if (isAuthority && (fixedAge >= 0.4f && inputBank.skill4.justPressed || (!bunker && !tank && healthComponent.shield <= 0)))
			{
				outer.SetNextStateToMain();
				return;
			}
		}

		public override void OnExit()
		{
			// Returns the body machine from GenericCharacterMain or Stationary before the mode's
			// own cleanup runs.
			if (isAuthority && bodyMachine)
			{
				bodyMachine.SetNextStateToMain();
			}

			PlayAnimation("Mode", "Exit", "Special", 0.85f);
			AkSoundEngine.PostEvent("Play_Liberator_Mode_Off", gameObject);

			if (tank)
			{
				skillLocator.primary.UnsetSkillOverride(this, MainPlugin.tankPrimaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.secondary.UnsetSkillOverride(this, MainPlugin.tankSecondaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.utility.UnsetSkillOverride(this, MainPlugin.tankUtilityOverride, GenericSkill.SkillOverridePriority.Replacement);
				// Undoes the entry settings: walking speed goes back to full and turn speed is set
				// to 0.
				characterMotor.walkSpeedPenaltyCoefficient = 1f;

				bunkerCollider.SetActive(false);
				meshObj.SetActive(true);

				modelLocator.autoUpdateModelTransform = false;

				characterDirection.turnSpeed = 0;

				// The character's own model prints back in on the 0 to 1 curve, while the tank
				// prints out and is removed by its timer.
				PrintOut(controller);
				PrintOut(attachment.GetComponent<PrintController>(), true);

				if (isAuthority)
				{
					cannonMachine.SetNextStateToMain();
				}

				if (cameraTargetParams)
				{
					request.Dispose();
				}
			}
			else if (bunker)
			{
				mesh.gameObject.SetActive(true);
				// Re-adds the energy-shield overlay dropped on entry, but only while shield
				// remains and only when it is absent, so it is never doubled.
				if (healthComponent.shield > 0 && mesh.materials.Length == 1)
				{
					mesh.materials = new Material[] { mesh.material, Prefabs.Load<Material>("RoR2/Base/Common/matEnergyShield.mat") };
				}

				PrintOut(controller);

				if (NetworkServer.active)
				{
					characterBody.RemoveBuff(Prefabs.bunkerBuff);
				}

				skillLocator.primary.UnsetSkillOverride(this, MainPlugin.bunkerPrimaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.secondary.UnsetSkillOverride(this, MainPlugin.bunkerSecondaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.utility.UnsetSkillOverride(this, MainPlugin.bunkerUtilityOverride, GenericSkill.SkillOverridePriority.Replacement);

				PrintOut(attachment.GetComponent<PrintController>(), true);

				bunkerCollider.SetActive(false);
				barBehaviour.Disable();
			}
			else
			{
				if (NetworkServer.active)
				{
					characterBody.RemoveBuff(Prefabs.invisBuff);
				}
				if (attachment)
				{
					// The ward is created only on the server, so other instances hold a null
					// attachment and skip this step.
					Destroy(attachment.gameObject);
				}

				skillLocator.primary.UnsetSkillOverride(this, MainPlugin.primaryOverride, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.utility.UnsetSkillOverride(this, MainPlugin.utilityOverride, GenericSkill.SkillOverridePriority.Replacement);

				AkSoundEngine.PostEvent("Play_Liberator_Cloak_Off", gameObject);
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
