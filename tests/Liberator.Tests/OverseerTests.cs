/*
 * Drives the special skill through simulated input on a started run. Used in the air, it must
 * enter Stationary, cloak the player and nearby allies, and swap primary and utility for a sniping
 * shot and an ally teleport. It must then end once the shield is empty; a later press spends the
 * stock but leaves the body in CharacterMain without invisibility. The second test sets the
 * utility override directly to check which bodies the teleport may move.
 */
using RoR2;
using UnityEngine;
using Xunit;

namespace Liberator.Tests
{
    public class OverseerTests
    {
        /// <summary>
        /// Aims from the player's aim origin at the target's first hurt box, then waits 0.1 s so
        /// the new aim is in effect before the next press.
        /// </summary>
        static void AimAt(Run run, CharacterBody target)
        {
            run.Aim(target.modelLocator.modelTransform.GetComponentInChildren<HurtBox>().transform.position - run.player.inputBank.aimOrigin);
            run.Wait(0.1f);
        }

        [Fact]
        public void TheAirborneSpecialCloaksAlliesSnipesTeleportsAndEndsWithTheShield()
        {
            Run run = Game.Start();
            // Allies stand at z 15 and z 30 and the enemy at (5, 5); only the closer ally is
            // expected inside the cloak range.
            CharacterBody player = run.player, near = Game.Commando(run, TeamIndex.Player, 0, 15), far = Game.Commando(run, TeamIndex.Player, 0, 30), enemy = Game.Commando(run, TeamIndex.Monster, 5, 5);
            BuffDef cloak = (BuffDef)GameAssets.catalog["RoR2/Base/Common/bdCloak.asset"];
            // Moving up for 0.3 s and then stopping lifts the player off the ground before the
            // special is pressed.
            run.Move(Vector3.up);
            run.Wait(0.3f);
            run.Move(Vector3.zero);
            run.Press("special");
            run.Wait(0.5f);
            // The state must be Stationary with consumeShield set; the empty shield and the return
            // to CharacterMain are asserted after the later waits.
            Assert.True(Assert.IsType<Stationary>(player.GetComponent<EntityStateMachine>().state).consumeShield);
            Assert.True(player.HasBuff(Prefabs.invisBuff) && player.HasBuff(cloak) && near.HasBuff(cloak));
            Assert.False(far.HasBuff(cloak) || enemy.HasBuff(cloak));
            // Speed is compared to three decimal places.
            Assert.Equal(5.4f, player.moveSpeed, 3);
            Assert.Equal(("Overseer Fire", "Teleport"), (Language.GetString(player.skillLocator.primary.skillNameToken), Language.GetString(player.skillLocator.utility.skillNameToken)));

            AimAt(run, enemy);
            run.Press("primary");
            // Exactly one damage event must be logged, and the accepted amounts are 360, 720 or
            // 1440, each twice the one before.
            Assert.Matches(@"damage (360|720|1440) to CommandoBody", Assert.Single(Game.Events("damage ")));
            // The shot spends the only stock, which is back to 1 after the 3 s wait below.
            Assert.Equal(0, player.skillLocator.primary.stock);
            AimAt(run, near);
            run.Press("utility");
            // The near ally is pulled onto the player at the origin, the far ally stays at (0, 0,
            // 30), and two blink effects are logged.
            Assert.Equal(Vector3.zero, near.transform.position);
            Assert.Equal(new Vector3(0, 0, 30), far.transform.position);
            Assert.Equal(2, Game.Events("effect HuntressBlinkEffect").Length);
            run.Wait(3f);
            Assert.Equal(1, player.skillLocator.primary.stock);

            // Two more seconds later the shield is empty, the body is back in CharacterMain with
            // the normal primary, and the invisibility buff and ward are gone; the cloak is only
            // checked gone after a further second.
            run.Wait(2f);
            Assert.Equal(0f, player.healthComponent.shield);
            Assert.IsType<CharacterMain>(player.GetComponent<EntityStateMachine>().state);
            Assert.False(player.HasBuff(Prefabs.invisBuff));
            Assert.DoesNotContain(Engine.SceneObjects(), g => g.name == "InvisWard(Clone)");
            Assert.Equal("Alternate Fire", Language.GetString(player.skillLocator.primary.skillNameToken));
            run.Wait(1f);
            Assert.False(player.HasBuff(cloak));

            // After the cooldown the special has one stock again; pressing it with the player at
            // (0, 5, 0) spends that stock, but the state stays CharacterMain and no invisibility
            // is applied.
            run.Wait(2f);
            Assert.Equal(1, player.skillLocator.special.stock);
            player.transform.position = new Vector3(0, 5, 0);
            run.Press("special");
            run.Wait(0.1f);
            Assert.Equal(0, player.skillLocator.special.stock);
            Assert.IsType<CharacterMain>(player.GetComponent<EntityStateMachine>().state);
            Assert.False(player.HasBuff(Prefabs.invisBuff));
        }

        [Fact]
        public void TeleportPullsOnlyALivingAllyInTheConeNeverTheCasterOrAnEnemy()
        {
            Run run = Game.Start();
            // The teleport override is set directly so the special need not be entered first.
            run.player.skillLocator.utility.SetSkillOverride(this, MainPlugin.utilityOverride, GenericSkill.SkillOverridePriority.Replacement);
            CharacterBody enemy = Game.Commando(run, TeamIndex.Monster, 0, 20);
            // The only body in the aim is an enemy, so neither it nor the caster may move and no
            // blink effect may be logged.
            AimAt(run, enemy);
            run.Press("utility");
            Assert.Equal(new Vector3(0, 0, 20), enemy.transform.position);
            Assert.Equal(Vector3.zero, run.player.transform.position);
            Assert.Empty(Game.Events("HuntressBlinkEffect"));

            // The ally at (1, 30) stands behind the enemy along the same aim; after a 5 s wait the
            // press must pull only the ally to the origin and leave the enemy at z 20.
            CharacterBody ally = Game.Commando(run, TeamIndex.Player, 1, 30);
            run.Wait(5f);
            run.Press("utility");
            Assert.Equal(new Vector3(0, 0, 20), enemy.transform.position);
            Assert.Equal(Vector3.zero, ally.transform.position);
        }
    }
}
