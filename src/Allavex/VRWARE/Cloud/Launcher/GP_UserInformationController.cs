/*
 * Keeps one persistent controller that holds the current user's member, license and chosen license
 * type, and re-broadcasts them after scene loads. Awake claims the static instance, survives scene
 * changes, subscribes to sceneLoaded and loads the broadcaster asset asynchronously. The scene
 * handler waits for that load to finish before raising. One of the initialize methods must run
 * first, or the broadcast carries null.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    using Cysharp.Threading.Tasks;
    using Allavex.Framework.Core.Network.Data;
    using UnityEngine ;
    using UnityEngine.SceneManagement ;
    using UnityEngine.AddressableAssets ;

    public class UserInformation
    {
        public MemberEntity Member {get; private set;}
        public LicenseEntity License {get; private set;}
        public string selectedLicenseType;

        public UserInformation() {}

        public UserInformation(MemberEntity member, LicenseEntity license)
        {
            Member = member;
            License = license;
        }
    }

    
    public class GP_UserInformationController : MonoBehaviour
    {
        private static GP_UserInformationController _instance;
        private UserInformation _userInformation;

        [SerializeField]
        private AssetReferenceT<GP_UserInformationBroadcaster> _userInformationBroadcasterRef;
        private GP_UserInformationBroadcaster _userInformationBroadcaster;
        
        private bool _initialized = false;

        private async void Awake()
        {
            if (_instance == null) {
                _instance = this;
                DontDestroyOnLoad(gameObject);
                SceneManager.sceneLoaded += Func_OnLoadedScene;

                var _asyncLoadOperationHandle = _userInformationBroadcasterRef.LoadAssetAsync( );
                await _asyncLoadOperationHandle;
                // Both this flag and the Result assignment run together after the await, so a
                // handler that resumes once the flag is true already finds the broadcaster
                // assigned.
                _initialized = true;

                _userInformationBroadcaster = _asyncLoadOperationHandle.Result;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this) {
                _instance = null;
            }

            SceneManager.sceneLoaded -= Func_OnLoadedScene;
        }

        public void Func_InitializeUserInformation(string group)
        {
            // Member and License stay null on this path, so GetUserNickname relies on the other
            // overload having run.
            _userInformation = new UserInformation()
            {
                selectedLicenseType = group
            };
        }

        public void Func_InitializeUserInformation(MemberEntity member, LicenseEntity license)
        {
            _userInformation = new UserInformation(member, license);
            // license must be non-null, because its LicenseType becomes the selected type.
            _userInformation.selectedLicenseType = license.LicenseType;
        }

        private async void Func_OnLoadedScene(Scene scene, LoadSceneMode loadSceneMode)
        {
            await UniTask.WaitUntil(() => _initialized);

            // Raises only for single-mode loads of scenes whose build index is -1, which Unity
            // reports for scenes not listed in the build settings. Additive loads are ignored.
            if (loadSceneMode == LoadSceneMode.Single && scene.buildIndex == -1) {
                await UniTask.Delay(100);
                _userInformationBroadcaster.Func_Raise(_userInformation);
            }
        }

        public string GetUserNickname()
        {
            return _userInformation.Member.MemberName;
        }
    }
}
