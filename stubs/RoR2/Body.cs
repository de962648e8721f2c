// Stand-in for the game's bodies, health, damage, teams, buffs, items and masters. Not the game: the
// plain rules the plug-in relies on (stats from R2API's handlers each step, shield before health,
// armor, crits, deaths through the game's event).
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Navigation;
using UnityEngine;

namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen }
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Count }
    public enum DamageColorIndex { Default }
    public enum AttackerFiltering { Default, NeverHitSelf }
    public enum DamageSource { NoneSpecified, Primary, Secondary, Utility, Special }
    [Flags] public enum DamageType : uint { Generic = 0, BypassArmor = 2, IgniteOnHit = 128 }
    public struct ProcChainMask { }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo { damageSource = DamageSource.Primary };
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { damageSource = DamageSource.Secondary };
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo { damageSource = DamageSource.Utility };
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo { damageSource = DamageSource.Special };
        public static DamageTypeCombo operator |(DamageTypeCombo c, DamageType t) => new DamageTypeCombo { damageType = c.damageType | t, damageSource = c.damageSource };
    }

    public struct TeamMask
    {
        int bits;
        public static TeamMask none => default;
        public void AddTeam(TeamIndex t) => bits |= 1 << (int)t;
        public bool HasTeam(TeamIndex t) => t >= 0 && (bits & (1 << (int)t)) != 0;
        public static TeamMask GetEnemyTeams(TeamIndex own)
        {
            var m = none;
            for (TeamIndex t = TeamIndex.Neutral; t < TeamIndex.Count; t++) if (t != own) m.AddTeam(t);
            return m;
        }
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = Physics.worldLayer };
        public static readonly LayerIndex ragdoll = new LayerIndex { intVal = 13 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 14 };
        public static class CommonMasks
        {
            public static readonly LayerMask bullet = world.mask | entityPrecise.mask;
        }
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && tokens.TryGetValue(token, out string s) ? s : token;
    }

    public class Xoroshiro128Plus
    {
        ulong s0, s1;
        public Xoroshiro128Plus(ulong seed)
        {
            ulong Mix() { seed += 0x9E3779B97F4A7C15; ulong z = seed; z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9; z = (z ^ (z >> 27)) * 0x94D049BB133111EB; return z ^ (z >> 31); }
            s0 = Mix();
            s1 = Mix();
        }
        public ulong nextUlong
        {
            get
            {
                ulong a = s0, b = s1, r = a + b;
                b ^= a;
                s0 = (a << 24 | a >> 40) ^ b ^ (b << 16);
                s1 = b << 37 | b >> 27;
                return r;
            }
        }
        public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1 << 24);
        public float RangeFloat(float minInclusive, float maxExclusive) => minInclusive + (maxExclusive - minInclusive) * nextNormalizedFloat;
    }

    public static class RoR2Application
    {
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus(0);
    }

    public static class Util
    {
        /// <summary>
        /// Any non-null object counts as having authority in this stub, while the game checks which
        /// peer owns the object.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject;
        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.PostEvent(soundString, gameObject);
        public static bool CheckRoll(float percentChance) => UnityEngine.Random.Range(0f, 100f) < percentChance;
        /// <summary>
        /// bodyObject and queryTriggerInteraction are ignored, so the ray can hit the casting
        /// body's own colliders, which the game's CharacterRaycast skips.
        /// </summary>
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Physics.Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack, isHidden;
        public Sprite iconSprite;
        public Color buffColor;
    }

    public class ItemDef : ScriptableObject { }
    public static class RoR2Content
    {
        public static class Items
        {
            public static readonly ItemDef JumpBoost = new ItemDef { name = "JumpBoost" };
        }
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();
        public int GetItemCount(ItemDef itemDef) => items.TryGetValue(itemDef, out int n) ? n : 0;
        public void GiveItem(ItemDef itemDef, int count = 1) => items[itemDef] = GetItemCount(itemDef) + count;
    }

    public class UnlockableDef : ScriptableObject { }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
        public float desiredSortPosition;
    }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected, canRejectForce = true;
        public GameObject attacker;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody => victim.body;
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathServer;
        public static int deathHandlerCount => onCharacterDeathServer?.GetInvocationList().Length ?? 0;
        internal static void Death(DamageReport report) => onCharacterDeathServer?.Invoke(report);
    }

    public class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent> all = new List<TeamComponent>();
        public TeamIndex teamIndex;
        public CharacterBody body { get; private set; }
        void Awake() => body = GetComponent<CharacterBody>();
        void OnEnable() => all.Add(this);
        void OnDisable() => all.Remove(this);
        public static IReadOnlyList<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => all.Where(t => t.teamIndex == teamIndex && t.body).ToList();
    }

    public class TeamFilter : MonoBehaviour { public TeamIndex teamIndex; }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, ImmuneToExecutes = 1 << 9 }
        public static readonly List<CharacterBody> instancesList = new List<CharacterBody>();

        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool rootMotionInMainState, wasLucky, hideCrosshair, isChampion, isSprinting;
        public float mainRootSpeed, baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield, baseMoveSpeed,
            levelMoveSpeed, baseAcceleration, baseJumpPower, levelJumpPower, baseDamage, levelDamage, baseAttackSpeed, levelAttackSpeed,
            baseCrit, levelCrit, baseArmor, levelArmor, sprintingSpeedMultiplier = 1.45f, outOfDangerStopwatch;
        public int baseJumpCount = 1;
        public bool outOfDanger;
        public Transform aimOriginTransform, coreTransform;
        public HullClassification hullClassification;
        public Texture portraitIcon;
        public GameObject currentVehicle;
        public uint skinIndex;
        public Color bodyColor;
        public CharacterMaster master;

        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public int maxJumpCount { get; private set; }

        public HealthComponent healthComponent { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public ModelLocator modelLocator { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public Inventory inventory => master ? master.inventory : null;
        /// <summary>
        /// Both authority flags are fixed at true here; in the game they depend on which client
        /// controls the body.
        /// </summary>
        public bool hasAuthority => true;
        public bool hasEffectiveAuthority => true;

        readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        readonly List<(BuffDef buff, float end)> timedBuffs = new List<(BuffDef, float)>();

        void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            characterMotor = GetComponent<CharacterMotor>();
            modelLocator = GetComponent<ModelLocator>();
            inputBank = GetComponent<InputBankTest>();
            skillLocator = GetComponent<SkillLocator>();
        }
        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);
        void Start() => RecalculateStats();

        void FixedUpdate()
        {
            foreach (var t in timedBuffs.Where(t => t.end <= Time.time).ToList()) { timedBuffs.Remove(t); RemoveBuff(t.buff); }
            outOfDangerStopwatch += Time.fixedDeltaTime;
            outOfDanger = outOfDangerStopwatch >= 7f;
            RecalculateStats();
        }

        /// <summary>Stats at level 1 with every R2API handler's additions; a rise in a maximum raises
        /// the current value with it.</summary>
        public void RecalculateStats()
        {
            var a = R2API.RecalculateStatsAPI.Collect(this);
            float oldHealth = maxHealth, oldShield = maxShield;
            maxHealth = baseMaxHealth * (1 + a.healthMultAdd);
            maxShield = baseMaxShield + a.baseShieldAdd;
            regen = baseRegen * (1 + a.regenMultAdd);
            armor = baseArmor + a.armorAdd;
            damage = baseDamage * (1 + a.damageMultAdd);
            attackSpeed = baseAttackSpeed * (1 + a.attackSpeedMultAdd);
            // Level fields and the inventory are never read, so crit, acceleration and jump count
            // stay at their bases; in the game, each level adds the level values and items raise
            // crit and jump count.
            crit = baseCrit;
            moveSpeed = baseMoveSpeed * (1 + a.moveSpeedMultAdd) / (1 + a.moveSpeedReductionMultAdd) * (isSprinting ? sprintingSpeedMultiplier : 1f);
            acceleration = baseAcceleration;
            maxJumpCount = baseJumpCount;
            healthComponent.OnMaximumsChanged(maxHealth - oldHealth, maxShield - oldShield);
        }

        public void AddBuff(BuffDef buffDef) => buffs[buffDef] = buffDef.canStack ? GetBuffCount(buffDef) + 1 : 1;
        public void RemoveBuff(BuffDef buffDef) { if (GetBuffCount(buffDef) > 0) buffs[buffDef]--; }
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef && buffs.TryGetValue(buffDef, out int n) ? n : 0;
        public IEnumerable<BuffDef> activeBuffs => buffs.Where(b => b.Value > 0).Select(b => b.Key);
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            int i = timedBuffs.FindIndex(t => t.buff == buffDef);
            if (i >= 0 && !buffDef.canStack) { timedBuffs[i] = (buffDef, Math.Max(timedBuffs[i].end, Time.time + duration)); return; }
            timedBuffs.Add((buffDef, Time.time + duration));
            AddBuff(buffDef);
        }
        /// <summary>
        /// An empty body: the game widens the crosshair spread here.
        /// </summary>
        public void AddSpreadBloom(float value) { }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health, shield, barrier;
        public bool isShieldRegenForced;
        public CharacterBody body { get; private set; }
        public bool alive => health > 0f;
        public float fullHealth => body.maxHealth;
        public float fullShield => body.maxShield;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float Networkshield { get => shield; set => shield = value; }

        void Awake() => body = GetComponent<CharacterBody>();

        /// <summary>Regen heals; shield recharges (half of it a second) once out of danger.</summary>
        void FixedUpdate()
        {
            if (!alive) return;
            Heal(body.regen * Time.fixedDeltaTime, default, false);
            if (body.outOfDanger || isShieldRegenForced) RechargeShield(fullShield * 0.5f * Time.fixedDeltaTime);
        }

        internal void OnMaximumsChanged(float healthRise, float shieldRise)
        {
            if (healthRise > 0) health += healthRise;
            if (shieldRise > 0) shield += shieldRise;
            health = Math.Min(health, fullHealth);
            shield = Math.Min(shield, fullShield);
        }

        public void RechargeShield(float value) { if (alive) shield = Math.Min(fullShield, shield + value); }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0) return 0f;
            float before = health;
            health = Math.Min(fullHealth, health + amount);
            return health - before;
        }

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Chain(TakeDamageOrig)(this, damageInfo);
        public void TakeDamageForce(DamageInfo damageInfo, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
            => On.RoR2.HealthComponent.Chain(new On.RoR2.HealthComponent.orig_TakeDamageForce_DamageInfo_bool_bool(ForceOrig))(this, damageInfo, alwaysApply, disableAirControlUntilCollision);
        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
            => On.RoR2.HealthComponent.Chain(new On.RoR2.HealthComponent.orig_TakeDamageForce_Vector3_bool_bool(ForceOrig))(this, force, alwaysApply, disableAirControlUntilCollision);

        static void ForceOrig(HealthComponent self, DamageInfo damageInfo, bool alwaysApply, bool disableAirControlUntilCollision)
            => self.TakeDamageForce(damageInfo.force, alwaysApply, disableAirControlUntilCollision);
        static void ForceOrig(HealthComponent self, Vector3 force, bool alwaysApply, bool disableAirControlUntilCollision)
        {
            if (self.body.characterMotor) self.body.characterMotor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision);
        }

        /// <summary>Crits double; armor scales by 100 / (100 + armor) unless bypassed; shield goes first.</summary>
        static void TakeDamageOrig(HealthComponent self, DamageInfo damageInfo)
        {
            // Barrier is never spent in this stub, while the game takes damage from barrier before
            // shield. Crits here always double the damage, whereas the game multiplies by the
            // attacker's crit multiplier, which items can raise.
            if (!self.alive) { damageInfo.rejected = true; return; }
            float amount = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            float armor = self.body.armor;
            if ((damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
                amount *= armor >= 0 ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            float toShield = Math.Min(self.shield, amount);
            self.shield -= toShield;
            self.health -= amount - toShield;
            self.body.outOfDangerStopwatch = 0f;
            self.body.outOfDanger = false;
            string type = damageInfo.damageType.damageType == DamageType.Generic ? "" : " " + damageInfo.damageType.damageType;
            Engine.Report($"damage {amount:0.##} to {self.name}{(damageInfo.crit ? " crit" : "")}{type}");
            if (damageInfo.force != Vector3.zero) self.TakeDamageForce(damageInfo);
            if (self.health > 0) return;
            self.health = 0;
            Engine.Report($"death {self.name}");
            GlobalEventManager.Death(new DamageReport { damageInfo = damageInfo, victim = self });
            CharacterDeathBehavior death = self.GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
        public Inventory inventory => GetComponent<Inventory>();

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.teamComponent.teamIndex = teamIndex;
            return body;
        }
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance;
        public NodeGraph groundNodes, airNodes;
        void OnEnable() => instance = this;
        public NodeGraph GetNodeGraph(MapNodeGroup.GraphType type) => type == MapNodeGroup.GraphType.Air ? airNodes : groundNodes;
    }
}

namespace RoR2.Navigation
{
    public class MapNodeGroup
    {
        public enum GraphType { Ground, Air, Rail }
    }

    public struct NodeIndex
    {
        public int nodeIndex;
    }

    public class NodeGraph : ScriptableObject
    {
        public Vector3[] nodes = new Vector3[0];
        public NodeIndex FindClosestNode(Vector3 position, HullClassification hullClassification, float maxDistance = float.PositiveInfinity)
        {
            int best = -1;
            for (int i = 0; i < nodes.Length; i++)
                if (Vector3.Distance(nodes[i], position) <= maxDistance && (best < 0 || Vector3.Distance(nodes[i], position) < Vector3.Distance(nodes[best], position))) best = i;
            return new NodeIndex { nodeIndex = best };
        }
        public bool GetNodePosition(NodeIndex nodeIndex, out Vector3 position)
        {
            bool found = nodeIndex.nodeIndex >= 0 && nodeIndex.nodeIndex < nodes.Length;
            position = found ? nodes[nodeIndex.nodeIndex] : Vector3.zero;
            return found;
        }
    }
}

namespace RoR2.Networking
{
    public class NetworkManagerSystem { }
}
