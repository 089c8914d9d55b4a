// Assets that several scenes reference (ScriptableObjects in the project's asset folders).
using Allavex.VRWARE.Cloud;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;

namespace VRWARE.Cloud.Example
{
    internal static class SharedAssets
    {
        /// <summary>
        /// The static readonly fields are created once, when the class initializes, so every scene
        /// that reads them gets the same two instances.
        /// </summary>
        public static readonly GP_UserInformationBroadcaster UserInformation = Asset<GP_UserInformationBroadcaster>("GP_UserInformationBroadcaster");
        public static readonly GP_LicenseVerifyBroadcaster LicenseVerify = Asset<GP_LicenseVerifyBroadcaster>("GP_LicenseVerifyBroadcaster");

        public static T Asset<T>(string name) where T : ScriptableObject
        {
            // CreateInstance makes the asset in memory only. The assigned name is the only link to
            // its asset name.
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }
    }
}
