/*
 * Tests the bunker mode: entering and leaving it with the special, its skills, the charge bar that
 * damage fills and the laser spends, the voice lines gated by the config file, and the network
 * round trip of the bar, the kill count and the Stationary state. As in the base tests, a run is
 * stepped in fixed time and checked through bodies, HUD images and the engine's reported event
 * lines.
 */
using System.IO;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Liberator.Tests
{
    public class BunkerTests
    {
        /// <summary>
        /// Maps the first three skill slots to their display names through the language table, so a
        /// test can compare the loadout as plain text.
        /// </summary>
        static string[] SkillNames(CharacterBody body) => new[] { body.skillLocator.primary, body.skillLocator.secondary, body.skillLocator.utility }
            .Select(s => Language.GetString(s.skillNameToken)).ToArray();

        /// <summary>
        /// The bar is the one Filled image in the HUD; null means none is shown, and more than one
        /// would make SingleOrDefault throw.
        /// </summary>
        static Image HudBar(Run run) => run.hud.GetComponentsInChildren<Image>().SingleOrDefault(i => i.type == Image.Type.Filled);

        [Fact]
        public void TheGroundedSpecialHoldsTheBodyInABunkerThatArmsHealsAndMarks()
        {
            Run run = Game.Start();
            CharacterBody player = run.player, enemy = Game.Commando(run, TeamIndex.Monster, 0, 40), ally = Game.Commando(run, TeamIndex.Player, 10, 10);
            run.Press("special");
            run.Wait(0.7f);
            Assert.IsType<Stationary>(player.GetComponent<EntityStateMachine>().state);
            Assert.True(player.HasBuff(Prefabs.bunkerBuff));
            // Inside the bunker the body has armor 100 and regen 2.625, its model shows no skinned
            // mesh, and a Bunker clone sits one unit below it.
            Assert.Equal((100f, 2.625f), (player.armor, player.regen));
            Assert.Equal(new[] { "Machine Gun", "Push", "Death Sentence" }, SkillNames(player));
            Assert.Empty(player.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>());
            Assert.Contains(Engine.SceneObjects(), g => g.name == "Bunker(Clone)" && g.transform.position == player.transform.position - Vector3.up);
            Assert.True(enemy.HasBuff(Prefabs.passiveHighlight));

            Vector3 position = player.transform.position;
            run.Hurt(4f);
            run.Wait(0.1f);
            Assert.Equal(position, player.transform.position);
            // A hurt of 4 adds 5 to the bar, shown as fill 0.05 and the text 5; the same 5 per
            // hurt gives 100 after twenty hurts in the next test.
            Assert.Equal((0.05f, "5"), (HudBar(run).fillAmount, HudBar(run).transform.parent.parent.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));

            player.healthComponent.shield = 0f;
            ally.healthComponent.health = 50f;
            run.Wait(2f);
            // From 0 shield the bunker restores 15 in 2 s and the ally rises from 50 to about 60
            // through two heal lines; destroying the ally leaves one line.
            Assert.Equal(15f, player.healthComponent.shield, 0);
            Assert.InRange(ally.healthComponent.health, 59.6f, 60.9f);
            Assert.Equal(2, Engine.SceneObjects().Count(g => g.name == "HealLine(Clone)"));
            Object.Destroy(ally.gameObject);
            run.Wait(0.6f);
            Assert.Equal(1, Engine.SceneObjects().Count(g => g.name == "HealLine(Clone)"));
            Assert.True(enemy.HasBuff(Prefabs.passiveHighlight));

            run.Press("special");
            run.Wait(0.1f);
            Assert.IsType<CharacterMain>(player.GetComponent<EntityStateMachine>().state);
            Assert.False(player.HasBuff(Prefabs.bunkerBuff));
            Assert.Equal(new[] { "Alternate Fire", "Dash", "Death Sentence" }, SkillNames(player));
            Assert.Null(HudBar(run));
            Assert.Single(player.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>());
            run.Hurt(4f);
            run.Wait(0.1f);
            Assert.NotEqual(position, player.transform.position);
        }

        [Fact]
        public void BunkerSkillsShootPushAndFireTheLaserOnAFullBar()
        {
            Run run = Game.Start();
            // 5000 health keeps both targets alive through every shot; the aim dips 0.045 per unit
            // forward.
            CharacterBody far = Game.Commando(run, TeamIndex.Monster, 0, 20, 5000f), near = Game.Commando(run, TeamIndex.Monster, 6, 6, 5000f);
            run.Aim(new Vector3(0, -0.045f, 1));
            run.Press("special");
            run.Wait(0.5f);
            Engine.events.Clear();
            run.Hold("primary");
            run.Wait(1f);
            run.Release("primary");
            string[] shots = Game.Events("damage ");
            // A second of held fire gives 8 to 10 hits of 13.5, doubled once or twice to 27 or 54.
            Assert.InRange(shots.Length, 8, 10);
            Assert.All(shots, d => Assert.Matches(@"damage (13\.5|27|54) to ", d));

            Engine.events.Clear();
            run.Wait(0.2f);
            run.Press("secondary");
            Assert.Matches(@"damage (22\.5|45|90) to CommandoBody\(Clone\)$", Assert.Single(Game.Events("damage ")));
            run.Wait(0.5f);
            // The push hits only the near target, which starts 8.49 horizontally from the origin
            // at (6, 6), and drives it past 9; the far one stays at (0, 0, 20).
            Assert.True(new Vector3(near.transform.position.x, 0, near.transform.position.z).magnitude > 9f);
            Assert.Equal(new Vector3(0, 0, 20), far.transform.position);

            BarBehaviour bar = run.player.GetComponent<BarBehaviour>();
            run.Wait(0.2f);
            run.Press("utility");
            // With an empty bar the third state machine stays Idle, so the laser does not start.
            Assert.IsType<Idle>(run.player.GetComponents<EntityStateMachine>()[2].state);
            for (int i = 0; i < 20; i++) run.Hurt(1f);
            Assert.Equal(100, bar.CurrentBarValue());
            Engine.events.Clear();
            run.Press("utility");
            run.Hurt(1f);
            // Once the laser starts, the bar reads 0 and a hurt during it adds nothing.
            Assert.Equal(0, bar.CurrentBarValue());
            run.Wait(3.2f);
            string[] laser = Game.Events("damage ").Where(d => d.Contains("to CommandoBody")).ToArray();
            // In 3.2 s the laser lands 9 to 11 hits of 52.5, doubled to 105 or 210, each with a
            // hit effect; after it ends, a hurt charges 5 again.
            Assert.InRange(laser.Length, 9, 11);
            Assert.All(laser, d => Assert.Matches(@"damage (52\.5|105|210) to ", d));
            Assert.Equal(laser.Length, Game.Events("effect BunkerLaserHitEffect").Length);
            run.Hurt(1f);
            Assert.Equal(5, bar.CurrentBarValue());
        }

        [Fact]
        public void TheBarClampsConsumesOnlyWhenEnoughAndChargesOnlyWhenAllowed()
        {
            Run run = Game.Start();
            BarBehaviour bar = run.player.GetComponent<BarBehaviour>();
            GenericSkill slot = run.player.skillLocator.utility;
            slot.SetSkillOverride(this, MainPlugin.bunkerUtilityOverride, GenericSkill.SkillOverridePriority.Replacement);
            // Adds before Enable and while canCharge is false are both ignored, so the bar is
            // still 0.
            bar.AddBar(5);
            bar.Enable();
            bar.AddBar(5);
            Assert.Equal(0, bar.CurrentBarValue());
            bar.canCharge = true;
            bar.AddBar(98);
            Assert.False(slot.IsReady());
            bar.AddBar(5);
            // 98 plus 5 clamps to 100, and only a full bar makes the replaced utility ready.
            Assert.Equal(100, bar.CurrentBarValue());
            Assert.True(slot.IsReady());
            // A consume larger than the bar changes nothing; 40 from 100 leaves 60, which is not
            // ready, and after Disable adds are ignored again.
            bar.ConsumeBar(150);
            Assert.Equal(100, bar.CurrentBarValue());
            bar.ConsumeBar(40);
            Assert.Equal(60, bar.CurrentBarValue());
            Assert.False(slot.IsReady());
            bar.Disable();
            bar.AddBar(5);
            Assert.Equal(60, bar.CurrentBarValue());
        }

        [Fact]
        public void VoiceOverPlaysEveryTwentySecondsOfAModeOnlyWhenEnabled()
        {
            string path = Game.configPath, config = File.ReadAllText(path);
            try
            {
                // The config file is rewritten to turn voice over on and then reloaded; the
                // finally block restores the saved text so other tests see it unchanged even when
                // an assert fails.
                File.WriteAllText(path, config.Replace("Enable Voice Over = false", "Enable Voice Over = true"));
                MainPlugin.config.Reload();
                Run run = Game.Start();
                run.Press("special");
                run.Wait(20.1f);
                // Twenty seconds in the bunker give one marine line; after leaving it, 20 s in
                // tank mode give one adjutant line, and with the config restored another 20 s add
                // none.
                Assert.Single(Game.Events("sound Play_Liberator_Marine_VO"));
                run.Press("special");
                run.Wait(8f);
                Game.EnterTank(run);
                run.Wait(20.1f);
                Assert.Single(Game.Events("sound Play_Liberator_Adjutant_VO"));
                File.WriteAllText(path, config);
                MainPlugin.config.Reload();
                run.Wait(20f);
                Assert.Equal(2, Game.Events("_VO").Length);
            }
            finally
            {
                File.WriteAllText(path, config);
                MainPlugin.config.Reload();
            }
        }

        /// <summary>
        /// Runs a serializer on a fresh writer, passes its return value out through wrote, and
        /// reads the written bytes from the start.
        /// </summary>
        static NetworkReader RoundTrip(System.Func<NetworkWriter, bool> write, out bool wrote)
        {
            var writer = new NetworkWriter();
            wrote = write(writer);
            return new NetworkReader(writer.ToArray());
        }

        [Fact]
        public void BarKillCountAndStationaryRoundTripThroughTheNetwork()
        {
            Run run = Game.Start();
            BarBehaviour bar = run.player.GetComponent<BarBehaviour>(), barCopy = new GameObject("copy").AddComponent<BarBehaviour>();
            bar.Enable();
            bar.canCharge = true;
            bar.AddBar(35);
            // The initial state carries the full bar value, 35, to a copy that was never charged.
            barCopy.OnDeserialize(RoundTrip(w => bar.OnSerialize(w, true), out _), true);
            Assert.Equal(35, barCopy.CurrentBarValue());
            bar.AddBar(5);
            barCopy.OnDeserialize(RoundTrip(w => bar.OnSerialize(w, false), out bool wrote), false);
            Assert.True(wrote);
            Assert.Equal(40, barCopy.CurrentBarValue());
            bar.ClearAllDirtyBits();
            bar.AddBar(5);
            bar.ClearAllDirtyBits();
            // The change of 5 was cleared before serializing, so nothing is written and the copy
            // keeps 40; a cleared change never reaches readers.
            barCopy.OnDeserialize(RoundTrip(w => bar.OnSerialize(w, false), out wrote), false);
            Assert.False(wrote);
            Assert.Equal(40, barCopy.CurrentBarValue());

            KillTracker kills = run.player.master.GetComponent<KillTracker>(), killsCopy = new GameObject("copy").AddComponent<KillTracker>();
            kills.NetworkkillCount = 300;
            // The kill count must arrive through both the delta path and the initial-state path.
            killsCopy.OnDeserialize(RoundTrip(w => kills.OnSerialize(w, false), out wrote), false);
            Assert.Equal(300, killsCopy.killCount);
            kills.NetworkkillCount = 7;
            killsCopy.OnDeserialize(RoundTrip(w => kills.OnSerialize(w, true), out _), true);
            Assert.Equal(7, killsCopy.killCount);

            var stationary = new Stationary();
            // Stationary's OnSerialize returns nothing, so the lambda supplies true for the wrote
            // result, which is discarded.
            stationary.OnDeserialize(RoundTrip(w => { new Stationary { consumeShield = true }.OnSerialize(w); return true; }, out _));
            Assert.True(stationary.consumeShield);
        }
    }
}
