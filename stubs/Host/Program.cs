// The example host (not the game): loads the plug-in as the mod loader does, prints what it
// registered, then runs a game from commands read on standard input, one a line, printing each
// sound, effect, damage and death as it happens.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

/// <summary>
/// Loads the plug-in assembly through the stubbed chainloader, prints what it registered and how
/// many hooks it added, then passes each line of standard input to one Run and echoes any non-empty
/// reply.
/// </summary>
class Program
{
    static string Names<T>(System.Collections.Generic.IEnumerable<T> items, Func<T, string> name) => $"({items.Count()}) " + string.Join(" ", items.Select(name));

    static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.reported += Console.WriteLine;
        BaseUnityPlugin plugin = Chainloader.Load(Assembly.Load("Liberator"));
        BepInPlugin info = plugin.GetType().GetCustomAttribute<BepInPlugin>();
        Console.WriteLine($"loaded {info.Name} {info.Version} ({info.GUID})");
        foreach (SurvivorDef s in ContentManager.survivorDefs)
        {
            CharacterBody body = s.bodyPrefab.GetComponent<CharacterBody>();
            SkillLocator skills = body.GetComponent<SkillLocator>();
            Console.WriteLine($"survivor {s.cachedName} \"{Language.GetString(s.cachedName)}\" body {body.name} display {s.displayPrefab.name} sort {s.desiredSortPosition}");
            Console.WriteLine("  skins " + Names(body.GetComponentInChildren<ModelSkinController>().skins, k => k.nameToken));
            Console.WriteLine($"  passive \"{Language.GetString(skills.passiveSkill.skillNameToken)}\" skills " + Names(new[] { skills.primary, skills.secondary, skills.utility, skills.special }, g => $"\"{Language.GetString(g._skillFamily.variants[0].skillDef.skillNameToken)}\""));
            Console.WriteLine("  machines " + Names(body.GetComponents<EntityStateMachine>(), m => $"{m.customName}({m.mainStateType.stateType.Name})")
                + $" death {body.GetComponent<CharacterDeathBehavior>().deathState.stateType.Name} health {body.baseMaxHealth} move speed {body.baseMoveSpeed} jumps {body.baseJumpCount}");
        }
        Console.WriteLine("masters " + Names(ContentManager.masterPrefabs, m => $"{m.name}({(m.GetComponent<CharacterMaster>().bodyPrefab ? m.GetComponent<CharacterMaster>().bodyPrefab.name : "")})"));
        Console.WriteLine("entity states " + Names(ContentManager.entityStateTypes, t => t.Name));
        Console.WriteLine("skill defs " + Names(ContentManager.skillDefs, d => d.skillNameToken));
        Console.WriteLine("buff defs " + Names(ContentManager.buffDefs, d => d.name));
        // Prefabs already in the game catalog are filtered out, so only effects and projectiles
        // that the plug-in added are listed.
        Console.WriteLine("added effects " + Names(ContentManager.effectPrefabs.Where(e => !GameAssets.catalog.ContainsValue(e)), e => e.name));
        Console.WriteLine("added projectiles " + Names(ContentManager.projectilePrefabs.Where(e => !GameAssets.catalog.ContainsValue(e)), e => e.name));
        foreach (string key in new[] { "RoR2/Base/Core/PlayerMaster.prefab", "RoR2/Base/UI/HUDSimple.prefab" })
            Console.WriteLine($"{key}: " + string.Join(" ", ((GameObject)GameAssets.catalog[key]).GetComponents<Component>().Select(c => c.GetType().Name)));
        Console.WriteLine($"hooks: On.RoR2.HealthComponent {On.RoR2.HealthComponent.hookCount}, stats {R2API.RecalculateStatsAPI.handlerCount}, death {GlobalEventManager.deathHandlerCount}");

        var run = new Run();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            string output = run.Command(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
    }
}
