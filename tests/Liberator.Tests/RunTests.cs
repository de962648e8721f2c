/*
 * Covers the run harness and the spawned player: the select screen display, the spawned body being
 * its own copy of the registered prefab, masters spawning bodies on a given team, death running
 * the death state once, and the command line rejecting bad input. Each test starts its own Run and
 * checks results through Game.Events, which filters the engine's logged event strings by a text
 * fragment.
 */
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

namespace Liberator.Tests
{
    public class RunTests
    {
        [Fact]
        public void SelectShowsTheDisplayWhichPlaysItsModeEntry()
        {
            // A bare Run is used instead of Game.Start so the select screen can be shown before
            // any player spawns; the plugin must already be loaded.
            var run = new Run();
            Assert.NotNull(Game.plugin);
            GameObject display = run.Select();
            Assert.Single(Game.Events("sound Play_Liberator_Mode_On"));
            // After selection the display's Animator must report Enter for its Mode state.
            Assert.Equal("Enter", display.GetComponentInChildren<Animator>().states["Mode"]);
        }

        [Fact]
        public void SpawnGivesACopyOfTheBodyWithItsStatsSkillsAndSkin()
        {
            CharacterBody player = Game.Start(3).player;
            HealthComponent health = player.healthComponent;
            // Health and shield must both start at 50 of 50.
            Assert.Equal((50f, 50f, 50f, 50f), (health.health, health.fullHealth, health.shield, health.fullShield));
            Assert.Equal((0f, 9.45f), (player.armor, player.moveSpeed));
            Assert.IsType<CharacterMain>(player.GetComponent<EntityStateMachine>().state);
            SkillLocator skills = player.skillLocator;
            // Each skill is shown as its name plus current stock, so Dash must start with 4 stocks
            // and the primary with none.
            Assert.Equal(new[] { "Alternate Fire 0", "Dash 4", "Death Sentence 1", "Overseer 1" },
                new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => Language.GetString(s.skillNameToken) + " " + s.stock));
            // Exactly one skinned mesh renderer, named junker, must be found on the spawned model.
            Assert.Equal(new[] { "junker" }, player.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.name));

            // The spawned body must be a separate copy, so its model base, model root, main hurt
            // box and every networked state machine must belong to the player object and not to
            // the prefab.
            GameObject prefab = ContentManager.survivorDefs[0].bodyPrefab;
            Assert.NotSame(prefab.GetComponent<ModelLocator>().modelBaseTransform, player.modelLocator.modelBaseTransform);
            Assert.Same(player.transform, player.modelLocator.modelTransform.root);
            HurtBox hurtBox = player.modelLocator.modelTransform.GetComponent<HurtBoxGroup>().mainHurtBox;
            Assert.Same(player.transform, hurtBox.transform.root);
            Assert.All(player.GetComponent<NetworkStateMachine>().stateMachines, m => Assert.Same(player.gameObject, m.gameObject));
            // The 60 damage goes through the hurt box's health component: the 50 shield is used up
            // first and health drops from 50 to 40, while the prefab's health stays at 50, so the
            // hurt box must point at the copy.
            hurtBox.healthComponent.TakeDamage(new DamageInfo { damage = 60f });
            Assert.Equal(40f, health.health);
            Assert.Equal(50f, prefab.GetComponent<HealthComponent>().health);
        }

        [Fact]
        public void MastersSpawnTheirBodiesOnTheirTeam()
        {
            Run run = Game.Start();
            // A Liberator master spawned on the monster team must yield a cloned body on that team
            // that carries the plugin's Behaviour component.
            CharacterBody liberator = run.SpawnMaster("LiberatorMaster", TeamIndex.Monster, new Vector3(0, 0, 20));
            Assert.Equal(("LiberatorBody(Clone)", TeamIndex.Monster), (liberator.name, liberator.teamComponent.teamIndex));
            Assert.NotNull(liberator.GetComponent<Behaviour>());
            // A base game master is also spawned, to check that its model has a CharacterModel and
            // that its hurt box points back to the spawned body's health component.
            CharacterBody commando = run.SpawnMaster("CommandoMonsterMaster", TeamIndex.Monster, new Vector3(0, 0, 10));
            Assert.NotNull(commando.modelLocator.modelTransform.GetComponent<CharacterModel>());
            Assert.Same(commando.healthComponent, commando.modelLocator.modelTransform.GetComponentInChildren<HurtBox>().healthComponent);
        }

        [Fact]
        public void DeathRunsTheDeathStateWithThreeExplosionsAtTheCenter()
        {
            Run run = Game.Start();
            int deaths = 0;
            string center = null;
            // Count records each server death and, as text, where the victim's center child was at
            // that moment, so effect positions can be matched against it.
            void Count(DamageReport report)
            {
                deaths++;
                center = report.victimBody.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("center").position.ToString();
            }
            GlobalEventManager.onCharacterDeathServer += Count;
            // Two lethal hits in a row must still produce only one death report.
            run.Hurt(1000f);
            run.Hurt(1000f);
            run.Wait(0.1f);
            // The handler is removed before the asserts so it does not stay attached to the static
            // event for later tests.
            GlobalEventManager.onCharacterDeathServer -= Count;
            Assert.Equal(1, deaths);
            Assert.IsType<DeathState>(run.player.GetComponent<EntityStateMachine>().state);
            // Exactly three effects must be logged at the center position recorded at death.
            Assert.Equal(3, Game.Events("effect ").Count(e => e.EndsWith(" at " + center)));
        }

        [Fact]
        public void BadCommandsPrintAnErrorAndTheRunGoesOn()
        {
            Run run = Game.Start();
            // A missing argument, a non-numeric argument and an unknown command must each return
            // an error line.
            foreach (string line in new[] { "hurt", "hurt x", "dance" })
                Assert.StartsWith("error: ", run.Command(line));
            // None of the bad commands may change health, and the run must still answer the status
            // command afterwards.
            Assert.Equal(50f, run.player.healthComponent.health);
            Assert.StartsWith("time", run.Command("status"));
        }
    }
}
