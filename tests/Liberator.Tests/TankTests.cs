/*
 * Drives the tank mode. EnterTank enters it through the shared Game helper and returns the
 * TankBehaviour held by the player's Behaviour component, and Cannon reports the state type name
 * of the fourth state machine. The first test checks the model swap, the slower walk and the tank
 * skills. It also checks the automatic cannon fire at the nearest enemy, the configured camera
 * height and the exit through the special. The second test checks Vent's burn and colour flash,
 * and that toggling the cannon re-reads the camera height from a rewritten config file, which
 * finally restores.
 */
using System.IO;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace Liberator.Tests
{
    public class TankTests
    {
        /// <summary>
        /// Enemies get 5000 health so they survive the hits in these tests and the untouched one
        /// can be spotted by its full health.
        /// </summary>
        static CharacterBody Enemy(Run run, float x, float z) => Game.Commando(run, TeamIndex.Monster, x, z, 5000f);

        static TankBehaviour EnterTank(Run run)
        {
            Game.EnterTank(run);
            return run.player.GetComponent<Behaviour>().tankBehaviour;
        }

        /// <summary>
        /// Index 3 is the cannon machine, following the component order asserted in LoadTests.
        /// </summary>
        static string Cannon(Run run) => run.player.GetComponents<EntityStateMachine>()[3].state.GetType().Name;

        [Fact]
        public void TheSprintingSpecialBecomesATankWhoseCannonBlastsTheNearestEnemyUnderTheConfigCamera()
        {
            Run run = Game.Start();
            CharacterBody target = Enemy(run, 0, 20), neighbour = Enemy(run, 8, 20), far = Enemy(run, 0, 40);
            CharacterBody player = run.player;
            TankBehaviour tank = EnterTank(run);
            // The tank model must sit under the player's model base while the player's own skinned
            // meshes are removed; exactly one comes back after exit.
            Assert.Same(player.modelLocator.modelBaseTransform, tank.transform.parent);
            Assert.Empty(player.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>());
            Assert.Equal(0.5f, player.characterMotor.walkSpeedPenaltyCoefficient);
            Assert.IsType<GenericCharacterMain>(player.GetComponent<EntityStateMachine>().state);
            Assert.Equal(new[] { "Auto Cannon", "Vent", "Cannon Toggle" }, new[] { player.skillLocator.primary, player.skillLocator.secondary, player.skillLocator.utility }
                .Select(s => Language.GetString(s.skillNameToken)));

            // The event log is cleared so only the damage from the 1.2 s of firing below is
            // counted.
            Engine.events.Clear();
            run.Wait(1.2f);
            Assert.Equal("TankPrimary", Cannon(run));
            // Six damage events from three blasts at the target mean each blast hits two bodies,
            // the target and the neighbour 8 units away, while the far enemy 20 units away keeps
            // all 5000 health.
            string[] blasts = Game.Events("damage ");
            Assert.Equal(6, blasts.Length);
            Assert.All(blasts, d => Assert.Matches(@"damage (24|48|96) to CommandoBody", d));
            Assert.Equal(3, Game.Events("effect OmniExplosionVFXQuick at (0, 1.5, 20)").Length);
            Assert.Equal(3, Game.Events("effect TracerCommandoBoost at (0, 1.5, 20)").Length);
            Assert.Equal(5000f, far.healthComponent.health);
            Transform turret = tank.childLocator.FindChild("turretBone");
            // The turret bone must point within one degree of the blast point at the target.
            Assert.True(Vector3.Angle(turret.forward, new Vector3(0, 1.5f, 20) - turret.position) < 1f);

            Transform cameraPos = tank.childLocator.FindChild("cameraPos");
            // The camera anchor must sit at the configured height of 25, and the camera rig must
            // be placed on it.
            Assert.Equal(25f, cameraPos.localPosition.y);
            Assert.Equal(cameraPos.position, run.cameraRig.transform.position);

            // Emptying the shield alone must not end the tank; pressing special starts its
            // PrintController, and within 0.8 s it is destroyed, which the asserts detect because
            // a destroyed Unity object converts to false.
            player.healthComponent.shield = 0f;
            run.Wait(0.5f);
            Assert.True(tank);
            run.Press("special");
            run.Wait(0.1f);
            Assert.True(tank && tank.GetComponent<PrintController>().enabled);
            run.Wait(0.8f);
            Assert.False(tank);
            Assert.Single(player.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>());
            Assert.Equal(1f, player.characterMotor.walkSpeedPenaltyCoefficient);
            Assert.Equal("Idle", Cannon(run));
            Assert.False(run.cameraRig.hasOverride);
            Assert.Equal("Alternate Fire", Language.GetString(player.skillLocator.primary.skillNameToken));
        }

        [Fact]
        public void VentBurnsAroundTheTankAndTheToggleRestartsTheCannonWithTheReloadedCameraHeight()
        {
            // The original config text is kept so finally can write it back and reload it even
            // when an assert fails, leaving the camera height at 25 for other tests.
            string path = Game.configPath, config = File.ReadAllText(path);
            try
            {
                Run run = Game.Start();
                Enemy(run, 5, 5);
                TankBehaviour tank = EnterTank(run);
                // The first renderer material of the tank's PrintController is the one whose
                // colour Vent changes.
                Material material = tank.GetComponent<PrintController>().rendererMaterialPairs[0].material;
                run.Wait(0.5f);
                Engine.events.Clear();
                // Vent turns the material red immediately, and it is white again by 2.1 s.
                run.Press("secondary");
                Assert.Equal(Color.red, material.GetColor("_Color"));
                run.Wait(2.1f);
                Assert.Equal(Color.white, material.GetColor("_Color"));
                string[] burns = Game.Events("IgniteOnHit");
                // The burn count is allowed to fall anywhere from 9 to 11, and each tick must be
                // 9.6, 19.2 or 38.4.
                Assert.InRange(burns.Length, 9, 11);
                Assert.All(burns, d => Assert.Matches(@"damage (9\.6|19\.2|38\.4) to CommandoBody", d));

                // The toggle must stop the cannon and restore walking speed at once, and the
                // camera override must be gone 0.1 s later.
                run.Press("utility");
                Assert.Equal(("Idle", 1f), (Cannon(run), run.player.characterMotor.walkSpeedPenaltyCoefficient));
                run.Wait(0.1f);
                Assert.False(run.cameraRig.hasOverride);
                // The file is rewritten while the cannon is off; the next toggle on must apply the
                // new height of 30 without an explicit reload.
                File.WriteAllText(path, config.Replace("Camera Height = 25", "Camera Height = 30"));
                run.Wait(0.5f);
                run.Press("utility");
                run.Wait(0.1f);
                Assert.Equal(("TankPrimary", 0.5f), (Cannon(run), run.player.characterMotor.walkSpeedPenaltyCoefficient));
                Assert.Equal(30f, tank.childLocator.FindChild("cameraPos").localPosition.y);
                Assert.True(run.cameraRig.hasOverride);
            }
            finally
            {
                File.WriteAllText(path, config);
                MainPlugin.config.Reload();
            }
        }
    }
}
