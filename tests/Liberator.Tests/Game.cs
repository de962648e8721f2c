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

        internal static string[] Events(string text) => Engine.events.Where(e => e.Contains(text)).ToArray();
    }
}
