/*
 * Registers a playable survivor with the game when the plugin loads. Awake binds two config
 * entries, loads assets, builds the body prefab by cloning the Commando body and fitting a bundled
 * model into it, registers entity states, registers the survivor, its skills and a master, and
 * then calls Hook.Hooks. The prefab is kept in the static characterPrefab field and every later
 * step reads it, so CreatePrefab must run before RegisterCharacter. Only the four base skills are
 * bound to SkillLocator slots; the bunker, tank and override skill defs are built and kept in
 * static fields. All display text goes through LanguageAPI tokens that the body, survivor and
 * skill defs refer to by key.
 */
using System;
using System.IO;
using Path = System.IO.Path;
using System.Security;
using System.Security.Permissions;
using BepInEx;
using R2API.Utils;
using RoR2.Skills;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Runtime.CompilerServices;
using R2API;
using UnityEngine.Networking;
using System.Collections.Generic;
using EntityStates;
using BepInEx.Configuration;
using KinematicCharacterController;

namespace Liberator
{
    /// <summary>
    /// BepInEx loads this plugin only after every listed R2API submodule, and a HardDependency that
    /// is missing stops the plugin from loading. The NetworkCompatibility attribute requires every
    /// player in a multiplayer session to have the mod at the same version.
    /// </summary>
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.skins", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, VERSION)]
    public class MainPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// These identity constants feed the BepInPlugin attribute. The network compatibility check
        /// compares VERSION between peers.
        /// </summary>
        public const string MODUID = "com.Garterio.Liberator";
        public const string MODNAME = "Liberator";
        public const string VERSION = "1.2.1";

        /// <summary>
        /// One colour is shared by the body's bodyColor and the survivor's primaryColor. Color32
        /// channels run from 0 to 255 and become 0 to 1 floats when converted, so 88 becomes about
        /// 0.345.
        /// </summary>
        public static readonly Color characterColor = new Color32(88, 90, 98, 255);
        public const string SURVIVORNAME = "Liberator";
        public const string SURVIVORNAMEKEY = "LIBERATOR";

        /// <summary>
        /// Set once by CreatePrefab and read by RegisterCharacter and every Setup method. It is
        /// null until CreatePrefab has run.
        /// </summary>
        public static GameObject characterPrefab;

        internal const bool melee = false;
        /// <summary>
        /// PrimarySetup and UtilitySetup create these defs but attach neither one to a SkillLocator
        /// slot. Both fields stay null until RegisterCharacter has run SkillSetup.
        /// </summary>
        internal static SkillDef primaryOverride;
        internal static SkillDef utilityOverride;

        /// <summary>
        /// Bunker variants of primary, secondary and utility. They are filled by the matching Setup
        /// methods and are not bound to the prefab here.
        /// </summary>
        internal static SkillDef bunkerPrimaryOverride;
        internal static SkillDef bunkerSecondaryOverride;
        internal static SkillDef bunkerUtilityOverride;

        /// <summary>
        /// Tank variants, created in the same Setup calls as the bunker set and also left unbound
        /// here.
        /// </summary>
        internal static SkillDef tankPrimaryOverride;
        internal static SkillDef tankSecondaryOverride;
        internal static SkillDef tankUtilityOverride;
        /// <summary>
        /// Awake fills this field with the plugin's ConfigFile after both entries are bound, so
        /// static code can reach it.
        /// </summary>
        internal static ConfigFile config;
        internal static ConfigEntry<bool> enableVO;
        internal static ConfigEntry<float> cameraHeight;
        private void Awake()
        {
            // Bind adds the entry with the given default when the config file lacks it and
            // otherwise returns the saved value. The defaults here are false for voice over and 25
            // for camera height.
            enableVO = Config.Bind("General", "Enable Voice Over", false, (ConfigDescription)null);
            cameraHeight = Config.Bind("Tank", "Camera Height", 25f, (ConfigDescription)null);

            config = Config;

            // Assets must be loaded first, because CreatePrefab and the Setup methods load the
            // model, the portrait and every skill icon from Assets.
            Assets.PopulateAssets();
            Prefabs.CreatePrefabs();

            // CreatePrefab fills characterPrefab, which RegisterCharacter and SkillSetup require.
            // The entity states are registered before any SkillDef that names them is created.
            CreatePrefab();

            RegisterStates();
            RegisterCharacter();
            // Hook.Hooks runs last, after the body, survivor, skills and master all exist.
            Hook.Hooks();
        }

        internal static void CreatePrefab()
        {
            // WaitForCompletion blocks until the Addressables load finishes, so the Commando body
            // is available at once. It serves as the template here and later supplies its
            // cameraParams.
            GameObject commandoBody = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();

            // The true argument has PrefabAPI register the clone as a networked prefab. The clone
            // keeps all of Commando's components, and the lines below reconfigure them instead of
            // adding new ones.
            characterPrefab = PrefabAPI.InstantiateClone(commandoBody, "LiberatorBody", true);
            characterPrefab.AddComponent<BarBehaviour>();
            // Setting the tracking range on the prefab means every spawned body starts with 60.
            Behaviour behaviour = characterPrefab.AddComponent<Behaviour>();
            behaviour.maxTrackingDistance = 60f;
            // With localPlayerAuthority set, the owning client's NetworkIdentity has authority
            // over this body.
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
            // Commando's model, camera pivot and aim origin are removed so replacements can be
            // built. Unity's Destroy is deferred to the end of the frame, so the old objects still
            // exist while a new object named ModelBase is created below.
            Destroy(characterPrefab.transform.Find("ModelBase").gameObject);
            Destroy(characterPrefab.transform.Find("CameraPivot").gameObject);
            Destroy(characterPrefab.transform.Find("AimOrigin").gameObject);

            // Components are added directly to the object loaded from the bundle, and the same
            // object is then parented under the new ModelBase.
            GameObject mdl = Assets.MainAssetBundle.LoadAsset<GameObject>("liberatorMdl");
            AnimationEvents animationEvents = mdl.AddComponent<AnimationEvents>();
            animationEvents.soundCenter = mdl;
            // The print effect starts disabled. It runs for 0.65 s, moving print height from 8.1
            // to 2 and bias from 5 to 0.95.
            PrintController liberatorPrintController = mdl.AddComponent<PrintController>();
            liberatorPrintController.enabled = false;
            liberatorPrintController.printTime = 0.65f;
            liberatorPrintController.disableWhenFinished = false;
            liberatorPrintController.startingPrintHeight = 8.1f;
            liberatorPrintController.maxPrintHeight = 2f;
            liberatorPrintController.startingPrintBias = 5f;
            liberatorPrintController.maxPrintBias = 0.95f;
            // EaseInOut from (0,0) to (1,1) maps normalized time to progress with smoothed ends
            // and is symmetric, so 0.325 s into the 0.65 s print the progress is 0.5.
            liberatorPrintController.printCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            // ModelBase sits 2 units above the body root at 1.5× scale. The model is parented
            // under it with identity values, so it inherits both the offset and the scale.
            GameObject modelBase = new GameObject("ModelBase");
            modelBase.transform.parent = characterPrefab.transform;
            modelBase.transform.localPosition = new Vector3(0f, 2.0f, 0f);
            modelBase.transform.localRotation = Quaternion.identity;
            modelBase.transform.localScale = Vector3.one * 1.5f;

            // AimOrigin sits at ModelBase's local zero, and scale does not move a zero position,
            // so aiming starts exactly 2 units above the body root.
            GameObject aimOrigin = new GameObject("AimOrigin");
            aimOrigin.transform.parent = modelBase.transform;
            aimOrigin.transform.localPosition = new Vector3(0f, 0f, 0f);
            aimOrigin.transform.localRotation = Quaternion.identity;
            aimOrigin.transform.localScale = Vector3.one;

            Transform modelTransform = mdl.transform;
            modelTransform.parent = modelBase.transform;
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localScale = Vector3.one;
            modelTransform.localRotation = Quaternion.identity;

            // The direction component turns targetTransform, which is now the new ModelBase. A
            // turnSpeed of 0 means it turns at zero rate.
            CharacterDirection characterDirection = characterPrefab.GetComponent<CharacterDirection>();
            characterDirection.targetTransform = modelBase.transform;
            characterDirection.modelAnimator = mdl.GetComponentInChildren<Animator>();
            characterDirection.turnSpeed = 0f;
            CharacterBody bodyPrefabBodyComponent = characterPrefab.GetComponent<CharacterBody>();
            // Component.name reads and writes the GameObject's name, so this line also renames the
            // prefab object.
            bodyPrefabBodyComponent.name = "LiberatorBody";
            bodyPrefabBodyComponent.baseNameToken = "LIBERATOR_NAME";
            bodyPrefabBodyComponent.subtitleNameToken = "LIBERATOR_SUBTITLE";
            // bodyFlags is assigned rather than OR-ed, so any flags inherited from Commando are
            // dropped and only ImmuneToExecutes remains.
            bodyPrefabBodyComponent.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            bodyPrefabBodyComponent.rootMotionInMainState = false;
            bodyPrefabBodyComponent.mainRootSpeed = 0f;
            // Each stat pairs a base value with a per-level growth value. For example, damage
            // starts at 12 and grows by 2.4 per level, while move speed and attack speed have no
            // growth.
            bodyPrefabBodyComponent.baseMaxHealth = 50f;
            bodyPrefabBodyComponent.levelMaxHealth = 35;
            bodyPrefabBodyComponent.baseRegen = 1.5f;
            bodyPrefabBodyComponent.levelRegen = 0.2f;
            bodyPrefabBodyComponent.baseMaxShield = 0;
            bodyPrefabBodyComponent.levelMaxShield = 0;
            bodyPrefabBodyComponent.baseMoveSpeed = 9.45f;
            bodyPrefabBodyComponent.levelMoveSpeed = 0f;
            bodyPrefabBodyComponent.baseAcceleration = 110f;
            bodyPrefabBodyComponent.baseJumpPower = 15f;
            bodyPrefabBodyComponent.levelJumpPower = 0f;
            bodyPrefabBodyComponent.baseDamage = 12f;
            bodyPrefabBodyComponent.levelDamage = 2.4f;
            bodyPrefabBodyComponent.baseAttackSpeed = 1f;
            bodyPrefabBodyComponent.levelAttackSpeed = 0f;
            bodyPrefabBodyComponent.baseCrit = 1f;
            bodyPrefabBodyComponent.levelCrit = 0f;
            bodyPrefabBodyComponent.baseArmor = 0f;
            bodyPrefabBodyComponent.levelArmor = 0f;
            bodyPrefabBodyComponent.baseJumpCount = 0;
            // Sprinting multiplies movement speed, so the base 9.45 becomes about 13.7 before any
            // other bonuses.
            bodyPrefabBodyComponent.sprintingSpeedMultiplier = 1.45f;
            bodyPrefabBodyComponent.wasLucky = false;
            bodyPrefabBodyComponent.hideCrosshair = false;
            bodyPrefabBodyComponent.aimOriginTransform = aimOrigin.transform;
            bodyPrefabBodyComponent.hullClassification = HullClassification.Human;
            // The portrait is taken from a Sprite's texture. If the bundle has no sprite named
            // "portrait", LoadAsset returns null and reading .texture throws.
            bodyPrefabBodyComponent.portraitIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("portrait").texture;
            bodyPrefabBodyComponent.isChampion = false;
            bodyPrefabBodyComponent.currentVehicle = null;
            bodyPrefabBodyComponent.skinIndex = 0u;
            bodyPrefabBodyComponent.bodyColor = characterColor;
            HealthComponent bodyPrefabHealthComponent = characterPrefab.GetComponent<HealthComponent>();
            // Starting health equals baseMaxHealth, so the prefab begins full, and shield and
            // barrier start empty.
            bodyPrefabHealthComponent.health = bodyPrefabBodyComponent.baseMaxHealth;
            bodyPrefabHealthComponent.shield = 0f;
            bodyPrefabHealthComponent.barrier = 0f;
            CharacterMotor bodyPrefabCharacterMotor = characterPrefab.GetComponent<CharacterMotor>();
            bodyPrefabCharacterMotor.walkSpeedPenaltyCoefficient = 1f;
            bodyPrefabCharacterMotor.characterDirection = characterDirection;
            bodyPrefabCharacterMotor.muteWalkMotion = false;
            // The motor mass of 160 is copied to the Rigidbody further down, so the two physics
            // views of the body agree.
            bodyPrefabCharacterMotor.mass = 160f;
            bodyPrefabCharacterMotor.airControl = 0.25f;
            bodyPrefabCharacterMotor.disableAirControlUntilCollision = false;
            bodyPrefabCharacterMotor.generateParametersOnAwake = true;
            InputBankTest bodyPrefabInputBank = characterPrefab.GetComponent<InputBankTest>();
            bodyPrefabInputBank.moveVector = Vector3.zero;
            CameraTargetParams bodyPrefabCameraTargetParams = characterPrefab.GetComponent<CameraTargetParams>();
            // Camera parameters are borrowed from the untouched Commando prefab. The pivot is
            // cleared because the cloned CameraPivot was destroyed above.
            bodyPrefabCameraTargetParams.cameraParams = commandoBody.GetComponent<CameraTargetParams>().cameraParams;
            bodyPrefabCameraTargetParams.cameraPivotTransform = null;
            bodyPrefabCameraTargetParams.recoil = Vector2.zero;
            bodyPrefabCameraTargetParams.dontRaycastToPivot = false;
            ModelLocator bodyPrefabModelLocator = characterPrefab.GetComponent<ModelLocator>();
            // ModelLocator now points at the bundled model and the new ModelBase.
            // dontDetatchFromParent keeps the model under ModelBase, and autoUpdateModelTransform
            // is turned off.
            bodyPrefabModelLocator.modelTransform = modelTransform;
            bodyPrefabModelLocator.modelBaseTransform = modelBase.transform;
            bodyPrefabModelLocator.dontReleaseModelOnDeath = false;
            bodyPrefabModelLocator.autoUpdateModelTransform = false;
            bodyPrefabModelLocator.dontDetatchFromParent = true;
            bodyPrefabModelLocator.noCorpse = false;
            bodyPrefabModelLocator.normalizeToFloor = false;
            bodyPrefabModelLocator.preserveModel = false;
            // The model must carry a ChildLocator, because the bunkerCollider and mainBone lookups
            // below dereference its results without checks.
            ChildLocator childLocator = mdl.GetComponent<ChildLocator>();
            CharacterModel characterModel = mdl.AddComponent<CharacterModel>();
            var rendererInfos = new List<CharacterModel.RendererInfo>();
            // Every skinned mesh in the model becomes a RendererInfo entry, including meshes that
            // are switched off in this loop, so skins can still address them.
            SkinnedMeshRenderer[] skinnedMeshRenderers = mdl.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
            {
                // The renderer's new material and the RendererInfo's defaultMaterial refer to the
                // same instance returned by InstantiateMaterial.
                skinnedMeshRenderer.material = Utils.InstantiateMaterial(skinnedMeshRenderer.material);
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = skinnedMeshRenderer,
                    defaultMaterial = skinnedMeshRenderer.material,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                });
                // Only the renderer named "base" stays active; every other mesh is hidden until a
                // skin turns it on. The default skin below passes the same name, "base".
                if (skinnedMeshRenderer.name != "base")
                {
                    skinnedMeshRenderer.gameObject.SetActive(false);
                }
            }
            // This one array is shared by the CharacterModel and all eight skin definitions.
            CharacterModel.RendererInfo[] baseRendererInfos = rendererInfos.ToArray();
            characterModel.body = bodyPrefabBodyComponent;
            characterModel.baseRendererInfos = baseRendererInfos;
            characterModel.autoPopulateLightInfos = true;
            characterModel.temporaryOverlays = new List<TemporaryOverlayInstance>();
            // This line requires at least one SkinnedMeshRenderer in the model; an empty array
            // throws IndexOutOfRangeException here.
            characterModel.mainSkinnedMeshRenderer = skinnedMeshRenderers[0];
            // The skin name tokens are registered before the skin defs that use them as keys, in
            // the same order as the skins array.
            LanguageAPI.Add("LIBERATORBODY_DEFAULT_SKIN_NAME", "Default");
            LanguageAPI.Add("LIBERATORBODY_SKIN01_NAME", "Black Ops");
            LanguageAPI.Add("LIBERATORBODY_SKIN02_NAME", "Covert Ops");
            LanguageAPI.Add("LIBERATORBODY_SKIN03_NAME", "Marauder");
            LanguageAPI.Add("LIBERATORBODY_SKIN04_NAME", "Mercenary");
            LanguageAPI.Add("LIBERATORBODY_SKIN05_NAME", "Tyrador");
            LanguageAPI.Add("LIBERATORBODY_SKIN06_NAME", "Umojan");
            LanguageAPI.Add("LIBERATORBODY_SKIN07_NAME", "Zerg");
            ModelSkinController charModelSkinController = mdl.AddComponent<ModelSkinController>();
            // Array order sets skin indices, so index 0, the Default skin, matches the prefab's
            // skinIndex of 0. Each entry passes a name in the same form as "base".
            charModelSkinController.skins = new[]
{
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, mdl, "LIBERATORBODY_DEFAULT_SKIN_NAME", "base", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, mdl, "LIBERATORBODY_SKIN01_NAME", "blackops", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, mdl, "LIBERATORBODY_SKIN02_NAME", "covertops", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, mdl, "LIBERATORBODY_SKIN03_NAME", "junker", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, mdl, "LIBERATORBODY_SKIN04_NAME", "merc", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, mdl, "LIBERATORBODY_SKIN05_NAME", "silver", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, mdl, "LIBERATORBODY_SKIN06_NAME", "umojan", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, mdl, "LIBERATORBODY_SKIN07_NAME", "zerg", baseRendererInfos))
            };

            // Colliders are gathered before the ragdoll capsules are added, so those capsules
            // never become hurt boxes. The default GetComponentsInChildren also skips colliders on
            // inactive objects, including any on meshes switched off above.
            Collider[] modelColliders = mdl.GetComponentsInChildren<Collider>();
            HurtBoxGroup hurtBoxGroup = mdl.AddComponent<HurtBoxGroup>();
            List<HurtBox> hurtBoxesList = new List<HurtBox>();
            foreach (Collider childCollider in modelColliders)
            {
                // Each collider becomes a hurt box on the precise-entity layer that reports to
                // this body's HealthComponent. Because mainHurtBox is reassigned on every pass,
                // the last collider found ends up as the main one.
                HurtBox hurtBox = childCollider.gameObject.AddComponent<HurtBox>();
                hurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
                hurtBox.healthComponent = bodyPrefabHealthComponent;
                hurtBox.isBullseye = true;
                hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
                hurtBox.hurtBoxGroup = hurtBoxGroup;
                hurtBox.indexInGroup = 0;
                hurtBoxGroup.mainHurtBox = hurtBox;
                hurtBoxGroup.bullseyeCount = 1;
                hurtBoxesList.Add(hurtBox);
            }
            hurtBoxGroup.hurtBoxes = hurtBoxesList.ToArray();

            // bunkerCollider is switched off only after the hurt-box loop, so if its collider was
            // active it already has a HurtBox and appears in hurtBoxes.
            childLocator.FindChild("bunkerCollider").gameObject.SetActive(false);
            KinematicCharacterMotor kinematicCharacterMotor = characterPrefab.GetComponent<KinematicCharacterMotor>();
            // The kinematic motor is driven by the reconfigured CharacterMotor and is flagged as a
            // player character.
            kinematicCharacterMotor.CharacterController = bodyPrefabCharacterMotor;
            kinematicCharacterMotor.playerCharacter = true;
            PhysicMaterial physMaterialRagdoll = Addressables.LoadAssetAsync<PhysicMaterial>("RoR2/Base/Common/physmatRagdoll.physicMaterial").WaitForCompletion();
            List<Transform> ragdollBones = new List<Transform>();
            // includeInactive is true, so hidden bones are included, and GetComponentsInChildren
            // also returns mainBone itself.
            foreach (Transform transform in childLocator.FindChild("mainBone").GetComponentsInChildren<Transform>(true))
            {
                GameObject bone = transform.gameObject;
                bone.layer = LayerIndex.ragdoll.intVal;
                // A Rigidbody is added only when one is missing, because Unity allows one
                // Rigidbody per GameObject. A capsule collider is added on every pass, even to
                // bones that already have colliders.
                if (!bone.GetComponent<Rigidbody>())
                {
                    bone.AddComponent<Rigidbody>();
                }
                CapsuleCollider capsuleCollider = bone.AddComponent<CapsuleCollider>();
                capsuleCollider.radius = 0.4f;
                capsuleCollider.height = 3.5f;
                // The ragdoll physics material is assigned through both the instance and the
                // shared material properties.
                capsuleCollider.material = physMaterialRagdoll;
                capsuleCollider.sharedMaterial = physMaterialRagdoll;
                ragdollBones.Add(transform);
            }
            // The controller gets every bone that was prepared above, in hierarchy order.
            RagdollController ragdollController = mdl.AddComponent<RagdollController>();
            ragdollController.bones = ragdollBones.ToArray();
            // The player must be within 3 units to interact, and interactables in range are
            // highlighted.
            characterPrefab.GetComponent<Interactor>().maxInteractionDistance = 3f;
            characterPrefab.GetComponent<InteractionDriver>().highlightInteractor = true;
            SfxLocator sfxLocator = characterPrefab.GetComponent<SfxLocator>();
            // Only the death sound gets an event name; the other slots are overwritten.
            sfxLocator.deathSound = "Play_ui_player_death";
            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = "";
            sfxLocator.fallDamageSound = "";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";
            // The prefab Rigidbody is given the same mass of 160 as the motor.
            characterPrefab.GetComponent<Rigidbody>().mass = bodyPrefabCharacterMotor.mass;
            FootstepHandler footstepHandler = mdl.AddComponent<FootstepHandler>();
            footstepHandler.baseFootstepString = "Play_player_footstep";
            footstepHandler.sprintFootstepOverrideString = "";
            footstepHandler.enableFootstepDust = true;
            footstepHandler.footstepDustPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/GenericFootstepDust.prefab").WaitForCompletion();
            // GetComponent returns the first EntityStateMachine on the body, and it idles in
            // CharacterMain.
            EntityStateMachine bodyMainEntityStateMachine = bodyPrefabBodyComponent.GetComponent<EntityStateMachine>();
            bodyMainEntityStateMachine.mainStateType = new SerializableEntityStateType(typeof(CharacterMain));
            // An extra state machine named "Cannon" is created on the prefab and starts in Idle.
            Utils.NewStateMachine<Idle>(characterPrefab, "Cannon");
            CharacterDeathBehavior characterDeath = characterPrefab.GetComponent<CharacterDeathBehavior>();
            // The death machine is the same first EntityStateMachine whose main state was set
            // above.
            characterDeath.deathStateMachine = characterPrefab.GetComponent<EntityStateMachine>();
            characterDeath.deathState = new SerializableEntityStateType(typeof(DeathState));
            NetworkStateMachine networkStateMachine = bodyPrefabBodyComponent.GetComponent<NetworkStateMachine>();
            // State machines are collected after the Cannon machine is created, so any machine
            // that call adds to the body is networked as well.
            networkStateMachine.stateMachines = bodyPrefabBodyComponent.GetComponents<EntityStateMachine>();
            // The body is registered only once it is fully configured.
            ContentAddition.AddBody(characterPrefab);
        }

        //Character Info and Survivor Def
        private void RegisterCharacter()
        {
            #region Strings
            string lore = " <style=cSub>\r\n\r\n< ! > \r\n\r\n< ! > \r\n\r\n< ! > \r\n\r\n< ! > \r\n\r\n";
            string outro = "..and so they left, with another tyrannous dominion to vanquish.";
            string outroFailure = "..and so they vanished, another takes their last breath in the fight for freedom.";
            string lore2 = "\"Need Something Liberated?\"";
            #endregion

            // The lore and outro strings become tokens here. The body, survivor and skill defs
            // hold only the keys.
            LanguageAPI.Add("LIBERATOR_NAME", "Liberator");
            LanguageAPI.Add("LIBERATOR_DESCRIPTION", lore);
            LanguageAPI.Add("LIBERATOR_SUBTITLE", "Dreadnought");
            LanguageAPI.Add("LIBERATOR_OUTRO", outro);
            LanguageAPI.Add("LIBERATOR_FAIL", outroFailure);
            LanguageAPI.Add("LIBERATOR_LORE", lore2);

            // With unlockableDef null, the survivor is given no unlock requirement.
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "LIBERATOR_NAME";
            survivorDef.unlockableDef = null;
            survivorDef.descriptionToken = "LIBERATOR_DESCRIPTION";
            survivorDef.primaryColor = characterColor;
            survivorDef.bodyPrefab = characterPrefab;
            // The lobby display is built from the live prefab's ModelBase, so it needs
            // CreatePrefab to have finished.
            survivorDef.displayPrefab = Utils.NewDisplayModel(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "LiberatorDisplay");
            survivorDef.outroFlavorToken = "LIBERATOR_OUTRO";
            // This value sets where the survivor sorts in the selection list.
            survivorDef.desiredSortPosition = 22f;
            survivorDef.mainEndingEscapeFailureFlavorToken = "LIBERATOR_FAIL";
            ContentAddition.AddSurvivorDef(survivorDef);

            // Skills are attached after the survivor def is registered. The def holds a reference
            // to the same prefab object, so the skills added now are still seen through it.
            SkillSetup();

            // A master is cloned from Commando's monster master and pointed at this body.
            // bodyPrefab is set after AddMaster, which still works because both steps act on the
            // same object.
            GameObject characterMaster = PrefabAPI.InstantiateClone(Prefabs.Load<GameObject>("RoR2/Base/Commando/CommandoMonsterMaster.prefab"), "LiberatorMaster", true);
            ContentAddition.AddMaster(characterMaster);
            CharacterMaster charMaster = characterMaster.GetComponent<CharacterMaster>();
            charMaster.bodyPrefab = characterPrefab;
        }
        /// <summary>
        /// Every custom state named by a skill def or by the body's main state is registered here,
        /// before RegisterCharacter builds those defs. Idle and DeathState are not custom states
        /// and are not registered here.
        /// </summary>
        private void RegisterStates()
        {
            #region Old
            // One out flag is shared by every call and is overwritten each time.
            bool n;
            ContentAddition.AddEntityState<Primary>(out n);
            ContentAddition.AddEntityState<PrimaryOverride>(out n);
            ContentAddition.AddEntityState<Secondary>(out n);
            ContentAddition.AddEntityState<UtilityOverride>(out n);
            ContentAddition.AddEntityState<Secondary2>(out n);
            ContentAddition.AddEntityState<Utility>(out n);
            ContentAddition.AddEntityState<Special>(out n);
            ContentAddition.AddEntityState<FlyState>(out n);
            ContentAddition.AddEntityState<CharacterMain>(out n);
            ContentAddition.AddEntityState<MeleeSkillState>(out n);
            ContentAddition.AddEntityState<BasicMeleeSkillState>(out n);
            ContentAddition.AddEntityState<LiberatorState>(out n);
            #endregion

            ContentAddition.AddEntityState<Stationary>(out n);
            ContentAddition.AddEntityState<BunkerPrimary>(out n);
            ContentAddition.AddEntityState<BunkerSecondary>(out n);
            ContentAddition.AddEntityState<BunkerUtility>(out n);

            ContentAddition.AddEntityState<TankPrimary>(out n);
            ContentAddition.AddEntityState<TankSecondary>(out n);
            ContentAddition.AddEntityState<TankUtility>(out n);
        }

        /// <summary>
        /// DestroyImmediate removes the Commando GenericSkills at once. The deferred Destroy would
        /// leave them in place for the rest of the frame, where later component lookups would still
        /// find them.
        /// </summary>
        private void SkillSetup()
        {
            foreach (GenericSkill entries in characterPrefab.GetComponentsInChildren<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(entries);
            }
            // The passive is set first, and then the four slots are filled in order. Each Setup
            // method also builds that slot's bunker, tank or override variants.
            PassiveSetup();
            PrimarySetup();
            SecondarySetup();
            UtilitySetup();
            SpecialSetup();
        }
        private void PassiveSetup()
        {
            SkillLocator skillLocatorComponent = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("LIBERATOR_PASSIVE_NAME", "Precision");
            LanguageAPI.Add("LIBERATOR_PASSIVE_DESCRIPTION", "Fly at the cost of <style=cIsHealth>5 shield</style> per second. Press Jump to toggle flight.\r\n\r\nEvery <style=cIsUtility>120s</style> an enemy is randomly highlighted. Killing a highlighted enemy permanently increases <style=cIsHealth>health</style>, <style=cIsDamage>damage</style>, <style=cIsDamage>attack speed</style> and <style=cIsUtility>movement speed</style> by <style=cIsDamage>2%</style>.");
            // The passive is only a name, description and icon shown on the SkillLocator. No skill
            // def is built for it here.
            skillLocatorComponent.passiveSkill.enabled = true;
            skillLocatorComponent.passiveSkill.skillNameToken = $"LIBERATOR_PASSIVE_NAME";
            skillLocatorComponent.passiveSkill.skillDescriptionToken = $"LIBERATOR_PASSIVE_DESCRIPTION";
            skillLocatorComponent.passiveSkill.icon = Assets.Load<Sprite>("passive");
        }
        private void PrimarySetup()
        {
            SkillLocator skillLocatorComponent = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("LIBERATOR_M1", "Alternate Fire");
            LanguageAPI.Add("LIBERATOR_M1_DESCRIPTION", $"Slowly shoot for <style=cIsDamage>180% damage</style>.");

            // The type argument chooses the SkillDef class and the first argument is the state
            // that runs. The icon, description token and name token come last, and the other
            // arguments are positional values passed to Utils.
            SkillDef newPrim = Utils.NewSkillDef<SkillDef>(typeof(Primary), "Weapon", 0, 0f, true, false, true, InterruptPriority.Any, true, false, true, 0, 0, 0, Assets.Load<Sprite>("primary"), "LIBERATOR_M1_DESCRIPTION", "LIBERATOR_M1");
            // Only the base primary is wrapped in a GenericSkill and assigned to the slot.
            skillLocatorComponent.primary = Utils.NewGenericSkill(characterPrefab, newPrim);

            LanguageAPI.Add("LIBERATOR_M1_OVERRIDE", "Overseer Fire");
            LanguageAPI.Add("LIBERATOR_M1_OVERRIDE_DESCRIPTION", $"Fire high caliber shot for <style=cIsDamage>3000% damage</style>.");

            // The override primary is built with typeof(PrimaryOverride) and kept only in its
            // static field.
            primaryOverride = Utils.NewSkillDef<SkillDef>(typeof(PrimaryOverride), "Slide", 1, 3f, true, false, true, InterruptPriority.Any, true, false, true, 1, 1, 1, Assets.Load<Sprite>("primaryOverride"), "LIBERATOR_M1_OVERRIDE_DESCRIPTION", "LIBERATOR_M1_OVERRIDE");

            LanguageAPI.Add("LIBERATOR_M1_BUNKER", "Machine Gun");
            LanguageAPI.Add("LIBERATOR_M1_BUNKER_DESCRIPTION", $"Rapidly fire for <style=cIsDamage>90% damage</style>.");

            // The bunker primary is built with typeof(BunkerPrimary) and stored in
            // bunkerPrimaryOverride without being bound.
            bunkerPrimaryOverride = Utils.NewSkillDef<SkillDef>(typeof(BunkerPrimary), "Slide", 0, 0f, true, false, true, InterruptPriority.Any, true, false, true, 0, 0, 0, Assets.Load<Sprite>("bunkerPrimary"), "LIBERATOR_M1_BUNKER_DESCRIPTION", "LIBERATOR_M1_BUNKER");

            LanguageAPI.Add("LIBERATOR_M1_TANK", "Auto Cannon");
            LanguageAPI.Add("LIBERATOR_M1_TANK_DESCRIPTION", $"Automatically fire at nearby enemies, exploding on contact for <style=cIsDamage>200% damage</style>. Tracking distance scales with <style=cIsUtility>movement speed</style>, and explosion radius scales with <style=cIsDamage>attack speed</style>.");

            tankPrimaryOverride = Utils.NewSkillDef<SkillDef>(typeof(BunkerPrimary), "No", 0, 0f, true, false, true, InterruptPriority.Any, true, false, true, 0, 0, 0, Assets.Load<Sprite>("tankPrimary"), "LIBERATOR_M1_TANK_DESCRIPTION", "LIBERATOR_M1_TANK");
        }
        private void SecondarySetup()
        {
            SkillLocator skillLocatorComponent = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("LIBERATOR_M2", "Dash");
            LanguageAPI.Add("LIBERATOR_M2_DESCRIPTION", $"Quickly dash a short distance.");

            // The base secondary runs Secondary2 even though a Secondary state is also registered.
            // It uses InterruptPriority.Skill, while the primaries use Any.
            SkillDef newSecondary = Utils.NewSkillDef<SkillDef>(typeof(Secondary2), "Weapon", 4, 2f, true, false, false, InterruptPriority.Skill, true, false, false, 1, 1, 1, Assets.Load<Sprite>("secondary2"), "LIBERATOR_M2_DESCRIPTION", "LIBERATOR_M2");
            skillLocatorComponent.secondary = Utils.NewGenericSkill(characterPrefab, newSecondary);

            LanguageAPI.Add("LIBERATOR_M2_BUNKER", "Push");
            LanguageAPI.Add("LIBERATOR_M2_BUNKER_DESCRIPTION", $"Knockback nearby enemies for <style=cIsDamage>150% damage</style>.");

            // The bunker secondary runs BunkerSecondary and is only stored in its static field.
            bunkerSecondaryOverride = Utils.NewSkillDef<SkillDef>(typeof(BunkerSecondary), "Slide", 1, 4f, true, false, false, InterruptPriority.Skill, true, false, false, 1, 1, 1, Assets.Load<Sprite>("bunkerSecondary"), "LIBERATOR_M2_BUNKER_DESCRIPTION", "LIBERATOR_M2_BUNKER");

            LanguageAPI.Add("LIBERATOR_M2_Tank", "Vent");
            LanguageAPI.Add("LIBERATOR_M2_Tank_DESCRIPTION", $"<style=cIsDamage>Ignite</style>. Damage nearby enemies for <style=cIsDamage>400% damage</style> per second.");
            tankSecondaryOverride = Utils.NewSkillDef<SkillDef>(typeof(TankSecondary), "Slide", 1, 4f, true, false, false, InterruptPriority.Skill, true, false, false, 1, 1, 1, Assets.Load<Sprite>("tankSecondary"), "LIBERATOR_M2_Tank_DESCRIPTION", "LIBERATOR_M2_Tank");
        }
        private void UtilitySetup()
        {
            SkillLocator skillLocatorComponent = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("LIBERATOR_UTIL", "Death Sentence");
            LanguageAPI.Add("LIBERATOR_UTIL_DESCRIPTION", $"Lock-on a target and fire a barrage of missiles, dealing <style=cIsDamage>6x200% damage</style>. Gain an additional missile per <style=cIsDamage>8% attack speed</style>.");

            // The base utility is built as a HuntressTrackingSkillDef instead of a plain SkillDef,
            // and it runs Utility.
            SkillDef newUtility = Utils.NewSkillDef<HuntressTrackingSkillDef>(typeof(Utility), "Weapon", 1, 10f, true, false, false, InterruptPriority.Skill, true, true, false, 1, 1, 1, Assets.Load<Sprite>("utility"), "LIBERATOR_UTIL_DESCRIPTION", "LIBERATOR_UTIL");
            skillLocatorComponent.utility = Utils.NewGenericSkill(characterPrefab, newUtility);

            LanguageAPI.Add("LIBERATOR_UTIL_OVERRIDE", "Teleport");
            LanguageAPI.Add("LIBERATOR_UTIL_OVERRIDE_DESCRIPTION", $"<style=cIsUtility>Teleport</style> allies to you.");

            // The override utility runs UtilityOverride and is kept unbound in utilityOverride.
            utilityOverride = Utils.NewSkillDef<SkillDef>(typeof(UtilityOverride), "Slide", 1, 5f, true, false, true, InterruptPriority.Skill, true, true, true, 1, 1, 1, Assets.Load<Sprite>("secondaryOverride"), "LIBERATOR_UTIL_OVERRIDE_DESCRIPTION", "LIBERATOR_UTIL_OVERRIDE");

            LanguageAPI.Add("LIBERATOR_UTIL_BUNKER", "Death Sentence");
            LanguageAPI.Add("LIBERATOR_UTIL_BUNKER_DESCRIPTION", $"Fills up a meter by receiving damage, becomes available once full. Fire a continuous laser beam for <style=cIsDamage>3500% damage</style>. Consumes all meter on activation.");

            // The bunker utility is built as a BarSkillDef, and it runs BunkerUtility.
            bunkerUtilityOverride = Utils.NewSkillDef<BarSkillDef>(typeof(BunkerUtility), "Slide", 0, 0f, true, false, false, InterruptPriority.Skill, true, true, false, 0, 0, 0, Assets.Load<Sprite>("bunkerUtility"), "LIBERATOR_UTIL_BUNKER_DESCRIPTION", "LIBERATOR_UTIL_BUNKER");

            LanguageAPI.Add("LIBERATOR_UTIL_TANK", "Cannon Toggle");
            LanguageAPI.Add("LIBERATOR_UTIL_TANK_DESCRIPTION", $"Disable Auto Cannon and remove the <style=cIsHealth>speed penalty</style>.");
            // The tank utility runs TankUtility and is stored in tankUtilityOverride.
            tankUtilityOverride = Utils.NewSkillDef<SkillDef>(typeof(TankUtility), "Slide", 0, 0f, true, false, false, InterruptPriority.Skill, true, true, false, 0, 0, 0, Assets.Load<Sprite>("tankUtility"), "LIBERATOR_UTIL_TANK_DESCRIPTION", "LIBERATOR_UTIL_TANK");
        }
        private void SpecialSetup()
        {
            SkillLocator skillLocatorComponent = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("LIBERATOR_SPEC", "Overseer");
            LanguageAPI.Add("LIBERATOR_SPEC_DESCRIPTION", $"Enter a diferent mode based on your current state, gaining a new set of skills.\r\n\r\n<style=cKeywordName>Grounded</style><style=cSub>Become completely <style=cIsUtility>stationary</style>. Gain <style=cIsDamage>100 armor</style>, <style=cIsHealing>75% health regen</style> and <style=cIsHealing>15% shield regen</style>. Nearby enemies are highlighted and their damage received is increased by <style=cIsDamage>25%</style>. Nearby allies are passively <style=cIsHealing>healed</style> for <style=cIsHealing>2% health</style> per second.\r\n\r\n<style=cKeywordName>Airborne</style><style=cSub>You and nearby allies within <style=cIsUtility>20m</style> are granted <style=cIsUtility>invisibility</style>.\r\n\r\n<style=cKeywordName>Sprinting</style><style=cSub>Become a Siege Tank, with a <style=cIsHealth>-50% movement speed penalty</style>.");

            // The special is built as a BunkerSkillDef that runs Special, and it is the last slot
            // bound on the prefab.
            SkillDef newSpecial = Utils.NewSkillDef<BunkerSkillDef>(typeof(Special), "Weapon", 1, 8f, true, false, false, InterruptPriority.Skill, true, true, false, 1, 1, 1, Assets.Load<Sprite>("special"), "LIBERATOR_SPEC_DESCRIPTION", "LIBERATOR_SPEC");
            skillLocatorComponent.special = Utils.NewGenericSkill(characterPrefab, newSpecial);
        }
    }
}
