/*
 * Loads the character's packed resources from the mod assembly. PopulateAssets must run before any
 * Load call. It opens the embedded asset bundle once and keeps it in MainAssetBundle, then reads
 * the embedded sound bank into a byte array and registers it with SoundAPI.
 */
using BepInEx;
using System.Reflection;
using UnityEngine;
using R2API;
using R2API.SoundAPI;
using RoR2;

namespace Liberator
{
    class Assets
    {
        /// <summary>
        /// Shared by every Load call; it stays null until PopulateAssets has opened the bundle.
        /// </summary>
        public static AssetBundle MainAssetBundle = null;

        /// <summary>
        /// Looks the asset up by name in the already loaded bundle, so calling it before
        /// PopulateAssets fails on the null bundle.
        /// </summary>
        public static T Load<T>(string name) where T : UnityEngine.Object
        {
            return MainAssetBundle.LoadAsset<T>(name);
        }

        public static void PopulateAssets()
        {
            var execAssembly = Assembly.GetExecutingAssembly();

            // The bundle is opened only once; a repeated call keeps the existing bundle.
            if (MainAssetBundle == null)
            {
                // The resource name built here is "Liberator.AssetBundle.liberatorassets". The
                // stream is disposed after LoadFromStream returns.
                using (var assetStream = execAssembly.GetManifestResourceStream("Liberator.AssetBundle." + "Liberator".ToLower() + "assets"))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                }

            }

            // Unlike the bundle, the sound bank is read and added to SoundAPI.SoundBanks on every
            // call, with one Read of the stream's full length.
            using (var stream = execAssembly.GetManifestResourceStream("Liberator.Liberator.bnk"))
            {
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                SoundAPI.SoundBanks.Add(bytes);
            }
        }
    }
}
