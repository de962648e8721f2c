/*
 * Tests the Liberator's base kit by driving a started run through scripted input and fixed time
 * steps and checking the results: flight and its shield drain, hit doubling and crit chance, stat
 * growth from kills and items, the alternate fire, dash, Death Sentence and the special's icon.
 * Most checks read positions, shields and stocks, or the engine's reported event lines, whose text
 * and "[t.tt]" time prefix several tests parse.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Liberator.Tests
{
    public class BaseKitTests
    {
        static CharacterBody Enemy(Run run, float x, float z) => Game.Commando(run, TeamIndex.Monster, x, z);

        /// <summary>
        /// Returns the drop in health plus shield, so damage that lands on the shield is counted
        /// too; a result of 0.2 for a 0.1 hit means it was doubled.
        /// </summary>
        static float Hit(CharacterBody victim, GameObject attacker, float damage, float procCoefficient = 1f)
        {
            HealthComponent health = victim.healthComponent;
            float before = health.health + health.shield;
            health.TakeDamage(new DamageInfo { damage = damage, attacker = attacker, procCoefficient = procCoefficient });
            return before - health.health - health.shield;
        }

        [Fact]
        public void FlightTogglesWithJumpClimbsWithInputAndTurnsTheModelToTheAim()
        {
            Run run = Game.Start();
            CharacterBody player = run.player;
            Assert.True(player.characterMotor.isFlying);
            run.Move(Vector3.up);
            run.Wait(1f);
            run.Move(Vector3.zero);
            run.Wait(0.2f);
            float height = player.transform.position.y, shield = player.healthComponent.shield;
            // About 8 to 9.5 units up after a second of climbing and 0.2 s of settling; the next
            // second must hold that height to two decimals while draining exactly 5 shield.
            Assert.InRange(height, 8f, 9.5f);
            run.Wait(1f);
            Assert.Equal(height, player.transform.position.y, 2);
            Assert.Equal(shield - 5f, player.healthComponent.shield, 1);

            // A jump press toggles flight both ways, and turning it back on takes effect at the
            // press, with no wait.
            run.Press("jump");
            run.Wait(2f);
            Assert.False(player.characterMotor.isFlying);
            Assert.Equal(0f, player.transform.position.y);
            run.Press("jump");
            Assert.True(player.characterMotor.isFlying);

            run.Aim(Vector3.right);
            run.Wait(1f);
            Assert.True(Vector3.Angle(Vector3.right, player.modelLocator.modelTransform.forward) < 2f);
        }

        [Fact]
        public void FlightCostsShieldOnlyAboveTwoAndAHalfAndStopsAtNoShieldUntilItReturns()
        {
            Run run = Game.Start();
            HealthComponent health = run.player.healthComponent;
            // At 2.4 units no shield is spent, while at 2.6 units 5 go per second: 50 drops to 45
            // in one second.
            run.player.transform.position = new Vector3(0, 2.4f, 0);
            run.Wait(1f);
            Assert.Equal(50f, health.shield);
            run.player.transform.position = new Vector3(0, 2.6f, 0);
            run.Wait(1f);
            Assert.Equal(45f, health.shield, 1);

            // A shield of 0.04 is gone within the second, which ends flight and drops the body to
            // 0; flight resumes by itself once shield regrows within 7 s.
            health.shield = 0.04f;
            run.Wait(1f);
            Assert.False(run.player.characterMotor.isFlying);
            Assert.Equal(0f, run.player.transform.position.y);
            run.Wait(7f);
            Assert.True(health.shield > 0f);
            Assert.True(run.player.characterMotor.isFlying);
        }

        [Fact]
        public void AboutAThirdOfTheLiberatorsHitsAreDoubled()
        {
            Run run = Game.Start();
            CharacterBody enemy = Enemy(run, 0, 20);
            // A 0.1 hit counts as doubled when it removes more than 0.15; 100 to 160 of 400 hits
            // is 25% to 40%, a band around the 32.5% chance tested next.
            int doubled = Enumerable.Range(0, 400).Count(i => Hit(enemy, run.player.gameObject, 0.1f) > 0.15f);
            Assert.InRange(doubled, 100, 160);
        }

        [Fact]
        public void CritChanceIsThirtyPercentPlusFivePercentOfFullShieldAndNeedsAProcCoefficient()
        {
            Run run = Game.Start();
            CharacterBody enemy = Enemy(run, 0, 20);
            // Reseeding the shared generator lets a second one with the same seed predict each
            // roll: a roll of at most 32.5, that is 30 plus 5% of the 50 shield, must double the
            // hit.
            RoR2Application.rng = new Xoroshiro128Plus(7);
            var expected = new Xoroshiro128Plus(7);
            for (int i = 0; i < 40; i++)
                Assert.Equal(expected.RangeFloat(0, 100) <= 32.5f ? 0.2f : 0.1f, Hit(enemy, run.player.gameObject, 0.1f), 3);
            // Hits with no proc coefficient and hits on the player must draw no roll, which the
            // final comparison of the two generators' next values checks.
            for (int i = 0; i < 20; i++)
            {
                Assert.Equal(0.1f, Hit(enemy, run.player.gameObject, 0.1f, 0f), 3);
                Assert.Equal(0.1f, Hit(run.player, enemy.gameObject, 0.1f), 3);
            }
            Assert.Equal(expected.nextUlong, RoR2Application.rng.nextUlong);
        }

        [Fact]
        public void AfterTwoMinutesAnEnemyIsMarkedAndKillingItRaisesTheStats()
        {
            Run run = Game.Start();
            CharacterBody marked = Enemy(run, 0, 20), other = Enemy(run, 10, 20);
            run.Wait(120f);
            Assert.True(marked.HasBuff(Prefabs.trackerHighlight));
            Assert.Same(run.player.gameObject, marked.GetComponent<PassiveHighlightBehaviour>().attacker);
            Assert.False(other.HasBuff(Prefabs.trackerHighlight));

            KillTracker kills = run.player.master.GetComponent<KillTracker>();
            Hit(other, run.player.gameObject, 1000f);
            Assert.Equal(0, kills.killCount);
            Hit(marked, run.player.gameObject, 1000f);
            Assert.Equal(1, kills.killCount);
            run.Step();
            // The expected values are 50, 12 and 9.45 each times 1.02 for the one kill.
            Assert.Equal(new[] { 51f, 12.24f, 9.639f }, new[] { run.player.maxHealth, run.player.damage, run.player.moveSpeed }.Select(v => (float)System.Math.Round(v, 3)));
        }

        [Fact]
        public void KillsAndJumpBoostsRaiseTheStatsByTheirShares()
        {
            Run run = Game.Start();
            run.player.master.GetComponent<KillTracker>().NetworkkillCount = 10;
            run.player.master.inventory.GiveItem(RoR2Content.Items.JumpBoost, 2);
            run.Wait(0.1f);
            // With ten kills the same bases times 1.2 give 60 and 14.4, and attack speed 1.2; move
            // speed is expected at 1.5 times 9.45 with the two jump boosts added.
            Assert.Equal(new[] { 60f, 60f, 14.4f, 1.2f }, new[] { run.player.maxHealth, run.player.maxShield, run.player.damage, run.player.attackSpeed }.Select(v => (float)System.Math.Round(v, 3)));
            Assert.Equal(9.45f * 1.5f, run.player.moveSpeed, 3);
        }

        [Fact]
        public void AlternateFireShootsEveryHalfSecondAndHitsOnlyWithAnEnemyInTheAim()
        {
            Run run = Game.Start();
            Enemy(run, 0, 20);
            Engine.events.Clear();
            run.Hold("primary");
            run.Wait(1.2f);
            string[] damage = Game.Events("damage ");
            float[] times = Game.Events("sound Play_Liberator_Attack").Select(e => float.Parse(e.Substring(1, e.IndexOf(']') - 1))).ToArray();
            Assert.Equal(new[] { 0.5f, 0.5f }, times.Skip(1).Select((t, i) => (float)System.Math.Round(t - times[i], 2)));
            // 21.6 is the plain hit; 43.2 and 86.4 are it doubled once and twice.
            Assert.All(damage, d => Assert.Matches(@"damage (21\.6|43\.2|86\.4) to CommandoBody", d));
            // In 1.2 s shots fall near 0, 0.5 and 1.0, so there are three of each event.
            Assert.Equal((3, 3, 3), (damage.Length, Game.Events("effect PrimaryTracer").Length, Game.Events("effect OmniImpactVFX").Length));

            run.Aim(Vector3.back);
            run.Wait(0.5f);
            Engine.events.Clear();
            run.Wait(1f);
            // Aimed away, the gun still fires and shows tracers twice a second but deals no damage
            // and shows no impact.
            Assert.Equal((2, 2, 0, 0), (Game.Events("sound Play_Liberator_Attack").Length, Game.Events("effect PrimaryTracer").Length,
                Game.Events("damage ").Length, Game.Events("effect OmniImpactVFX").Length));
        }

        [Fact]
        public void DashMovesAboutEighteenAlongTheInputOrTheFacingAndRecharges()
        {
            Run run = Game.Start();
            GenericSkill dash = run.player.skillLocator.secondary;
            run.Move(Vector3.right);
            run.Press("secondary");
            run.Move(Vector3.zero);
            Assert.Equal(3, dash.stock);
            Assert.Equal("matArtifactShellOverlay", Assert.Single(run.player.modelLocator.modelTransform.GetComponent<CharacterModel>().temporaryOverlays).originalMaterial.name);
            Assert.Single(Game.Events("effect DashEffect"));
            run.Wait(0.5f);
            Assert.InRange(run.player.transform.position.x, 16f, 19.5f);
            run.Press("secondary");
            run.Wait(0.5f);
            Assert.InRange(run.player.transform.position.z, 16f, 19.5f);
            run.Wait(0.9f);
            // One dash took the stock from 4 to 3; the first dash was 1.4 s ago here and 1.6 s ago
            // at the next check, so one charge returns between the two, and the next one within a
            // further 2 s.
            Assert.Equal(2, dash.stock);
            run.Wait(0.2f);
            Assert.Equal(3, dash.stock);
            run.Wait(2f);
            Assert.Equal(4, dash.stock);
        }

        [Fact]
        public void DeathSentenceLocksOnAndFiresSixPairsOrDoesNotStartWithoutATarget()
        {
            Run run = Game.Start();
            CharacterBody enemy = Enemy(run, 10, 40);
            run.Aim(new Vector3(10, 0, 40));
            run.Press("utility");
            // The first press logs no Missile/Start at once; after the second press, 0.2 s later,
            // exactly one lock-on indicator has been reported.
            Assert.Empty(Game.Events("Missile/Start"));
            run.Wait(0.2f);
            run.Press("utility");
            Assert.Single(Game.Events("indicator EngiMissileTrackingIndicator of LiberatorBody(Clone) on CommandoBody(Clone)"));
            run.Wait(3f);
            // Twelve missiles are six pairs, each hit 24 plain damage, doubled to 48 or 96.
            Assert.Equal(12, Game.Events("projectile MissileProjectile from LiberatorBody(Clone) at CommandoBody(Clone)").Length);
            Assert.All(Game.Events("damage "), d => Assert.Matches(@"damage (24|48|96) to CommandoBody", d));
            Assert.False(enemy.healthComponent.alive);
            Assert.EndsWith("off", Game.Events("indicator ").Last());

            GenericSkill utility = run.player.skillLocator.utility;
            Assert.Equal(0, utility.stock);
            run.Wait(7f);
            Assert.Equal(1, utility.stock);
            run.Press("utility");
            // With the target dead, a press neither spends the recharged stock nor logs another
            // Missile/Start, so the whole log still holds just the one from the earlier use.
            Assert.Equal((1, 1), (utility.stock, Game.Events("Missile/Start").Length));
        }

        [Fact]
        public void TheSpecialIconShowsTheModeItWouldEnter()
        {
            Run run = Game.Start();
            GenericSkill special = run.player.skillLocator.special;
            // The icon names the mode a press would enter: bunker at the start, tank while
            // sprinting forward, and the plain icon while climbing.
            Assert.Equal("bunkerSpecial", special.icon.name);
            run.Hold("sprint");
            run.Move(Vector3.forward);
            run.Step();
            Assert.Equal("tankSpecial", special.icon.name);
            run.Release("sprint");
            run.Move(Vector3.up);
            run.Wait(0.5f);
            Assert.Equal("special", special.icon.name);
        }
    }
}
