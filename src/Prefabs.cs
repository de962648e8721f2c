/*
 * Builds, at load time, the shared visual effects, projectiles, buffs, materials, camera settings
 * and HUD pieces that the Liberator code reads from static fields, mostly by cloning addressable
 * base-game assets and recoloring or trimming their parts. CreatePrefabs fills every static field
 * of Prefabs in one pass, and Load and the two Instantiate helpers do the asset loading and
 * cloning for it. BunkerPrimary is a skill state that fires one bullet per entry, using the
 * bunkerTracer built here. Its field initializers read Prefabs.bunkerTracer when each state
 * instance is constructed, so CreatePrefabs has to have run first or the tracer field holds null.
 */
using System;
using UnityEngine;
using RoR2;
using R2API;
using Object = UnityEngine.Object;

namespace Liberator
{
    class Prefabs
    {
        /// <summary>
        /// Static slots filled once by CreatePrefabs and read by other code afterwards; each stays
        /// null until that call.
        /// </summary>
        internal static GameObject invisWard;
        internal static GameObject snipeTracer;
        internal static GameObject microMissile;
        internal static GameObject primaryTracer;
        internal static GameObject sniperImpactVFX;
        internal static GameObject sniperTracer;
        internal static GameObject sniperTracer2;
        internal static GameObject missileMuzzleEffect;
        internal static GameObject bunker;
        internal static GameObject bunkerLaser;
        internal static GameObject bunkerLaserHitEffect;
        internal static GameObject bunkerTracer;
        internal static GameObject dashEffect;
        internal static GameObject tank;
        internal static GameObject healLine;
        internal static GameObject ventEffect;
        internal static GameObject ventEffectColored;
        internal static Material dashOverlay;
        internal static Material bunkerHighlightOverlay;
        internal static Material passiveHighlightOverlay;
        internal static BuffDef bunkerBuff;
        internal static BuffDef invisBuff;
        internal static BuffDef passiveHighlight;
        internal static BuffDef trackerHighlight;
        internal static CharacterCameraParams bunkerCameraParams;

        internal static void CreatePrefabs()
        {
            // Adds KillTracker to the shared player master prefab, so every master spawned from it
            // afterwards carries the component.
            Load<GameObject>("RoR2/Base/Core/PlayerMaster.prefab").AddComponent<KillTracker>();

            passiveHighlight = Utils.NewBuffDef("PassiveHighlight", false, true, null, Color.white);
            trackerHighlight = Utils.NewBuffDef("TrackerHighlight", false, true, null, Color.white);

            // new Material copies the loaded material, so the texture and float edits below change
            // only the copy and not the asset that other objects share.
            bunkerHighlightOverlay = new Material(Load<Material>("RoR2/Base/artifactworld/matArtifactShellOverlay.mat"));
            bunkerHighlightOverlay.SetTexture("_RemapTex", Load<Texture2D>("RoR2/DLC3/texRampLightningRed.png"));
            bunkerHighlightOverlay.SetFloat("_Brightness", 8.5f);

            passiveHighlightOverlay = new Material(Load<Material>("RoR2/Junk/matEcho.mat"));
            passiveHighlightOverlay.SetTexture("_RemapTex", Load<Texture2D>("RoR2/Base/Common/ColorRamps/texRampAncientWisp.png"));
            // Channels divided by 255 give the normalized color (1, about 0.37, 0).
            passiveHighlightOverlay.SetColor("_TintColor", new Color(255f / 255f, 95f / 255f, 0f));
            passiveHighlightOverlay.SetFloat("_ZTest", 8);

            Texture2D constructLaser = Load<Texture2D>("RoR2/DLC1/Common/ColorRamps/texRampConstructLaser.png");
            Texture2D constructLaser2 = Load<Texture2D>("RoR2/DLC1/Common/ColorRamps/texRampConstructLaserTypeB.png");

            // Builds a bare object with a LineRenderer and a LineBetweenTransforms and clones it
            // into a prefab named HealLine.
            healLine = Instantiate(new GameObject("HealLine", typeof(LineRenderer), typeof(LineBetweenTransforms)), "HealLine");

            LineRenderer line = healLine.GetComponent<LineRenderer>();
            line.material = new Material(Load<Material>("RoR2/Base/BeetleQueen/matBeetleSpitTrail1.mat"));
            line.material.SetColor("_TintColor", new Color32(115, 255, 124, 255));
            line.material.mainTexture = Load<Texture2D>("RoR2/Base/Common/VFX/ParticleMasks/texSplat2TiledMask.png");
            line.material.SetVector("_CutoffScroll", new Vector4(0, 0, -25, 15));
            // The width grows from 0.1 at the start of the line to 0.4 at its end.
            line.startWidth = 0.1f;
            line.endWidth = 0.4f;
            LineBetweenTransforms lbt = healLine.GetComponent<LineBetweenTransforms>();
            // Two vertices, one for each end of the line.
            lbt.vertexList = new Vector3[2];
            lbt.lineRenderer = line;

            bunkerLaserHitEffect = Instantiate("RoR2/Base/Golem/ExplosionGolem.prefab", "BunkerLaserHitEffect");
            bunkerLaserHitEffect.GetComponentInChildren<Light>().color = new Color32(255, 140, 8, 255);
            // The indices used below depend on the child renderer order of the golem explosion
            // prefab. A change in that hierarchy would shift which renderer gets which edit.
            var prMeshes = bunkerLaserHitEffect.GetComponentsInChildren<ParticleSystemRenderer>();
            // Renderers 0 and 1 lose vertex coloring, renderers 2, 3 and 5 get the construct laser
            // ramp, and renderer 6 is tinted red-orange.
            ParticleSystemRenderer[] prAdditiveVertex = new ParticleSystemRenderer[2] { prMeshes[0], prMeshes[1] };
            ParticleSystemRenderer[] prMesh = new ParticleSystemRenderer[3] { prMeshes[2], prMeshes[3], prMeshes[5] };
            prMeshes[6].material = new Material(prMeshes[6].material);
            prMeshes[6].material.SetColor("_TintColor", new Color32(255, 42, 0, 255));
            prMeshes[6].material.DisableKeyword("VERTEXCOLOR");

            foreach (ParticleSystemRenderer particle in prAdditiveVertex)
            {
                particle.material = new Material(particle.material);
                particle.material.DisableKeyword("VERTEXCOLOR");
            }
            foreach (ParticleSystemRenderer particle in prMesh)
            {
                particle.material = new Material(particle.material);
                particle.material.SetTexture("_RemapTex", constructLaser);
            }

            // Registered as an effect so EffectManager can spawn it by reference.
            ContentAddition.AddEffect(bunkerLaserHitEffect);
            var ramp = Load<Texture2D>("RoR2/Base/Common/ColorRamps/texRampDefault.png");

            ventEffect = Instantiate("RoR2/DLC2/Chef/ChefSecondaryFlameVFX.prefab", "VentEffect");
            // Turns off the flame's light child, so the vent effect emits no light.
            ventEffect.GetComponentInChildren<Light>().gameObject.SetActive(false);

            ParticleSystem[] systems = ventEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < systems.Length; i++)
            {
                var psi = systems[i];
                var shape = psi.shape;
                // ShapeModule is a struct that forwards to the particle system, so setting the
                // angle on this copy widens the emission cone of the actual system to 80 degrees.
                shape.angle = 80;

                var renderer = psi.GetComponent<ParticleSystemRenderer>();
                renderer.material = new Material(renderer.material);
                // The third system gets a white emission color; every other system gets the
                // default ramp.
                if (i == 2) renderer.material.SetColor("_EmissionColor", Color.white);
                else renderer.material.SetTexture("_RemapTex", ramp);
            }

            // Cloned from the already edited ventEffect, so it inherits the 80-degree cones and
            // ramp changes and only needs recoloring.
            ventEffectColored = Instantiate(ventEffect, "VentEffectColored");
            systems = ventEffectColored.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < systems.Length; i++)
            {
                var psi = systems[i];

                var renderer = psi.GetComponent<ParticleSystemRenderer>();
                renderer.material = new Material(renderer.material);

                // The same orange-red (255, 65, 0) goes into the emission color on the third
                // system and into the tint on the rest.
                if (i == 2) renderer.material.SetColor("_EmissionColor", new Color32(255, 65, 0, 255));
                else renderer.material.SetColor("_TintColor", new Color32(255, 65, 0, 255));
            }

            dashEffect = Instantiate("RoR2/Base/Huntress/HuntressBlinkEffect.prefab", "DashEffect");
            // The first three particle renderers are switched off; the fourth and fifth share one
            // ring material, and the fifth is stretched to twice its width on x.
            var arr = dashEffect.GetComponentsInChildren<ParticleSystemRenderer>();
            arr[0].gameObject.SetActive(false);
            arr[1].gameObject.SetActive(false);
            arr[2].gameObject.SetActive(false);
            var ring = new Material(Load<Material>("RoR2/Base/Huntress/matHuntressSwipe.mat"));
            ring.SetTexture("_RemapTex", constructLaser2);
            arr[3].material = ring;
            arr[4].material = ring;
            arr[4].transform.localScale = new Vector3(2, 1, 1);

            ContentAddition.AddEffect(dashEffect);

            dashOverlay = new Material(Load<Material>("RoR2/Base/artifactworld/matArtifactShellOverlay.mat"));
            dashOverlay.SetTexture("_RemapTex", constructLaser2);
            // Tiles the cloud texture four times in each direction across the overlay.
            dashOverlay.SetTextureScale("_Cloud1Tex", Vector2.one * 4);

            bunkerTracer = Instantiate("RoR2/Base/Common/VFX/TracerNoSmoke.prefab", "BunkerTracer");
            // Tripled line width and a tracer length of 15 make the bunker's shots read heavier
            // than the base tracer.
            bunkerTracer.GetComponent<LineRenderer>().widthMultiplier = 3;
            bunkerTracer.GetComponent<Tracer>().length = 15;
            Utils.RegisterEffect(bunkerTracer);

            // Camera data for the bunker: pitch clamped to ±70 degrees, a pivot raised by 2.37,
            // the camera 8.18 units behind, and a 60-degree field of view.
            bunkerCameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            bunkerCameraParams.data = new CharacterCameraParamsData()
            {
                minPitch = -70f,
                maxPitch = 70f,
                pivotVerticalOffset = 2.37f,
                idealLocalCameraPos = new Vector3(0f, 0f, -8.18f),
                fov = 60
            };
            bunker = Instantiate(Assets.Load<GameObject>("bunkerMdl"), "Bunker");
            bunker.AddComponent<BunkerBehaviour>();
            // Replaces the bunker mesh's material with an instanced copy, so per-object changes
            // such as the print effect stay on this prefab's material.
            bunker.GetComponent<ChildLocator>().FindChild("mesh").GetComponent<SkinnedMeshRenderer>().material = Utils.InstantiateMaterial(bunker.GetComponent<ChildLocator>().FindChild("mesh").GetComponent<SkinnedMeshRenderer>().material);

            // The print sweeps over 0.85 s along an ease-in-out curve, from height 11 down to -1
            // and from bias 5 to 0.95, and the controller disables itself when finished.
            var print = bunker.AddComponent<PrintController>();
            print.enabled = true;
            print.printTime = 0.85f;
            print.disableWhenFinished = true;
            print.startingPrintHeight = 11f;
            print.maxPrintHeight = -1f;
            print.startingPrintBias = 5f;
            print.maxPrintBias = 0.95f;
            print.printCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

            // Added in the disabled state, so nothing is destroyed until other code enables it.
            // Its 0.85 s duration matches printTime.
            var timer = bunker.AddComponent<DestroyOnTimer>();
            timer.duration = 0.85f;
            timer.enabled = false;


            // The tank gets the same setup as the bunker, but every skinned renderer gets its own
            // material copy and the print runs from height 6 to 0.4 with starting bias 6.
            tank = Instantiate(Assets.Load<GameObject>("tankMdl"), "Tank");
            tank.AddComponent<TankBehaviour>();
            foreach (SkinnedMeshRenderer r in tank.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                r.material = Utils.InstantiateMaterial(r.material);
            }

            print = tank.AddComponent<PrintController>();
            print.enabled = true;
            print.printTime = 0.85f;
            print.disableWhenFinished = true;
            print.startingPrintHeight = 6f;
            print.maxPrintHeight = 0.4f;
            print.startingPrintBias = 6f;
            print.maxPrintBias = 0.95f;
            print.printCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

            timer = tank.AddComponent<DestroyOnTimer>();
            timer.duration = 0.85f;
            timer.enabled = false;

            tank.GetComponent<ChildLocator>().FindChild("cameraPos").gameObject.AddComponent<CameraOverride>();
            var sprintEffects = tank.GetComponent<ChildLocator>().FindChild("sprintEffectPositions");

            // Takes the BurrowCenter child from the Treebot model as a source of ground-debris
            // particles.
            var burrow = Load<GameObject>("RoR2/Base/Treebot/TreebotBody.prefab").GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>().FindChild("BurrowCenter").gameObject;
            // A temporary clone under the tank serves as an edited template; it is copied to each
            // sprint point and then destroyed.
            var burrowClone = GameObject.Instantiate(burrow, tank.transform.position, Quaternion.identity, tank.transform);
            foreach (ParticleSystemRenderer r in burrowClone.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                string name = r.name;
                // MainModule is a struct that forwards to the system, so these writes change the
                // real particle system. With looping and play-on-awake, every copy plays
                // continuously as soon as it spawns.
                var main = r.GetComponent<ParticleSystem>().main;
                main.playOnAwake = true;
                main.loop = true;
                switch (name)
                {
                    case "Debris":
                    case "Dust":
                        // Debris and Dust are shrunk to a fifth of their size, Roots is hidden,
                        // and any other system is left as is.
                        r.transform.localScale = Vector3.one * 0.2f;
                        break;
                    case "Roots":
                        r.gameObject.SetActive(false);
                        break;
                    default:
                        break;
                }
            }

            for (int i = 0; i < sprintEffects.childCount; i++)
            {
                var point = sprintEffects.GetChild(i);
                // One copy of the edited template is parented under each child of
                // sprintEffectPositions, at that child's position.
                GameObject.Instantiate(burrowClone, point.position, Quaternion.identity, point);
            }
            GameObject.Destroy(burrowClone);

            bunkerLaser = Instantiate("RoR2/DLC1/MajorAndMinorConstruct/LaserMajorConstruct.prefab", "BunkerLaser");
            LineRenderer lineRenderer = bunkerLaser.GetComponentInChildren<LineRenderer>();
            lineRenderer.material = new Material(lineRenderer.material);
            lineRenderer.material.SetColor("_TintColor", new Color32(255, 111, 0, 255));
            lineRenderer.material.SetTexture("_Cloud2Tex", Load<Texture2D>("RoR2/Base/Common/VFX/ParticleMasks/texBehemothTileMask.png"));
            ParticleSystem[] particleSystems = bunkerLaser.GetComponentsInChildren<ParticleSystem>();
            // Indices 1 and 9 follow the child order of the construct laser prefab; those two
            // particle systems are switched off.
            particleSystems[1].gameObject.SetActive(false);
            particleSystems[9].gameObject.SetActive(false);
            // Copies the screen shake from the LaserEnd child onto the line renderer's object.
            Utils.CopyComponent<ShakeEmitter>(bunkerLaser.GetComponent<ChildLocator>().FindChild("LaserEnd").GetComponent<ShakeEmitter>(), lineRenderer.gameObject);

            bunkerBuff = Utils.NewBuffDef("Bunker", false, true, null, Color.clear);
            invisBuff = Utils.NewBuffDef("Overseer", false, true, null, Color.clear);

            var loader = Load<GameObject>("RoR2/Base/UI/HUDSimple.prefab");
            // The loaded HUD prefab is kept across scene loads before it gets the tracker and
            // extra bar added.
            Object.DontDestroyOnLoad(loader);
            var hud = loader.GetComponent<RoR2.UI.HUDScaleController>();
            HUDTracker tracker = loader.AddComponent<HUDTracker>();
            Transform BotLeft = loader.GetComponent<ChildLocator>().FindChild("BottomLeftCluster");
            GameObject BarRoot = BotLeft.GetComponentInChildren<RoR2.UI.HealthBar>().gameObject;
            // Duplicates the existing health bar under the same parent and offsets it by (6, 6) to
            // make a separate bar for HUDTracker.
            GameObject Bar = UnityEngine.Object.Instantiate(BarRoot);
            Bar.name = "BarRoot";
            Bar.transform.SetParent(BarRoot.transform.parent);
            Bar.transform.localPosition = Vector2.one * 6;
            Bar.transform.localRotation = Quaternion.identity;
            Bar.transform.localScale = Vector3.one;
            var healthBar = Bar.GetComponent<RoR2.UI.HealthBar>();
            var barContainer = healthBar.barContainer;

            // A horizontally filled Image stretched over the bar container by its 0 to 1 anchors.
            // It starts at fill 0, so the bar shows empty until the tracker sets a value.
            GameObject BarGO = new GameObject("Bar", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            RectTransform barTransform = (RectTransform)BarGO.transform;
            barTransform.SetParent(barContainer);
            barTransform.localPosition = Vector2.zero;
            barTransform.localRotation = Quaternion.identity;
            barTransform.localScale = Vector3.one;
            barTransform.sizeDelta = new Vector2(12, 2);
            barTransform.anchorMin = Vector2.zero;
            barTransform.anchorMax = Vector2.one;
            var image = BarGO.GetComponent<UnityEngine.UI.Image>();
            // The color (117, 8, 26) is a dark red.
            image.color = new Color32(117, 8, 26, 255);
            image.sprite = Load<Sprite>("RoR2/Base/UI/texUIMainHealthbar.png");
            image.type = UnityEngine.UI.Image.Type.Filled;
            image.fillMethod = UnityEngine.UI.Image.FillMethod.Horizontal;
            image.fillAmount = 0;

            // Removes the duplicate's first child before the bar is handed over.
            Object.Destroy(Bar.transform.GetChild(0).gameObject);
            tracker.barRoot = Bar;
            tracker.bar = image;
            // The text references are read from the HealthBar before that component is destroyed.
            // Removing it afterwards leaves the texts for HUDTracker to drive instead of the
            // health bar script.
            tracker.currentText = healthBar.currentHealthText;
            tracker.currentText.text = "100";
            tracker.currentText.transform.parent.gameObject.SetActive(true);
            tracker.fullText = healthBar.fullHealthText;
            tracker.fullText.text = "100";
            Object.Destroy(healthBar);
            // Hidden until HUDTracker shows it.
            Bar.SetActive(false);



            var brotherRamp = Load<Texture2D>("RoR2/Base/Common/ColorRamps/texRampBrotherPillar.png");
            sniperTracer2 = Instantiate("RoR2/Base/Bandit2/TracerBandit2Rifle.prefab", "SniperTracer2");
            // Speed 760 on the tracer, with cyan line colors, a ramp texture on the line and a
            // blue tint on its particles.
            sniperTracer2.GetComponent<Tracer>().speed = 760f;
            line = sniperTracer2.GetComponent<LineRenderer>();
            line.material = new Material(line.material);
            line.material.SetTexture("_RemapTex", brotherRamp);
            line.startColor = Color.cyan;
            line.endColor = Color.cyan;
            var sniperTracer2ParticleThing = sniperTracer2.GetComponentInChildren<ParticleSystemRenderer>();
            sniperTracer2ParticleThing.material = new Material(sniperTracer2ParticleThing.material);
            sniperTracer2ParticleThing.material.DisableKeyword("VERTEXCOLOR");
            sniperTracer2ParticleThing.material.SetTexture("_RemapTex", brotherRamp);
            sniperTracer2ParticleThing.material.SetColor("_TintColor", new Color32(0, 100, 255, 255));
            Utils.RegisterEffect(sniperTracer2);


            sniperTracer = Instantiate("RoR2/Base/Golem/TracerGolem.prefab", "SniperTracer");
            Utils.RegisterEffect(sniperTracer);

            missileMuzzleEffect = Instantiate("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab", "MissileMuzzleEffect");
            // Halves the explosion, and the Hierarchy scaling mode makes each particle system
            // follow that transform scale instead of ignoring it.
            missileMuzzleEffect.transform.localScale = Vector3.one * 0.5f;
            ParticleSystem[] missileMuzzleSystems = missileMuzzleEffect.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem system in missileMuzzleSystems)
            {
                var main = system.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            // Registered with the sound event Play_mage_m1_impact.
            Utils.RegisterEffect(missileMuzzleEffect, -1, "Play_mage_m1_impact", false, true, true);

            primaryTracer = Instantiate("RoR2/Base/Commando/TracerCommandoShotgun.prefab", "PrimaryTracer");
            // Speed 390 and an orange tint on a copied line material.
            primaryTracer.GetComponent<Tracer>().speed = 390f;
            var primaryTracerLine = primaryTracer.GetComponent<LineRenderer>();
            primaryTracerLine.material = new Material(primaryTracerLine.material);
            primaryTracerLine.material.SetColor("_TintColor", new Color32(255, 122, 0, 255));
            Utils.RegisterEffect(primaryTracer);

            sniperImpactVFX = Instantiate("RoR2/Base/Common/VFX/OmniImpactVFXLarge.prefab", "SnipeImpact");
            Utils.RegisterEffect(sniperImpactVFX, -1, "Play_Liberator_Sniper_Impact", false, true, true);

            // The only clone besides invisWard that passes registerNetwork as true. Its missile
            // speed is capped at 72, and it is registered as a projectile.
            microMissile = Instantiate("RoR2/Base/Drones/MicroMissileProjectile.prefab", "MicroMissile", true);
            microMissile.GetComponent<RoR2.Projectile.MissileController>().maxVelocity = 72;
            ContentAddition.AddProjectile(microMissile);

            snipeTracer = Instantiate("RoR2/Base/Toolbot/TracerToolbotRebar.prefab", "SnipeTracer");
            // Hides the rebar mesh and gives the last particle renderer a red fire-trail material
            // in both of its two material slots.
            snipeTracer.GetComponentInChildren<MeshRenderer>().enabled = false;
            var tracerArr = snipeTracer.GetComponentsInChildren<ParticleSystemRenderer>();

            var rend = tracerArr[tracerArr.Length - 1];
            Material red = new Material(Load<Material>("RoR2/Base/MagmaWorm/matMagmaWormFireballTrail.mat"));
            red.SetColor("_TintColor", new Color32(255, 2, 0, 255));
            red.SetTexture("_RemapTex", Load<Texture2D>("RoR2/Base/Common/ColorRamps/texRampIce.png"));
            red.SetFloat("_Boost", 15);
            rend.materials = new Material[2] { red, red };

            Utils.RegisterEffect(snipeTracer);

            invisWard = Instantiate("RoR2/Base/EliteHaunted/AffixHauntedWard.prefab", "InvisWard", true);

            // DestroyImmediate removes the component at once, so the second GetComponent finds the
            // next AkEvent instead of returning the same one. Together the two calls strip two
            // sound events.
            Object.DestroyImmediate(invisWard.GetComponent<AkEvent>());
            Object.DestroyImmediate(invisWard.GetComponent<AkEvent>());
            invisWard.GetComponent<UnityEngine.Networking.NetworkIdentity>().localPlayerAuthority = true;
            var ward = invisWard.GetComponent<BuffWard>();
            // The ward applies the base-game cloak buff within a radius of 20.
            ward.buffDef = Load<BuffDef>("RoR2/Base/Common/bdCloak.asset");
            ward.radius = 20f;

            Material mat = new Material(Load<Material>("RoR2/Base/Captain/matCaptainSupplyDropAreaIndicator2.mat"));
            // An alpha of 163 out of 255 makes the area indicator about 64% opaque.
            mat.SetColor("_TintColor", new Color32(255, 255, 255, 163));
            invisWard.GetComponentInChildren<MeshRenderer>().materials = new Material[2] { mat, mat };

            invisWard.GetComponent<RoR2.NetworkedBodyAttachment>().hasEffectiveAuthority = true;
        }
        /// <summary>
        /// Blocks until Addressables finishes loading, so each call returns the loaded asset
        /// synchronously. Every call in CreatePrefabs relies on this.
        /// </summary>
        internal static T Load<T>(string path)
        {
            return UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(path).WaitForCompletion();
        }
        /// <summary>
        /// Loads the prefab at the path and clones it under the new name through PrefabAPI.
        /// registerNetwork is passed through unchanged.
        /// </summary>
        internal static GameObject Instantiate(string path, string name, bool registerNetwork = false)
        {
            return R2API.PrefabAPI.InstantiateClone(Load<GameObject>(path), name, registerNetwork);
        }
        /// <summary>
        /// The same cloning for an object already in hand, as used for healLine, ventEffectColored
        /// and the model prefabs.
        /// </summary>
        internal static GameObject Instantiate(GameObject obj, string name, bool registerNetwork = false)
        {
            return R2API.PrefabAPI.InstantiateClone(obj, name, registerNetwork);
        }
    }

    /// <summary>
    /// Fires a single bullet on entry, then returns to the main state after a short duration scaled
    /// by attack speed.
    /// </summary>
    internal class BunkerPrimary : LiberatorState
    {
        private float baseDuration
        {
            get
            {
                // A fixed base of 0.1 s.
                return 0.1f;
            }
        }
        float duration;
        float damageCoefficient = 0.9f;
        string muzzle = "Muzzle";

        /// <summary>
        /// Loaded with a blocking call each time a BunkerPrimary instance is constructed.
        /// </summary>
        GameObject muzzleflash = Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/Muzzleflash1.prefab");
        GameObject tracer = Prefabs.bunkerTracer;
        GameObject hiteffect = Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFX.prefab");

        public override void OnEnter()
        {
            base.OnEnter();
            // With attack speed 2, for example, the duration is 0.1 / 2 = 0.05 s.
            duration = baseDuration / attackSpeedStat;
            Fire();
        }

        private void Fire()
        {
            // Sound, muzzle flash, recoil and bloom run wherever the state runs; only the bullet
            // itself is limited to the authority below.
            AkSoundEngine.PostEvent("Play_Liberator_Marine_Attack", base.gameObject);
            EffectManager.SimpleMuzzleFlash(muzzleflash, base.gameObject, muzzle, false);

            float xy = 0.25f;
            // With xy = 0.25 the recoil arguments become -0.25, -0.375, -0.0625 and 0.0625.
            base.AddRecoil(-1f * xy, -1.5f * xy, -0.25f * xy, 0.25f * xy);
            base.characterBody.AddSpreadBloom(0.08f);

            // Only the authority creates the BulletAttack, so each shot deals damage once instead
            // of once per client.
            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                // Spread ranges from -1.5 to 1.5 on both axes, scaled by 1 for pitch and yaw.
                float spread = 1.5f;

                // Each hit deals 90% of damageStat with no distance falloff out to 300 units,
                // bypasses armor, and rolls crit per shot.
                BulletAttack bulletAttack = new BulletAttack
                {
                    bulletCount = 1,
                    aimVector = aimRay.direction,
                    origin = aimRay.origin,
                    damage = damageStat * damageCoefficient,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericPrimary | DamageType.BypassArmor,
                    falloffModel = BulletAttack.FalloffModel.None,
                    maxDistance = 300,
                    force = 20f,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    minSpread = -spread,
                    maxSpread = spread,
                    isCrit = base.RollCrit(),
                    owner = base.gameObject,
                    muzzleName = muzzle,
                    smartCollision = false,
                    procChainMask = default,
                    procCoefficient = 1f,
                    radius = 0.08f,
                    sniper = false,
                    stopperMask = LayerIndex.CommonMasks.bullet,
                    weapon = null,
                    tracerEffectPrefab = tracer,
                    spreadPitchScale = 1f,
                    spreadYawScale = 1f,
                    hitEffectPrefab = hiteffect
                };

                bulletAttack.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Only the authority moves the state machine on, once fixedAge reaches the scaled
            // duration.
            if(base.fixedAge >= duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Returns Skill as the minimum interrupt priority, so only states at Skill priority or
            // higher can cut the shot short.
            return EntityStates.InterruptPriority.Skill;
        }
    }
}
