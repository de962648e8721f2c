/*
 * Fires the tank cannon while this state runs in the Cannon machine. Entry raises a camera anchor
 * on the tank to the configured height and shows it. Then, on each fixed tick while the tank has a
 * target, a shot lands on that target at an interval that attack speed shortens. The authority
 * applies the blast damage, and every instance plays the explosion, muzzle flash, tracer and sound
 * locally. Exit hides the camera anchor again.
 */
using EntityStates;
using RoR2;
using R2API;
using UnityEngine;

namespace Liberator
{
	class TankPrimary : BaseSkillState
	{
		private float fireRate = 0.35f;
		private Behaviour behaviour;
		private TankBehaviour tankBehaviour;
		private GameObject cameraPos;

		public override void OnEnter()
		{
			base.OnEnter();
			behaviour = GetComponent<Behaviour>();
			tankBehaviour = behaviour.tankBehaviour;

			// Reloading first lets cameraHeight pick up config edits made while the game runs.
			MainPlugin.config.Reload();
			cameraPos = tankBehaviour.childLocator.FindChild("cameraPos").gameObject;
			cameraPos.transform.localPosition = Vector3.up * MainPlugin.cameraHeight.Value;
			cameraPos.SetActive(true);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			if (tankBehaviour && tankBehaviour.target)
			{
				// fixedAge serves as the shot timer and is reset on each shot; at attack speed
				// 1.4, shots come every 0.25 s.
				if (fixedAge >= fireRate / attackSpeedStat)
				{
					fixedAge = 0;

					Vector3 pos = tankBehaviour.target.transform.position;
					// The radius grows with attack speed, so 1.5 gives 24 units; the same value
					// scales the explosion effect.
					float radius = 16 * attackSpeedStat;
					
					if (isAuthority)
					{
						new BlastAttack()
						{
							position = pos,
							attacker = gameObject,
							attackerFiltering = AttackerFiltering.NeverHitSelf,
							baseDamage = damageStat * 2f,
							radius = radius,
							crit = RollCrit(),
							falloffModel = BlastAttack.FalloffModel.None,
							procCoefficient = 1f,
							teamIndex = teamComponent.teamIndex,
							damageType = DamageTypeCombo.GenericPrimary
						}.Fire();
					}

					EffectManager.SpawnEffect(Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab"), new EffectData
					{
						origin = pos,
						scale = radius
					}, false);
					EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFX.prefab"), tankBehaviour.childLocator.FindChild("muzzle").position, Quaternion.identity, false);

					EffectData data = new EffectData()
					{
						origin = pos,
						start = tankBehaviour.childLocator.FindChild("muzzle").position
					};
					data.SetChildLocatorTransformReference(tankBehaviour.childLocator.gameObject, tankBehaviour.childLocator.FindChildIndex("muzzle"));
					EffectManager.SpawnEffect(Prefabs.Load<GameObject>("RoR2/Base/Drones/TracerCommandoBoost.prefab"), data, false);

					AkSoundEngine.PostEvent("Play_commando_R", gameObject);
				}
			}
		}

		public override void OnExit()
		{
			cameraPos.SetActive(false);
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Death priority blocks priority-checked interrupts; Special and TankUtility replace
			// this state with direct SetNextState calls.
			return InterruptPriority.Death;
		}
	}
}
