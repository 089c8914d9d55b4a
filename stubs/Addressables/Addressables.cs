// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets). The content is what the host registers: assets and
// prefabs with RegisterAsset(key, asset) (key = address or the AssetGUID of an AssetReference) and scenes with
// SceneBuilders.Register(key, -1, build). Registered content counts as already downloaded (download size 0).
// LoadContentCatalogAsync really GETs the catalog through UnityWebRequest and fails, as Addressables does, when it can't.
// Operations complete on the main thread in a later frame; an unknown key fails with InvalidKeyException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.Exceptions;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        internal InvalidKeyException(object key, Type type)
            : base($"Exception of type '{typeof(InvalidKeyException).FullName}' was thrown., Key={key}, Type={type}") { }
    }

    public static class Addressables
    {
        sealed class Locator : IResourceLocator
        {
            public Locator(string id) { LocatorId = id; }
            public string LocatorId { get; }
        }

        static readonly Dictionary<string, object> s_assets = new Dictionary<string, object>();
        static readonly HashSet<GameObject> s_instances = new HashSet<GameObject>();
        static ResourceOperation s_initialization;

        // Host side: makes an asset or prefab loadable under a key (an address or an AssetReference's AssetGUID).
        public static void RegisterAsset(string key, object asset) => s_assets[key] = asset;

        public static string RuntimePath => Application.streamingAssetsPath + "/aa";

        static bool IsSceneKey(object key) =>
            key is string name && SceneBuilders.s_builders.TryGetValue(name, out var scene) && scene.Key == -1;
        static bool IsKnownKey(object key) => key != null && (s_assets.ContainsKey(key.ToString()) || IsSceneKey(key));

        static ResourceOperation Unknown(object key, Type type) => ResourceOperation.Later(op => op.Fail(new InvalidKeyException(key, type)));

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            if (s_initialization == null) s_initialization = ResourceOperation.Later(op => op.Succeed(new Locator("AddressablesMainContentCatalog")));
            return new AsyncOperationHandle<IResourceLocator>(s_initialization);
        }

        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, bool autoReleaseHandle = false, string providerSuffix = null)
        {
            var op = new ResourceOperation();
            var request = UnityWebRequest.Get(catalogPath);
            request.SendWebRequest().completed += _ =>
            {
                using (request)
                {
                    // Success only means the GET returned. The catalog is never parsed, so it
                    // makes no key loadable, unlike Addressables, which reads it and adds its
                    // locations.
                    if (request.result == UnityWebRequest.Result.Success) op.Succeed(new Locator(catalogPath));
                    else op.Fail(new OperationException("ChainOperation failed because dependent operation failed",
                        new RemoteProviderException($"TextDataProvider : unable to load from url : {catalogPath}", request)));
                }
                if (autoReleaseHandle) op.Released = true;
            };
            return new AsyncOperationHandle<IResourceLocator>(op);
        }

        // Removes cached bundles no loaded catalog refers to; the registered content has none.
        public static AsyncOperationHandle<bool> CleanBundleCache(IEnumerable<string> catalogsIds = null)
            => new AsyncOperationHandle<bool>(ResourceOperation.Later(op => op.Succeed(true)));

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
            => new AsyncOperationHandle<long>(IsKnownKey(key) ? ResourceOperation.Later(op => op.Succeed(0L)) : Unknown(key, typeof(object)));

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            var op = IsKnownKey(key) ? ResourceOperation.Later(o => o.Succeed(null)) : Unknown(key, typeof(object));
            if (autoReleaseHandle) op.Completion.ContinueWith(_ => op.Released = true, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
            return new AsyncOperationHandle(op);
        }

        /// <summary>
        /// This only marks the operation released and unloads nothing, unlike Addressables, which
        /// lowers the reference count and unloads at zero.
        /// </summary>
        public static void Release(AsyncOperationHandle handle) => handle.Operation.Valid().Released = true;
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => handle.Operation.Valid().Released = true;

        // Loads a scene the host registered with build index -1. Without activateOnLoad the handle completes before the
        // scene is activated; SceneInstance.ActivateAsync lets it activate.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single,
            bool activateOnLoad = true, int priority = 100, SceneReleaseMode releaseMode = SceneReleaseMode.ReleaseSceneWhenSceneUnloaded)
        {
            if (!IsSceneKey(key)) return new AsyncOperationHandle<SceneInstance>(Unknown(key, typeof(SceneInstance)));
            var op = new ResourceOperation();
            var load = SceneManager.LoadSceneAsync((string)key, loadMode);
            load.allowSceneActivation = activateOnLoad;
            if (activateOnLoad) load.completed += _ => op.Succeed(new SceneInstance(load));
            else PlayerLoopHost.Post(() => op.Succeed(new SceneInstance(load)));
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, UnloadSceneOptions unloadOptions, bool autoReleaseHandle = true)
        {
            var op = new ResourceOperation();
            var unload = SceneManager.UnloadSceneAsync(scene.Scene, unloadOptions);
            if (unload == null)
                PlayerLoopHost.Post(() => op.Fail(new OperationException($"Unable to unload scene '{scene.Scene.name}'.")));
            else
                unload.completed += _ =>
                {
                    op.Succeed(scene);
                    if (autoReleaseHandle) op.Released = true;
                };
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            if (key == null || !s_assets.TryGetValue(key.ToString(), out var asset) || !(asset is GameObject prefab))
                return new AsyncOperationHandle<GameObject>(Unknown(key, typeof(GameObject)));
            return new AsyncOperationHandle<GameObject>(ResourceOperation.Later(op =>
            {
                var instance = Object.Instantiate(prefab, parent, instantiateInWorldSpace);
                s_instances.Add(instance);
                op.Succeed(instance);
            }));
        }

        // Destroys an instance made by InstantiateAsync; false for any other object.
        public static bool ReleaseInstance(GameObject instance)
        {
            if (ReferenceEquals(instance, null) || !s_instances.Remove(instance)) return false;
            Object.Destroy(instance);
            return true;
        }

        /// <summary>
        /// Internal here, unlike Addressables, where LoadAssetAsync is public; callers reach it
        /// only through AssetReferenceT.
        /// </summary>
        internal static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (key == null || !s_assets.TryGetValue(key.ToString(), out var asset) || !(asset is TObject))
                return new AsyncOperationHandle<TObject>(Unknown(key, typeof(TObject)));
            return new AsyncOperationHandle<TObject>(ResourceOperation.Later(op => op.Succeed(asset)));
        }

        // Replaces each {Namespace.Type.Member} in an internal id with the value of that static property or field.
        public static string ResolveInternalId(string id)
        {
            if (id == null) return null;
            return Regex.Replace(id, @"\{([^{}]+)\}", m =>
            {
                string path = m.Groups[1].Value;
                int dot = path.LastIndexOf('.');
                if (dot <= 0) return m.Value;
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(path.Substring(0, dot))).FirstOrDefault(t => t != null);
                const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static;
                object value = type?.GetProperty(path.Substring(dot + 1), flags)?.GetValue(null) ?? type?.GetField(path.Substring(dot + 1), flags)?.GetValue(null);
                return value?.ToString() ?? m.Value;
            });
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID;
        public AssetReference(string guid) { m_AssetGUID = guid; }
        public string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => Addressables.LoadAssetAsync<TObject>(RuntimeKey);
    }
}
