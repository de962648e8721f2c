// Stand-in for the game's attacks, searches, effects, projectiles and the huntress tracker. Not the
// game: hurt boxes are spheres at their transforms, bullets hit the nearest enemy one along the ray,
// projectiles fly straight at their target and hit on arrival.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using UnityEngine;

namespace RoR2
{
    static class HurtBoxes
    {
        internal const float radius = 1f;
        internal static IEnumerable<HurtBox> Live() => Engine.SceneObjects().SelectMany(g => g.GetComponents<HurtBox>()).Where(h => h.healthComponent);
        internal static TeamIndex Team(HurtBox h) => h.healthComponent.body.teamComponent.teamIndex;
    }

    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates = HurtBoxes.Live().Where(h => ((1 << h.gameObject.layer) & mask) != 0 && Vector3.Distance(h.transform.position, origin) <= radius + HurtBoxes.radius).ToList();
            return this;
        }
        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask mask) { candidates.RemoveAll(h => !mask.HasTeam(HurtBoxes.Team(h))); return this; }
        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities() { candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList(); return this; }
        public SphereSearch OrderCandidatesByDistance() { candidates = candidates.OrderBy(h => Vector3.Distance(h.transform.position, origin)).ToList(); return this; }
        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public Vector3 searchOrigin, searchDirection;
        public TeamMask teamMaskFilter;
        public float maxAngleFilter = 180f, maxDistanceFilter = float.PositiveInfinity;
        public SortMode sortMode;
        public bool filterByDistinctEntity, filterByLoS;
        List<HurtBox> candidates = new List<HurtBox>();

        float Distance(HurtBox h) => Vector3.Distance(h.transform.position, searchOrigin);
        float Angle(HurtBox h) => Vector3.Angle(searchDirection, h.transform.position - searchOrigin);

        /// <summary>Living bullseyes of the team filter within the angle of the direction, in sight and range.</summary>
        public void RefreshCandidates()
        {
            candidates = HurtBoxes.Live().Where(h => h.isBullseye && h.healthComponent.alive && teamMaskFilter.HasTeam(HurtBoxes.Team(h)) && Angle(h) <= maxAngleFilter
                && !(filterByLoS && Physics.Raycast(searchOrigin, h.transform.position - searchOrigin, Distance(h), LayerIndex.world.mask))).ToList();
            FilterByDistance();
            if (filterByDistinctEntity) candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
            if (sortMode == SortMode.Angle) candidates = candidates.OrderBy(Angle).ToList();
            else if (sortMode != SortMode.None) candidates = candidates.OrderBy(Distance).ThenBy(Angle).ToList();
        }
        public void FilterByDistance() => candidates.RemoveAll(h => Distance(h) > maxDistanceFilter);
        public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(h => h.healthComponent.gameObject == gameObject);
        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    public class BulletAttack
    {
        public enum FalloffModel { None }
        public uint bulletCount = 1;
        public Vector3 aimVector, origin;
        public float damage, force, maxDistance = 200f, minSpread, maxSpread, procCoefficient = 1f, radius, spreadPitchScale = 1f, spreadYawScale = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel;
        /// <summary>
        /// stopperMask is never read in this stub, unlike the game's BulletAttack, where it decides
        /// which hits stop a bullet; here every bullet ends at its first hit.
        /// </summary>
        public LayerMask hitMask, stopperMask;
        public bool isCrit, smartCollision, sniper;
        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public string muzzleName = "";
        public ProcChainMask procChainMask;

        public void Fire()
        {
            TeamIndex team = owner && owner.GetComponent<TeamComponent>() ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
            Transform muzzle = owner && owner.GetComponent<ModelLocator>() ? owner.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>()?.FindChild(muzzleName) : null;
            for (int i = 0; i < bulletCount; i++)
            {
                Vector3 side = Vector3.Cross(Vector3.up, aimVector);
                Vector3 dir = Quaternion.AngleAxis(UnityEngine.Random.Range(minSpread, maxSpread) * spreadYawScale, Vector3.up)
                    * Quaternion.AngleAxis(UnityEngine.Random.Range(minSpread, maxSpread) * spreadPitchScale, side == Vector3.zero ? Vector3.right : side) * aimVector.normalized;
                float end = Physics.Raycast(origin, dir, out RaycastHit floor, maxDistance, hitMask) ? floor.distance : maxDistance;
                HurtBox hit = null;
                foreach (HurtBox h in HurtBoxes.Live().Where(h => h.healthComponent.alive && HurtBoxes.Team(h) != team))
                {
                    Vector3 to = h.transform.position - origin;
                    float along = Vector3.Dot(to, dir), r = HurtBoxes.radius + radius, miss = to.sqrMagnitude - along * along;
                    if (along < 0 || miss > r * r || along - MathF.Sqrt(r * r - miss) > end) continue;
                    end = Math.Max(0, along - MathF.Sqrt(r * r - miss));
                    hit = h;
                }
                Vector3 point = origin + dir * end;
                if (hit)
                {
                    hit.healthComponent.TakeDamage(new DamageInfo { damage = damage, crit = isCrit, attacker = owner, position = point, force = dir * force, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask });
                    if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, point, -dir, true);
                }
                if (tracerEffectPrefab) EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = point, start = muzzle ? muzzle.position : origin }, true);
            }
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear }
        public Vector3 position;
        public GameObject attacker;
        public AttackerFiltering attackerFiltering;
        public float baseDamage, radius, procCoefficient = 1f, baseForce;
        public bool crit;
        /// <summary>
        /// falloffModel is ignored in this stub, so every victim takes the full baseDamage, unlike
        /// the game, where Linear falloff lowers damage with distance from the centre.
        /// </summary>
        public FalloffModel falloffModel;
        public TeamIndex teamIndex;
        public DamageTypeCombo damageType;

        /// <summary>Hits each enemy entity with a hurt box within the radius once.</summary>
        public void Fire()
        {
            var search = new SphereSearch { origin = position, radius = radius, mask = LayerIndex.entityPrecise.mask };
            foreach (HurtBox h in search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(teamIndex)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes())
            {
                if (attackerFiltering == AttackerFiltering.NeverHitSelf && h.healthComponent.gameObject == attacker) continue;
                h.healthComponent.TakeDamage(new DamageInfo { damage = baseDamage, crit = crit, attacker = attacker, position = h.transform.position, force = (h.transform.position - position).normalized * baseForce, procCoefficient = procCoefficient, damageType = damageType });
            }
        }
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public GameObject rootObject;
        public int modelChildIndex = -1;
        public void SetChildLocatorTransformReference(GameObject rootObject, int childIndex)
        {
            this.rootObject = rootObject;
            modelChildIndex = childIndex;
        }
    }

    /// <summary>Spawns only registered effects (the game's own and those added through R2API):
    /// reports them and plays their sound.</summary>
    public static class EffectManager
    {
        /// <summary>
        /// transmit is ignored in this stub, which only reports the effect and plays its sound; the
        /// game's EffectManager creates an instance of the effect and, when transmitting, sends it
        /// on to clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!ContentManager.effectPrefabs.Contains(effectPrefab)) { Engine.Report($"error effect {(effectPrefab ? effectPrefab.name : "null")} is not registered"); return; }
            Engine.Report($"effect {effectPrefab.name} at {effectData.origin}");
            string sound = effectPrefab.GetComponent<EffectComponent>()?.soundName;
            if (!string.IsNullOrEmpty(sound)) Util.PlaySound(sound, effectPrefab);
        }
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
            => SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);
        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
            => SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = Quaternion.LookRotation(normal) }, transmit);
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            Transform muzzle = obj.GetComponent<ModelLocator>()?.modelTransform.GetComponent<ChildLocator>()?.FindChild(muzzleName);
            SpawnEffect(effectPrefab, new EffectData { origin = muzzle ? muzzle.position : obj.transform.position }, transmit);
        }
    }

    public class HuntressTracker : MonoBehaviour
    {
        public float maxTrackingDistance = 20f, maxTrackingAngle = 20f, trackerUpdateFrequency = 10f;
        public HurtBox trackingTarget { get; private set; }
        protected CharacterBody characterBody;
        float stopwatch;

        protected void Awake() => characterBody = GetComponent<CharacterBody>();
        /// <summary>
        /// Start does nothing and no Indicator is kept in this stub, so the target is never marked,
        /// unlike the game's tracker, which shows an indicator on trackingTarget.
        /// </summary>
        protected void Start() { }
        protected void OnDisable() => trackingTarget = null;

        /// <summary>Keeps the nearest living enemy within the distance and angle of the aim.</summary>
        protected void FixedUpdate()
        {
            if ((stopwatch += Time.fixedDeltaTime) < 1f / trackerUpdateFrequency) return;
            stopwatch = 0f;
            Ray aim = characterBody.inputBank.GetAimRay();
            var search = new BullseyeSearch
            {
                searchOrigin = aim.origin, searchDirection = aim.direction, maxDistanceFilter = maxTrackingDistance, maxAngleFilter = maxTrackingAngle,
                teamMaskFilter = TeamMask.GetEnemyTeams(characterBody.teamComponent.teamIndex), sortMode = BullseyeSearch.SortMode.Distance, filterByLoS = true
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            trackingTarget = search.GetResults().FirstOrDefault();
        }
    }

    /// <summary>A visual marker kept on a target while active; reported as it comes and goes.</summary>
    public class Indicator
    {
        readonly GameObject owner, visualizerPrefab;
        bool isActive;
        public Transform targetTransform;
        public Indicator(GameObject owner, GameObject visualizerPrefab) { this.owner = owner; this.visualizerPrefab = visualizerPrefab; }
        public bool active
        {
            get => isActive;
            set
            {
                if (isActive == value) return;
                isActive = value;
                // Turning the indicator on only writes a report in this stub; the game's Indicator
                // instantiates visualizerPrefab over targetTransform.
                Engine.Report($"indicator {visualizerPrefab.name} of {owner.name} " + (value && targetTransform ? "on " + targetTransform.root.name : "off"));
            }
        }
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner, target;
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;

        internal void Hit()
        {
            HurtBox hurtBox = target.GetComponent<HurtBox>();
            HealthComponent victim = hurtBox ? hurtBox.healthComponent : target.GetComponent<HealthComponent>();
            if (victim) victim.TakeDamage(new DamageInfo { damage = damage, crit = crit, attacker = owner, position = transform.position, force = transform.forward * force, damageType = damageType });
            Destroy(gameObject);
        }
    }

    /// <summary>Flies straight at its target at maxVelocity and hits on arrival; without a target it is gone.</summary>
    public class MissileController : MonoBehaviour
    {
        public float maxVelocity = 25f;
        void FixedUpdate()
        {
            var projectile = GetComponent<ProjectileController>();
            if (!projectile.target) { Destroy(gameObject); return; }
            Vector3 to = projectile.target.transform.position - transform.position;
            if (to.magnitude <= maxVelocity * Time.fixedDeltaTime) { transform.position = projectile.target.transform.position; projectile.Hit(); return; }
            transform.position += to.normalized * maxVelocity * Time.fixedDeltaTime;
            transform.forward = to;
        }
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();
        /// <summary>
        /// speedOverride, fuseOverride and damageColorIndex are ignored in this stub, unlike the
        /// game's ProjectileManager, which applies them to the spawned projectile.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, float fuseOverride = -1f, DamageTypeCombo? damageType = null)
        {
            if (!ContentManager.projectilePrefabs.Contains(prefab)) { Engine.Report($"error projectile {prefab.name} is not registered"); return; }
            var projectile = UnityEngine.Object.Instantiate(prefab, position, rotation).GetComponent<ProjectileController>();
            projectile.owner = owner;
            projectile.target = target;
            projectile.damage = damage;
            projectile.force = force;
            projectile.crit = crit;
            projectile.damageType = damageType ?? default;
            Engine.Report($"projectile {prefab.name} from {owner.name}{(target ? " at " + target.transform.root.name : "")}");
        }
    }
}

namespace RoR2.ContentManagement
{
    /// <summary>What the game knows: its own content and what R2API added.</summary>
    public static class ContentManager
    {
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>(), masterPrefabs = new List<GameObject>(),
            effectPrefabs = new List<GameObject>(), projectilePrefabs = new List<GameObject>();
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static readonly List<Skills.SkillDef> skillDefs = new List<Skills.SkillDef>();
        public static readonly List<Skills.SkillFamily> skillFamilies = new List<Skills.SkillFamily>();
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public static readonly List<Type> entityStateTypes = new List<Type>();
    }
}
