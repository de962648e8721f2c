// Stand-in for the game's entity states, state machines and skills. Not the game: a machine runs one
// state and takes the next at its next step; skills execute from the body's input in the main state.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        void Start() { if (state == null) SetState(initialStateType.Instantiate() ?? mainStateType.Instantiate() ?? new Idle()); }
        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }
        void Update() => state?.Update();
        void OnDestroy() => state?.OnExit();

        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate() ?? new Idle());
        public bool CanInterruptState(InterruptPriority interruptPriority) => (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }
        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }
    }

    public class NetworkStateMachine : MonoBehaviour { public EntityStateMachine[] stateMachines; }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;

        /// <summary>The death machine takes the death state; every other machine goes idle.</summary>
        internal void OnDeath()
        {
            foreach (EntityStateMachine m in GetComponents<EntityStateMachine>())
                m.SetNextState(m == deathStateMachine ? deathState.Instantiate() : new Idle());
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    /// <summary>A skill slot: its skill (the highest-priority override, else the family's first),
    /// stock (kept for each skill while another is assigned) and recharge, and the state machine
    /// named by the skill.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }
        public SkillFamily _skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }
        public CharacterBody characterBody { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }
        public int stock;
        float rechargeStopwatch;
        readonly Dictionary<SkillDef, int> stocks = new Dictionary<SkillDef, int>();
        readonly List<(object source, SkillDef skill, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();

        /// <summary>
        /// Only the skill's baseMaxStock counts here, unlike the game, which adds the bonus stock
        /// that the body's items give.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public Sprite icon => skillDef ? skillDef.GetCurrentIcon(this) : null;
        public string skillNameToken => skillDef ? skillDef.skillNameToken : null;

        void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            if (!_skillFamily) return;
            baseSkill = _skillFamily.variants[0].skillDef;
            Assign(baseSkill);
        }

        void Assign(SkillDef skill)
        {
            if (skillDef) stocks[skillDef] = stock;
            skillDef = skill;
            stateMachine = GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == skill.activationStateMachineName);
            skillInstanceData = skill.OnAssigned(this);
            stock = skill.fullRestockOnAssign || !stocks.TryGetValue(skill, out int kept) ? maxStock : kept;
            rechargeStopwatch = 0f;
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Add((source, skillDef, priority));
            Refresh();
        }
        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.skill == skillDef && o.priority == priority);
            Refresh();
        }
        void Refresh()
        {
            SkillDef wanted = overrides.Count > 0 ? overrides.OrderBy(o => o.priority).Last().skill : baseSkill;
            if (wanted != skillDef) Assign(wanted);
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool ExecuteIfReady()
        {
            if (!skillDef || !skillDef.CanExecute(this)) return false;
            skillDef.OnExecute(this);
            return true;
        }

        void FixedUpdate()
        {
            // The recharge waits the skill's unscaled baseRechargeInterval, unlike the game, which
            // shortens it by the body's cooldown scale and flat cooldown reduction.
            if (!skillDef || stock >= maxStock || skillDef.baseRechargeInterval <= 0) return;
            if ((rechargeStopwatch += Time.fixedDeltaTime) < skillDef.baseRechargeInterval) return;
            stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
            rechargeStopwatch = 0f;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        public struct Variant { public SkillDef skillDef; }
        public Variant[] variants = new Variant[0];
    }

    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }
        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign = true, isCombatSkill, mustKeyPress, cancelSprintingOnActivation = true;
        public Sprite icon;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual Sprite GetCurrentIcon(GenericSkill skillSlot) => icon;
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot) => IsReady(skillSlot) && skillSlot.stateMachine && skillSlot.stateMachine.CanInterruptState(interruptPriority);
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            if (!skillSlot.stateMachine.SetInterruptState(activationState.Instantiate(), interruptPriority)) return;
            skillSlot.stock -= stockToConsume;
            if (cancelSprintingOnActivation) skillSlot.characterBody.isSprinting = false;
        }
    }

    /// <summary>Ready only while the slot's huntress tracker holds a target.</summary>
    public class HuntressTrackingSkillDef : SkillDef
    {
        public override bool IsReady(GenericSkill skillSlot) => base.IsReady(skillSlot) && skillSlot.GetComponent<HuntressTracker>()?.trackingTarget;
    }
}

namespace EntityStates
{
    using RoR2;

    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        public EntityState Instantiate() => stateType == null ? null : (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge { get; set; }
        public float age { get; set; }
        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        protected T GetComponent<T>() => outer.GetComponent<T>();
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected HealthComponent healthComponent => GetComponent<HealthComponent>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        protected TeamComponent teamComponent => GetComponent<TeamComponent>();
        protected ModelLocator modelLocator => GetComponent<ModelLocator>();
        protected CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();
        /// <summary>
        /// This is always true here, unlike the game, where only the client or server with
        /// authority over the object sees true.
        /// </summary>
        protected bool isAuthority => true;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() => GetModelTransform() ? GetModelTransform().GetComponent<Animator>() : null;
        protected Transform FindModelChild(string childName) => GetModelTransform() ? GetModelTransform().GetComponent<ChildLocator>()?.FindChild(childName) : null;
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            Animator animator = GetModelAnimator();
            if (animator) PlayAnimationOnAnimator(animator, layerName, animationStateName, playbackRateParam, duration);
        }
        public static void PlayAnimationOnAnimator(Animator modelAnimator, string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            // The rate parameter is set to the duration itself and transition is ignored, unlike
            // the game, which sets it from the clip's length divided by the duration.
            modelAnimator.SetFloat(playbackRateParam, duration);
            modelAnimator.Play(animationStateName, modelAnimator.GetLayerIndex(layerName));
        }
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat, critStat, moveSpeedStat;
        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }
        protected bool RollCrit() => characterBody && Util.CheckRoll(critStat);
        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        /// <summary>
        /// Both bodies are empty here, unlike the game, where recoil kicks the camera and aim mode
        /// turns the character to face its aim for the duration.
        /// </summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        protected void StartAimMode(float duration = 2f, bool snap = false) { }
        protected void SmallHop(CharacterMotor characterMotor, float smallHopVelocity)
        {
            if (!characterMotor) return;
            characterMotor.Unground();
            characterMotor.velocity.y = Math.Max(characterMotor.velocity.y, smallHopVelocity);
        }
    }

    public class BaseSkillState : BaseState { }
    public class Idle : EntityState { }
    public class FlyState : BaseState { }

    /// <summary>Moves by the input bank, turns the direction, sprints while sprint is held and moving,
    /// and executes skills from their buttons (a fresh press for must-key-press skills).</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            HandleMovements();
            characterBody.isSprinting = inputBank.sprint.down && inputBank.moveVector != Vector3.zero;
            ProcessJump();
            Execute(skillLocator.primary, inputBank.skill1);
            Execute(skillLocator.secondary, inputBank.skill2);
            Execute(skillLocator.utility, inputBank.skill3);
            Execute(skillLocator.special, inputBank.skill4);
        }
        static void Execute(GenericSkill slot, InputButtonState button)
        {
            if (slot && slot.skillDef && (slot.skillDef.mustKeyPress ? button.justPressed : button.down)) slot.ExecuteIfReady();
        }
        public virtual void HandleMovements()
        {
            characterMotor.moveDirection = inputBank.moveVector;
            characterDirection.moveVector = inputBank.moveVector;
            Animator animator = GetModelAnimator();
            if (animator) animator.SetBool("isMoving", inputBank.moveVector != Vector3.zero);
        }
        public virtual void ProcessJump()
        {
            // Only one jump from the ground is allowed, and it uses the base jump power, unlike
            // the game, which counts jumps in the air up to the body's maximum jump count.
            if (inputBank.jump.justPressed && characterMotor.isGrounded) characterMotor.velocity.y = characterBody.baseJumpPower;
        }
    }
}

namespace EntityStates.Commando
{
    using RoR2;

    public class DeathState : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            SfxLocator sfx = GetComponent<SfxLocator>();
            if (sfx && !string.IsNullOrEmpty(sfx.deathSound)) Util.PlaySound(sfx.deathSound, gameObject);
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.Commando.CommandoWeapon { public class FirePistol2 : BaseState { } }
namespace EntityStates.GoldGat { public class GoldGatIdle : BaseState { } }
namespace EntityStates.Toolbot { public class ToolbotDash : BaseState { public static string startSoundString = "Play_MULT_shift_start"; } }
namespace EntityStates.Chef { public class Sear : BaseState { public static string startAttackSoundString = "Play_chef_skill2_start", endAttackSoundString = "Play_chef_skill2_end"; } }
