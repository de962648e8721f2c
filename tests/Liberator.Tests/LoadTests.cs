/*
 * Checks, in a single test, everything the plugin registers once the shared Game harness has
 * loaded it. That covers the config defaults and the one survivor def with its body, master,
 * skills, state machines and death state. It also covers content counts, effect and projectile
 * names, components added to base game prefabs and installed hooks. The test reads only global
 * state left by loading, such as Game.plugin, the ContentManager lists, GameAssets.catalog and the
 * hook counters, so loading must already have run.
 */
using System.IO;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Liberator.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoaderStartsThePluginWhichRegistersTheSurvivorAndItsContent()
        {
            Assert.IsType<MainPlugin>(Game.plugin);
            string config = File.ReadAllText(Game.configPath);
            // Carriage returns are stripped so each section header and its first key match across
            // one line break, whichever line ending the config file was written with.
            Assert.Contains("[General]\nEnable Voice Over = false", config.Replace("\r", ""));
            Assert.Contains("[Tank]\nCamera Height = 25", config.Replace("\r", ""));

            // Assert.Single checks that exactly one survivor is registered and also returns it for
            // the body checks below.
            SurvivorDef survivor = Assert.Single(ContentManager.survivorDefs);
            Assert.Equal("Liberator", Language.GetString(survivor.cachedName));
            Assert.Equal(22f, survivor.desiredSortPosition);
            Assert.NotNull(survivor.displayPrefab);
            CharacterBody body = survivor.bodyPrefab.GetComponent<CharacterBody>();
            Assert.Equal("LiberatorBody", body.name);
            // Health, move speed and jump count are compared as one tuple, so a failure prints all
            // three values together.
            Assert.Equal((50f, 9.45f, 0), (body.baseMaxHealth, body.baseMoveSpeed, body.baseJumpCount));
            // Only skins whose name token starts with the body prefix are counted, so other skins
            // on the controller do not change the expected eight.
            Assert.Equal(8, body.GetComponentInChildren<ModelSkinController>().skins.Count(s => s.nameToken.StartsWith("LIBERATORBODY_")));
            SkillLocator skills = body.GetComponent<SkillLocator>();
            Assert.Equal("Precision", Language.GetString(skills.passiveSkill.skillNameToken));
            // For each slot the first variant of its family is read, and the expected names follow
            // primary, secondary, utility, special order.
            Assert.Equal(new[] { "Alternate Fire", "Dash", "Death Sentence", "Overseer" },
                new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => Language.GetString(s._skillFamily.variants[0].skillDef.skillNameToken)));
            // State machines are listed in component order, each as its custom name and main state
            // type name; TankTests reads the fourth one by index as the cannon machine, so this
            // order matters.
            Assert.Equal(new[] { "Body:CharacterMain", "Weapon:Idle", "Slide:Idle", "Cannon:Idle" },
                body.GetComponents<EntityStateMachine>().Select(m => m.customName + ":" + m.mainStateType.stateType.Name));
            Assert.Equal(typeof(DeathState), body.GetComponent<CharacterDeathBehavior>().deathState.stateType);
            // The master named LiberatorMaster must reference the very same body prefab object as
            // the survivor def.
            Assert.Same(survivor.bodyPrefab, ContentManager.masterPrefabs.Single(m => m.name == "LiberatorMaster").GetComponent<CharacterMaster>().bodyPrefab);

            // Exact registry counts: adding or removing an entity state, skill def or buff def
            // changes these numbers.
            Assert.Equal((19, 12, 4), (ContentManager.entityStateTypes.Count, ContentManager.skillDefs.Count, ContentManager.buffDefs.Count));
            // The registered names are passed as the superset, so other effects may exist as long
            // as these nine are present.
            Assert.Subset(ContentManager.effectPrefabs.Select(e => e.name).ToHashSet(), new[] { "BunkerLaserHitEffect", "DashEffect", "BunkerTracer",
                "SniperTracer2", "SniperTracer", "MissileMuzzleEffect", "PrimaryTracer", "SnipeImpact", "SnipeTracer" }.ToHashSet());
            Assert.Contains(ContentManager.projectilePrefabs, p => p.name == "MicroMissile");
            // Components the plugin adds to base game prefabs are found by looking those prefabs
            // up in the asset catalog by address.
            Assert.NotNull(((GameObject)GameAssets.catalog["RoR2/Base/Core/PlayerMaster.prefab"]).GetComponent<KillTracker>());
            Assert.NotNull(((GameObject)GameAssets.catalog["RoR2/Base/UI/HUDSimple.prefab"]).GetComponent<HUDTracker>());
            // Expected counts are three HealthComponent hooks, one stats handler and one death
            // handler.
            Assert.Equal((3, 1, 1), (On.RoR2.HealthComponent.hookCount, R2API.RecalculateStatsAPI.handlerCount, GlobalEventManager.deathHandlerCount));
            // Loading an address that is not in the catalog must throw InvalidKeyException.
            Assert.Throws<InvalidKeyException>(() => Prefabs.Load<GameObject>("RoR2/Base/Commando/NotUsed.prefab"));
        }
    }
}
