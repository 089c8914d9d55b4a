/*
 * Singleton that switches Addressables scenes through an intermediate scene. Func_LoadSceneAsync
 * loads "#999_SwitchScene" additively and makes it active, then unloads the Addressables scene it
 * loaded last time. Next it clears TMP font atlases, unloads unused assets and forces a garbage
 * collection. Last, it loads the requested scene and stores its SceneInstance in
 * _currentSceneInstance, which is the only state carried between calls. Scenes loaded any other
 * way are never tracked or unloaded here.
 */
using Allavex.Framework.Core;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.AddressableAssets;
using TMPro;
using UnityEngine.ResourceManagement.AsyncOperations;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AddressablesSceneManager : GP_MonoSingleton<GP_AddressablesSceneManager>
    {
        //현재 씬 읽었을 때 정보
        private SceneInstance? _currentSceneInstance;

        /// <summary>
        /// The singleton base requires this hook; nothing extra is set up.
        /// </summary>
        protected override void Func_Init()
        {

        }

        public async UniTask Func_LoadSceneAsync(object key, bool createTemporaryHandle = true, LoadSceneMode loadSceneMode = LoadSceneMode.Single,
                                                 bool activateOnLoad = true, int priority = 100,
                                                 SceneReleaseMode sceneReleaseMode = SceneReleaseMode.ReleaseSceneWhenSceneUnloaded)
        {
            // 더미로 사용할 씬 로드
            await SceneManager.LoadSceneAsync("#999_SwitchScene", LoadSceneMode.Additive);
            // Making the switch scene active first means the scene unloaded next is no longer the
            // active one, and something stays loaded between old and new.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("#999_SwitchScene"));
            await UniTask.Yield();

            // 이전 씬 Release & Unload
            try
            {
                // Null on the first call; afterwards it holds the instance from the previous load.
                if (_currentSceneInstance != null)
                {
                    // The tracked scene may already be gone, for example after another Single-mode
                    // load, so it is unloaded only while still loaded; the reference is cleared
                    // either way.
                    if(_currentSceneInstance.Value.Scene.isLoaded)
                        await Addressables.UnloadSceneAsync(_currentSceneInstance.Value, UnloadSceneOptions.UnloadAllEmbeddedAssets);

                    _currentSceneInstance = null;
                }
            }
            catch (System.Exception ex)
            {
                // Unload failures are only logged, not rethrown, so the new scene still loads.
                Debug.LogException(ex);
            }

            await UniTask.Yield();
            // Font atlases are cleared before UnloadUnusedAssets and GC.Collect so the memory they
            // free can be reclaimed in the same pass, before the next scene allocates.
            Func_ClearFontData();
            await Resources.UnloadUnusedAssets();
            System.GC.Collect();
            await UniTask.Yield();

            // With the default Single mode, this load replaces every loaded scene, including the
            // switch scene.
            _currentSceneInstance = await Addressables.LoadSceneAsync(key, loadSceneMode, activateOnLoad, priority, sceneReleaseMode);

            // With activateOnLoad false the scene loads but is not activated; awaiting
            // ActivateAsync here means every call returns with the new scene active.
            if (!activateOnLoad)
            {
                await _currentSceneInstance.Value.ActivateAsync();
            }
        }

        /// <summary>
        /// Scans all TMP font assets in memory, including ones not in a scene.
        /// </summary>
        private void Func_ClearFontData()
        {
            TMP_FontAsset[] fontAssets = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();

            foreach (var font in fontAssets)
            {
                // Fonts whose name contains "LiberationSans" are skipped; every other font has its
                // atlas data cleared, and the true argument also shrinks its atlas texture.
                if (font.name.Contains("LiberationSans"))
                {

                }
                else
                    font.ClearFontAssetData(true);
            }
        }
    }
}
