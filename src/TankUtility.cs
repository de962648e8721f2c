/*
 * Toggles the tank cannon. If the Cannon machine is firing TankPrimary, it stops firing and
 * loosens movement to full walking speed and turn speed 320. Otherwise it restarts TankPrimary
 * with half walking speed and turn speed 160. The state itself only lasts 0.5 s.
 */
using EntityStates;
using RoR2;
using System;
using UnityEngine;

namespace Liberator
{
	class TankUtility : BaseSkillState
	{
		private float duration = 0.5f;
		private EntityStateMachine cannonMachine;

		public override void OnEnter()
		{
			base.OnEnter();
			cannonMachine = Array.Find(gameObject.GetComponents<EntityStateMachine>(), (x) => x.customName == "Cannon");

			// Every instance reads the machine's state, so the movement settings change locally,
			// while only the authority switches the machine.
			bool wideMode = cannonMachine.state.GetType() == typeof(TankPrimary);
			if (wideMode)
			{
				characterMotor.walkSpeedPenaltyCoefficient = 1f;
				characterDirection.turnSpeed = 320;
				if (isAuthority)
				{
					cannonMachine.SetNextStateToMain();
				}
				return;
			}
			else
			{
				characterMotor.walkSpeedPenaltyCoefficient = 0.5f;
				characterDirection.turnSpeed = 160;
				if (isAuthority)
				{
					cannonMachine.SetNextState(new TankPrimary());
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

		public override void OnExit()
		{
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
