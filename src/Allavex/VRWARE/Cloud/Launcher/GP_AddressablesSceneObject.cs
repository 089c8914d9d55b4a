using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AddressablesSceneObject : MonoBehaviour
    {
        //SingleMode 일때 생성된 오브젝트
        //DontDontroy 옵션을 걸수 없어서..임시
        //Single 씬이 생성될 때 intro 씬에 생성된 오브젝트들 자동제거
        
        private void Awake()
        {
            // The object survives only while the active scene has buildIndex -1, meaning it is not
            // in the build list. Otherwise it is destroyed at once.
            if (SceneManager.GetActiveScene().buildIndex != -1)
            {
                Func_DestroySceneObject();
                return;
            }
            
            SceneManager.sceneLoaded += Func_OnLoadedScene;
        }

        private void OnDestroy()
        {
            // Removing the handler from the static event keeps it from calling a destroyed object.
            // This also runs on the early-destroy path, where removing a handler that was never
            // added does nothing.
            SceneManager.sceneLoaded -= Func_OnLoadedScene;
        }

        private void Func_DestroySceneObject()
        {
            Destroy(gameObject);
        }

        private void Func_OnLoadedScene(Scene scene, LoadSceneMode loadSceneMode)
        {
            //새로운 씬이 single 모드로 열릴 때 만들어진 오브젝트인지 확인
            if (loadSceneMode == LoadSceneMode.Single && scene.buildIndex != -1)
            {
                Func_DestroySceneObject();
            }
        }
        
    }
}
