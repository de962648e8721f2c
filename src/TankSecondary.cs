/*
 * Vents fire around the tank for 2 s. Entry tints the tank's print materials red, divides the
 * blast interval by attack speed and spawns a vent effect under the body that lasts the same 2 s.
 * Each fixed tick advances a stopwatch, and on every full interval the authority fires a burning
 * blast centred on the body. Exit restores white materials, plays the end sound and removes the
 * effect.
 */
using EntityStates;
using RoR2;
using System;
using UnityEngine;

namespace Liberator
{
	class TankSecondary : BaseSkillState
	{
		private float duration = 2;
		private float fireRate = 0.2f;
		/// <summary>
		/// Starting at 1 makes the first blast fire on the first tick whenever the interval is 1 s
		/// or less.
		/// </summary>
		private float stopwatch = 1f;
		private GameObject effectInstance;
		private Behaviour behaviour;
		private PrintController printController;

		public override void OnEnter()
		{
			base.OnEnter();
			behaviour = GetComponent<Behaviour>();
			printController = behaviour.tankBehaviour.GetComponent<PrintController>();
			foreach (var pair in printController.rendererMaterialPairs)
			{
				pair.material.SetColor("_Color", Color.red);
			}
			// At attack speed 2 this gives 0.1 s between blasts, but the stopwatch is checked once
			// per fixed tick, so at most one blast fires per tick.
			fireRate /= attackSpeedStat;

			effectInstance = UnityEngine.Object.Instantiate(Prefabs.ventEffect, transform.position, Quaternion.identity, transform);
			effectInstance.transform.localPosition = -Vector3.up;
			// Placed one unit below the body and pitched -90 degrees about x.
			effectInstance.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			effectInstance.GetComponent<ScaleParticleSystemDuration>().newDuration = duration;

			Util.PlaySound(EntityStates.Chef.Sear.startAttackSoundString, gameObject);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			stopwatch += Time.fixedDeltaTime;
			if (stopwatch >= fireRate)
			{
				stopwatch = 0;

				if (isAuthority)
				{
					new BlastAttack()
					{
						position = transform.position,
						attacker = gameObject,
						attackerFiltering = AttackerFiltering.NeverHitSelf,
						baseDamage = damageStat * 0.8f,
						radius = 15,
						crit = RollCrit(),
						falloffModel = BlastAttack.FalloffModel.None,
						procCoefficient = 1f,
						teamIndex = teamComponent.teamIndex,
						damageType = DamageTypeCombo.GenericSecondary | DamageType.IgniteOnHit
					}.Fire();
				}
			}

			if (isAuthority && fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
		}

		public override void OnExit()
		{
			if (printController)
			{
				foreach (var pair in printController.rendererMaterialPairs)
				{
					pair.material.SetColor("_Color", Color.white);
				}
			}
			Util.PlaySound(EntityStates.Chef.Sear.endAttackSoundString, gameObject);
			if (effectInstance)
			{
				Destroy(effectInstance);
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
