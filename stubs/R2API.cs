// Stand-in for R2API, the game's modding API: each module is a plug-in with its GUID, and hands what
// the plug-in adds (content, tokens, skins, stats, sound banks) to the game's stand-in. Not R2API.
using System;
using System.Collections.Generic;
using BepInEx;
using EntityStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    [BepInPlugin("com.bepis.r2api.language", "R2API.Language", "1.0.0")]
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.tokens[key] = value;
    }

    [BepInPlugin("com.bepis.r2api.prefab", "R2API.Prefab", "1.0.0")]
    public static class PrefabAPI
    {
        /// <summary>The clone is a prefab: it is never part of the running scene.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToUse, bool registerNetwork = true)
        {
            GameObject clone = Engine.Clone(g);
            clone.name = nameToUse;
            return clone;
        }
    }

    [BepInPlugin("com.bepis.r2api.content_management", "R2API.ContentManagement", "1.0.0")]
    public static class ContentAddition
    {
        static bool Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }
        public static bool AddBody(GameObject bodyPrefab) => Add(ContentManager.bodyPrefabs, bodyPrefab);
        public static bool AddMaster(GameObject masterPrefab) => Add(ContentManager.masterPrefabs, masterPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Add(ContentManager.survivorDefs, survivorDef);
        public static bool AddEffect(GameObject effect) => Add(ContentManager.effectPrefabs, effect);
        public static bool AddProjectile(GameObject projectile) => Add(ContentManager.projectilePrefabs, projectile);
        public static bool AddSkillDef(SkillDef skillDef) => Add(ContentManager.skillDefs, skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => Add(ContentManager.skillFamilies, skillFamily);
        public static bool AddBuffDef(BuffDef buffDef) => Add(ContentManager.buffDefs, buffDef);
        public static bool AddEntityState<T>(out bool wasAdded) where T : EntityState => wasAdded = Add(ContentManager.entityStateTypes, typeof(T));
    }

    public struct SkinDefInfo
    {
        public string Name, NameToken;
        public GameObject RootObject;
        public CharacterModel.RendererInfo[] RendererInfos;
        public SkinDef.GameObjectActivation[] GameObjectActivations;
    }

    [BepInPlugin("com.bepis.r2api.skins", "R2API.Skins", "1.0.0")]
    public static class Skins
    {
        public static SkinDef CreateNewSkinDef(SkinDefInfo info)
        {
            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = info.Name;
            skin.nameToken = info.NameToken;
            skin.rootObject = info.RootObject;
            skin.rendererInfos = info.RendererInfos ?? new CharacterModel.RendererInfo[0];
            skin.gameObjectActivations = info.GameObjectActivations ?? new SkinDef.GameObjectActivation[0];
            return skin;
        }
    }

    /// <summary>Collects every handler's additions; the game's body applies them on each recalculation.</summary>
    [BepInPlugin("com.bepis.r2api.recalculatestats", "R2API.RecalculateStats", "1.0.0")]
    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float healthMultAdd, baseShieldAdd, regenMultAdd, armorAdd, damageMultAdd, attackSpeedMultAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd;
        }
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;
        public static int handlerCount => GetStatCoefficients?.GetInvocationList().Length ?? 0;

        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}

namespace R2API.SoundAPI
{
    [BepInPlugin("com.bepis.r2api.sound", "R2API.Sound", "1.0.0")]
    public static class SoundAPI
    {
        public static class SoundBanks
        {
            public static readonly List<byte[]> banks = new List<byte[]>();
            /// <summary>
            /// This only stores the bytes, whereas R2API's SoundBanks.Add loads the bank into the
            /// sound engine and returns its id.
            /// </summary>
            public static void Add(byte[] bank) => banks.Add(bank);
        }
    }
}

namespace R2API.Networking
{
    [BepInPlugin("com.bepis.r2api.networking", "R2API.Networking", "1.0.0")]
    public static class NetworkingAPI { }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        /// <summary>
        /// Both arguments are dropped here; R2API keeps them on the attribute for its network
        /// compatibility check.
        /// </summary>
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }
}
