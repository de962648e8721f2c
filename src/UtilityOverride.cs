/*
 * Pulls an ally to the caster. Entry searches the aim cone for the nearest living ally, teleports
 * it to the map node nearest the caster, marks both ends with a blink effect and puts two flash
 * overlays on its model. If no ally is found, nothing happens, and the state ends after 0.5 s
 * either way.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Liberator
{
	class UtilityOverride : BaseSkillState
	{
		private float duration = 0.5f;

		public override void OnEnter()
		{
			base.OnEnter();
			
			GameObject target = null;

			// The mask holds the caster's own team, so only allies are candidates.
			TeamMask allies = TeamMask.none;
			allies.AddTeam(teamComponent.teamIndex);

			Ray aimRay = GetAimRay();
			// Candidates lie within 25 degrees of the aim ray and are in line of sight. Each
			// entity counts once, and the results are ordered by distance and angle together.
			var search = new BullseyeSearch
			{
				searchOrigin = aimRay.origin,
				searchDirection = aimRay.direction,
				teamMaskFilter = allies,
				maxAngleFilter = 25,
				maxDistanceFilter = 999f,
				sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
				filterByDistinctEntity = true,
				filterByLoS = true
			};
			search.RefreshCandidates();
			search.FilterByDistance();
			// Removes the caster itself, because its own team is in the mask.
			search.FilterOutGameObject(gameObject);
			foreach (HurtBox hurtBox in search.GetResults())
			{
				// The first living result is taken, so a nearer dead ally is passed over for the
				// next one.
				if (hurtBox.healthComponent.alive)
				{
					target = hurtBox.healthComponent.gameObject;
					break;
				}
			}

			if (target)
			{
				Vector3 targetPos = target.transform.position;
				// Uses the air graph when the ally has a RigidbodyMotor and the ground graph
				// otherwise, so flying allies land on an air node near the caster.
				Vector3 pos = Utils.FindNearestNodePosition(transform.position, target.GetComponent<RigidbodyMotor>() ? RoR2.Navigation.MapNodeGroup.GraphType.Air : RoR2.Navigation.MapNodeGroup.GraphType.Ground);

				TeleportHelper.TeleportGameObject(target, pos);

				GameObject effectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Huntress/HuntressBlinkEffect.prefab");
				// The effect at the old spot is raised one unit, while the new spot uses the node
				// position as it is.
				EffectManager.SimpleEffect(effectPrefab, targetPos + Vector3.up, Quaternion.identity, false);
				EffectManager.SimpleEffect(effectPrefab, pos, Quaternion.identity, false);
				
				Transform modelTransform = target.GetComponent<ModelLocator>().modelTransform;

				if (modelTransform)
				{
					CharacterModel characterModel = modelTransform.GetComponent<CharacterModel>();
					if (characterModel)
					{
						// Two overlays of different length: the bright flash fades over 0.6 s and
						// the expanded one over 0.7 s.
						TemporaryOverlayInstance temporaryOverlay = TemporaryOverlayManager.AddOverlay(modelTransform.gameObject);
						temporaryOverlay.duration = 0.6f;
						temporaryOverlay.animateShaderAlpha = true;
						temporaryOverlay.alphaCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
						temporaryOverlay.destroyComponentOnEnd = true;
						temporaryOverlay.originalMaterial = Prefabs.Load<Material>("RoR2/Base/Huntress/matHuntressFlashBright.mat");
						temporaryOverlay.AddToCharacterModel(characterModel);

						TemporaryOverlayInstance temporaryOverlay2 = TemporaryOverlayManager.AddOverlay(modelTransform.gameObject);
						temporaryOverlay2.duration = 0.7f;
						temporaryOverlay2.animateShaderAlpha = true;
						temporaryOverlay2.alphaCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
						temporaryOverlay2.destroyComponentOnEnd = true;
						temporaryOverlay2.originalMaterial = Prefabs.Load<Material>("RoR2/Base/Huntress/matHuntressFlashExpanded.mat");
						temporaryOverlay2.AddToCharacterModel(characterModel);
					}
				}
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			if (isAuthority && fixedAge >= duration)
			{
				outer.SetNextStateToMain();
				return;
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
