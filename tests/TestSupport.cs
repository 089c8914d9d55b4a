using System;
using System.Linq;
using System.Reflection;
using Allavex.Framework.Core;
using Allavex.Framework.Core.Network.Data;
using Allavex.VRWARE.Cloud.Launcher;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using VRWARE.Cloud.Example;
using Xunit;

namespace VRWARE.Cloud.Launcher.Tests
{
    // What several test classes share: serialized fields read back, tasks run to their end, the launcher scene and its app items.
    internal static class TestSupport
    {
        /// <summary>
        /// This walks up the base types, because GetField does not return private fields declared
        /// on a base class. It throws MissingFieldException if no type in the chain has the field.
        /// </summary>
        public static object Get(this object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) return info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// Frames are pumped until the task ends. GetResult then returns its value or rethrows its
        /// exception.
        /// </summary>
        public static T Run<T>(UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            Assert.True(Harness.RunUntil(() => awaiter.IsCompleted));
            return awaiter.GetResult();
        }

        // The launcher scene with the pool manager kept from Initialize, then the licence result of `licenseType` as
        // GP_LicenseController raises it with the stand-in's answer (refused, the type echoed); none for null.
        public static void Launcher(StandInServer server = null, string licenseType = "cloud")
        {
            // The cache is cleared so that a licence result from an earlier test is not reused.
            SharedAssets.LicenseVerify.Func_ClearCache();
            Harness.Start("launcher", server: server);
            // A pool manager is added only when none survived from Initialize.
            if (GP_PoolManager.Instance == null) new GameObject("PoolManager").AddComponent<GP_PoolManager>();
            if (licenseType != null) SharedAssets.LicenseVerify.Func_Raise(new LicenseEntity { IsValid = false, LicenseType = licenseType });
        }

        // The shown app item of an app (a big card unless asked), and its parts.
        public static T Item<T>(string id) where T : GP_AppDataBaseItem =>
            Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(i => i.gameObject.activeInHierarchy && i.Get("_appData") != null && i.Id == id);

        public static GP_AppDataBigCardItem Item(string id) => Item<GP_AppDataBigCardItem>(id);

        public static GameObject Part(GP_AppDataBaseItem item, string field) => ((Component)item.Get(field)).gameObject;

        /// <summary>
        /// A missing item counts as not shown instead of throwing.
        /// </summary>
        public static bool Shown(GP_AppDataBaseItem item, string field) => item != null && Part(item, field).activeInHierarchy;

        public static void Click(GP_AppDataBaseItem item, string field) => PointerInput.Click(Part(item, field));
    }
}
