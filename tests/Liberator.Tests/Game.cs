using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Liberator.Tests
{
    /// <summary>The plug-in loads once, through the loader the host uses; each test plays its own run.</summary>
    static class Game
    {
        internal static readonly BaseUnityPlugin plugin = Load();
        internal static readonly string configPath = System.IO.Path.Combine("BepInEx", "config", MainPlugin.MODUID + ".cfg");

        static BaseUnityPlugin Load()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            return Chainloader.Load(typeof(MainPlugin).Assembly);
        }

        internal static Run Start(uint skin = 0)
        {
            Assert.NotNull(plugin);
            var run = new Run();
            run.Spawn(skin);
            return run;
        }

        /// <summary>A Commando master's body on the team at (x, 0, z), with its health raised when asked.</summary>
        internal static CharacterBody Commando(Run run, TeamIndex team, float x, float z, float? health = null)
        {
            CharacterBody body = run.SpawnMaster("CommandoMonsterMaster", team, new Vector3(x, 0, z));
            if (health.HasValue)
            {
                body.baseMaxHealth = health.Value;
                run.Step();
            }
            return body;
        }

        /// <summary>Sprints forward into the special, which makes the tank.</summary>
        internal static void EnterTank(Run run)
        {
            run.Hold("sprint");
            run.Move(Vector3.forward);
            run.Press("special");
            run.Release("sprint");
            run.Move(Vector3.zero);
            run.Step();
        }

        internal static string[] Events(string text) => Engine.events.Where(e => e.Contains(text)).ToArray();
    }
}
