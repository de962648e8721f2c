// Stand-in for the game's addressable assets: built once from GameAssets.txt in the placeholder
// format, then wired where the game's own prefabs hold references. Not the game's assets.
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Builds the catalog from the embedded GameAssets.txt resource. The static constructor then
    /// fills in the fields and references needed by the Commando body, the monster and player
    /// masters, Treebot, the micro missile, the HUD health bar and the haunted ward prefabs. Last,
    /// it registers every catalog prefab that has an EffectComponent or ProjectileController in
    /// ContentManager's lists.
    /// </summary>
    public static class GameAssets
    {
        public static readonly Dictionary<string, Object> catalog = AssetBundle.LoadFromStream(
            typeof(GameAssets).Assembly.GetManifestResourceStream("GameAssets.txt")).All.ToDictionary(kv => kv.Key, kv => kv.Value);

        static GameObject Get(string key) => (GameObject)catalog[key];

        static GameAssets()
        {
            WireCommando(Get("RoR2/Base/Commando/CommandoBody.prefab"));
            var monster = Get("RoR2/Base/Commando/CommandoMonsterMaster.prefab").GetComponent<CharacterMaster>();
            monster.bodyPrefab = Get("RoR2/Base/Commando/CommandoBody.prefab");
            monster.teamIndex = TeamIndex.Monster;
            Get("RoR2/Base/Core/PlayerMaster.prefab").GetComponent<CharacterMaster>().teamIndex = TeamIndex.Player;
            Get("RoR2/Base/Treebot/TreebotBody.prefab").GetComponent<ModelLocator>().modelTransform = Get("RoR2/Base/Treebot/TreebotBody.prefab").transform.GetChild(0);
            Get("RoR2/Base/Drones/MicroMissileProjectile.prefab").GetComponent<MissileController>().maxVelocity = 100f;

            HealthBar bar = Get("RoR2/Base/UI/HUDSimple.prefab").GetComponentInChildren<HealthBar>();
            bar.barContainer = (RectTransform)bar.transform.Find("BarContainer");
            TextMeshProUGUI[] texts = bar.GetComponentsInChildren<TextMeshProUGUI>(true);
            bar.currentHealthText = texts[0];
            bar.fullHealthText = texts[1];

            BuffWard ward = Get("RoR2/Base/EliteHaunted/AffixHauntedWard.prefab").GetComponent<BuffWard>();
            ward.buffDef = (BuffDef)catalog["RoR2/Base/Common/bdCloak.asset"];
            ward.radius = 10f;

            ContentManager.masterPrefabs.Add(monster.gameObject);
            foreach (GameObject g in catalog.Values.OfType<GameObject>())
            {
                if (g.GetComponent<EffectComponent>()) ContentManager.effectPrefabs.Add(g);
                if (g.GetComponent<ProjectileController>()) ContentManager.projectilePrefabs.Add(g);
            }
        }

        static void WireCommando(GameObject body)
        {
            Transform modelBase = body.transform.Find("ModelBase"), model = modelBase.GetChild(0);
            var characterBody = body.GetComponent<CharacterBody>();
            characterBody.baseNameToken = "COMMANDO_BODY_NAME";
            characterBody.baseMaxHealth = 110f;
            characterBody.baseRegen = 1f;
            characterBody.baseMoveSpeed = 7f;
            characterBody.baseAcceleration = 80f;
            characterBody.baseDamage = 12f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseCrit = 1f;
            characterBody.baseJumpPower = 15f;
            characterBody.aimOriginTransform = body.transform.Find("AimOrigin");
            characterBody.aimOriginTransform.localPosition = new Vector3(0f, 1.5f, 0f);
            characterBody.coreTransform = model.Find("center");
            body.GetComponent<HealthComponent>().health = 110f;

            string[] names = { "Body", "Weapon", "Slide" };
            EntityStateMachine[] machines = body.GetComponents<EntityStateMachine>();
            // Machines are named by their component order, so a body with more than three machines
            // would overrun names. The first machine gets GenericCharacterMain as its main state,
            // and every other one gets Idle.
            for (int i = 0; i < machines.Length; i++)
            {
                machines[i].customName = names[i];
                machines[i].mainStateType = new SerializableEntityStateType(i == 0 ? typeof(GenericCharacterMain) : typeof(Idle));
            }
            body.GetComponent<NetworkStateMachine>().stateMachines = machines;
            var death = body.GetComponent<CharacterDeathBehavior>();
            death.deathStateMachine = machines[0];
            death.deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));
            body.GetComponent<SfxLocator>().deathSound = "Play_commando_death";

            var motor = body.GetComponent<CharacterMotor>();
            motor.characterDirection = body.GetComponent<CharacterDirection>();
            body.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().CharacterController = motor;
            body.GetComponent<CharacterDirection>().targetTransform = modelBase;
            var cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraParams.name = "ccpStandard";
            cameraParams.data = new CharacterCameraParamsData { minPitch = -70f, maxPitch = 70f, pivotVerticalOffset = 1.6f, idealLocalCameraPos = new Vector3(0f, 0f, -10f), fov = 60f };
            body.GetComponent<CameraTargetParams>().cameraParams = cameraParams;

            var locator = body.GetComponent<ModelLocator>();
            locator.modelBaseTransform = modelBase;
            locator.modelTransform = model;
            model.GetComponent<CharacterModel>().body = characterBody;
            model.Find("center").localPosition = new Vector3(0f, 1f, 0f);
            var hurtBox = model.GetComponentInChildren<HurtBox>();
            hurtBox.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            hurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            hurtBox.healthComponent = body.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            hurtBox.hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            hurtBox.hurtBoxGroup.hurtBoxes = new[] { hurtBox };
            hurtBox.hurtBoxGroup.mainHurtBox = hurtBox;
        }
    }
}
