/*
 * Fires a missile barrage at one target. Entry sizes the volley count from attack speed, sets a
 * target through the behaviour and starts the animation. Each volley sends one missile from each
 * wing muzzle, and each missile is angled outward and homes on the target. Exit clears the target
 * and plays the end animation.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Liberator
{
	class Utility : LiberatorState
	{
		private GameObject muzzleFlash = Prefabs.missileMuzzleEffect;
		private GameObject projectile = Prefabs.Load<GameObject>("RoR2/Base/Common/MissileProjectile.prefab");
		/// <summary>
		/// Read fresh each time, so an attack speed change during the barrage changes the spacing
		/// of the remaining volleys.
		/// </summary>
		private float fireInterval { get => 0.185f / attackSpeedStat; }
		private int maxMissiles;
		private int missileCount;
		private GameObject target;
		private Transform muzzleL;
		private Transform muzzleR;
		private bool play;

		public override void OnEnter()
		{
			base.OnEnter();
			// Adds one volley per 0.08 of attack speed above 1, so 1.2 gives 6 + floor(2.5) = 8;
			// below 1 the term goes negative, so 0.9 gives 4.
			maxMissiles = 6 + Mathf.FloorToInt((attackSpeedStat - 1) / 0.08f);

			PlayAnimation("Missile", "Start", "Utility", fireInterval * maxMissiles);

			target = behaviour.SetTarget(maxMissiles).gameObject;
			muzzleL = FindModelChild("misMuzzleL");
			muzzleR = FindModelChild("misMuzzleR");

			AkSoundEngine.PostEvent("Play_engi_seekerMissile_lockOn", gameObject);
			AkSoundEngine.PostEvent("Play_Liberator_Missile_On", gameObject);
		}

		private void FireProjectile(Transform muzzle, float mult)
		{
			if (!target)
				return;
			
			// Flips on each missile, and both muzzles fire in every volley, so the attack sound
			// plays once per volley.
			play = !play;
			if (play)
			{
				AkSoundEngine.PostEvent("Play_Liberator_BigMissile_Attack", gameObject);
			}

			EffectManager.SimpleEffect(muzzleFlash, muzzle.position, Quaternion.identity, false);

			if (!isAuthority)
				return;

			// The left muzzle passes -1 and the right +1, which turns the left missile 25 degrees
			// left and the right one 25 degrees right of the aim.
			ProjectileManager.instance.FireProjectile(projectile, muzzle.position, Quaternion.LookRotation(Quaternion.AngleAxis(25 * mult, Vector3.up) * GetAimRay().direction), gameObject, damageStat * 2f, 150, RollCrit(), target: target, damageType: (DamageTypeCombo.GenericUtility | DamageType.BypassArmor));
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			if (missileCount < maxMissiles && fixedAge >= fireInterval)
			{
				// fixedAge is the volley timer, so the end check below counts its 1 s from the
				// last volley, not from entry.
				fixedAge = 0;
				missileCount++;

				FireProjectile(muzzleL, -1);
				FireProjectile(muzzleR, 1);
			}

			// The authority ends the state after the last volley, or when the target is lost.
			if (isAuthority && (missileCount >= maxMissiles && fixedAge >= 1 || !target))
			{
				outer.SetNextStateToMain();
				return;
			}
		}

		public override void OnExit()
		{
			AkSoundEngine.PostEvent("Play_Liberator_Missile_Off", gameObject);
			behaviour.ResetTarget();
			PlayAnimation("Missile", "End", "Utility", 0.35f);

			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
	}
}
