using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.BuildSystem;
using Allavex.Framework.Core.DataFiltering;
using Allavex.Framework.Core.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Allavex.Framework.AppVersion
{
    public class GP_DetailAppVersionView : GP_View
    {
        [SerializeField] private TMP_Text _versionText;     
        [SerializeField] private Button _copyDetailVersionTextButton;
        [SerializeField] private bool _useCopyDetailVersionText;
        [SerializeField] private bool _useAddressablesHash;
        
        [Header("- JSON 검색 정보")]
        [SerializeField] private string _catalogLocationsKey;
        [SerializeField] private string _internalIdKey;
        [SerializeField] private GP_JsonFilterSettings _localCatalogHashFilter;
        [SerializeField] private GP_JsonFilterSettings _remoteCatalogHashFilter;
        
        private int _currentCopyDetailVersionCount = 0;
        
        /// <summary>
        /// An async void method, so the text is set some time after this returns, once Addressables
        /// is ready.
        /// </summary>
        public override async void Func_InitializeView()
        {
            // 버전 출력 텍스트(전체) 복사가 가능한 경우
            if (_useCopyDetailVersionText)
            {
                // 버전 출력 텍스트(전체)를 복사할 수 있는 버튼에 Listener 바인딩
                _copyDetailVersionTextButton.onClick.AddListener(() => {
                    // 5회 이상 버전 출력 텍스트(전체) 버튼을 눌렀다면
                    if (++_currentCopyDetailVersionCount >= 5)
                    {
                        Func_CopyDetailVersionText(); // 버전 출력 텍스트 복사
                        _currentCopyDetailVersionCount = 0; // 누른 횟수 초기화
                    }
                });
            }            
            // Nothing is shown until Addressables has initialized. Destroying the view cancels
            // this wait.
            await Addressables.InitializeAsync().WithCancellation(destroyCancellationToken);
            
            // 만약 Addressables 해시 값도 표시해야 하는 경우 있으면
            if (_useAddressablesHash)
            {
                _versionText.text = await Func_GetVersionTextWithAddressablesHash(); // 버전 정보에 AddressablesCatalog 해시 정보 추가
            }
            else // 없으면
            {
                _versionText.text = Func_GetVersionText(); // 기본 버전 정보만 불러옴
            }
        }

        /// <summary>
        /// 버전 출력 텍스트(전체)
        /// </summary>
        private string Func_GetVersionText()
        {
            string productVersion = Application.version; // 제품 버전 문자열 호출
            // For example, "1.0.0 ( Windows_Prod )".
            return $"{productVersion} ( {Func_GetOSText()}_{Func_GetAppVersionText()} )"; // 제품 버전 + (운영 체제_앱 버전)
        }

        /// <summary>
        /// AddressablesCatalog 해시가 포함된 버전 출력 텍스트
        /// </summary>
        private async UniTask<string> Func_GetVersionTextWithAddressablesHash()
        {
            string productVersion = Application.version; // 제품 버전 문자열 호출
                
            // 제품 버전 + (운영 체제_앱 버전_해시(로컬)_해시(원격)) 표시
            try 
            { 
                string[] responses = await Func_GetAddressablesCatalogHash(); 
                // The label shows the absolute hash code of each fetched text, not the text
                // itself. The local one comes first and the remote one second.
                return  $"{productVersion} ( {Func_GetOSText()}_{Func_GetAppVersionText()}_{Mathf.Abs(responses[0].GetHashCode())}_{Mathf.Abs(responses[1].GetHashCode())} )";
            } catch 
            {
                // Any failure while fetching or parsing replaces both hashes with the single
                // suffix "ERR".
                return $"{productVersion} ( {Func_GetOSText()}_{Func_GetAppVersionText()}_{"ERR"} )";
            }
        }

        /// <summary>
        /// 현재 운영 체제의 문자열 반환
        /// </summary>
        private string Func_GetOSText()
        {
            // Only the first word of the OS description is kept, such as "Windows".
            return SystemInfo.operatingSystem.Split(' ')[0];
        }
        
        /// <summary>
        /// 앱 버전 관련 문자열 반환
        /// </summary>
        private string Func_GetAppVersionText()
        {
            // 현재 앱 버전 가져오기 
            Allavex.Framework.Core.AppVersion.AppVersion appVersion = Allavex.Framework.Core.AppVersion.GP_BuildInfo.AppVersion;
            
            // 앱 버전에 따른 출력 형태
            switch (appVersion)
            {
                case Allavex.Framework.Core.AppVersion.AppVersion.Production: return "Prod";
                case Allavex.Framework.Core.AppVersion.AppVersion.Closed: return "Closed";
                case Allavex.Framework.Core.AppVersion.AppVersion.Internal: return "Internal";
                // Any other flavour is printed as "Unknown".
                default: return Allavex.Framework.Core.AppVersion.AppVersion.Unknown.ToString();
            }
        }
        
        /// <summary>
        /// 버전 출력 텍스트(전체)를 클립보드에 복사
        /// </summary>
        private async void Func_CopyDetailVersionText()
        {
            // 제품 버전 가져오기
            string productVersion = Application.version;
            
            // 빌드 정보 문자열 생성
            Allavex.Framework.Core.BuildSystem.GP_BuildInfo buildInfo = GP_BuildInfoProvider.Info;
            // This joins platform, build number and build date with underscores, such as
            // "Windows_42_" followed by the date.
            string buildInfoText = $"{buildInfo.BuildPlatform}_{buildInfo.BuildVersion}_{buildInfo.BuildDate}";
                
            // The hashes are fetched afresh on every copy.
            string[] responses = await Func_GetAddressablesCatalogHash(); // AddressablesCatalog 해시값 가져오기
            
            string appVersionTypeText = Allavex.Framework.Core.AppVersion.GP_BuildInfo.AppVersion.ToString(); // 앱 버전 타입 문자열 가져오기
            
            // JSON 객체 생성
            JObject clipboardText = new JObject();
            clipboardText.Add("version", productVersion); // 제품 버전
            clipboardText.Add("build", buildInfoText); // 빌드 정보
            // Both the raw hash text and its hash code are copied, for the local hash and then the
            // remote.
            clipboardText.Add("localHash", responses[0]); // 로컬 해시
            clipboardText.Add("local", responses[0].GetHashCode()); // 로컬 해시코드
            clipboardText.Add("remoteHash", responses[1]); // 원격 해시
            clipboardText.Add("remote", responses[1].GetHashCode()); // 원격 해시코드
            clipboardText.Add("type", appVersionTypeText); // 앱 버전 타입 문자열
            clipboardText.Add("os", SystemInfo.operatingSystem); // 운영체제
            
            // 클립보드에 복사
            GUIUtility.systemCopyBuffer =  clipboardText.ToString(Formatting.Indented); // 버전 출력 텍스트 복사
        }
        
        /// <summary>
        /// 원격 및 로컬 Addressables CatalogHash 호출
        /// </summary>
        private async UniTask<string[]> Func_GetAddressablesCatalogHash()
        {
            string localHash = null;
            string localCatalogText = null;
            string remoteCatalogText = null;
            string remoteHash = null;
            
            string localSettingPath;
            
            // 에디터라면
            if (Application.isEditor) 
            {
                // In the editor, the runtime path is relative, so it is joined to the project
                // folder, the parent of Assets.
                localSettingPath = Path.Combine(Directory.GetParent(Application.dataPath).FullName, Addressables.RuntimePath, $"settings.json"); // 프로젝트 위치의 settings.json 읽기
            }
            else
            {
                localSettingPath = Path.Combine(Addressables.RuntimePath, $"settings.json"); // 빌드 파일 위치의 settings.json 읽기
            }
            
            // The path is read through UnityWebRequest, which takes forward slashes.
            localSettingPath = localSettingPath.Replace("\\", "/"); // 윈도우는 경로에 \\가 있을 수 있기 때문에 바꿔줌.
                
            // settings.json 불러오기               
            using (var loadLocalSettingJsonCo = UnityWebRequest.Get(localSettingPath))
            {
                // UnityWebRequest can read settings.json even where it sits inside a packed
                // player, where plain file reads cannot.
                await loadLocalSettingJsonCo.SendWebRequest();
                    
                // The filters below run on this locations array only, not on the whole settings
                // file.
                JToken locationRoot = JToken.Parse(loadLocalSettingJsonCo.downloadHandler.text)[_catalogLocationsKey]; // 카탈로그 Locations 항목
                
                var loadedLocalItem = _localCatalogHashFilter.Func_ExecuteFilter(JsonConvert.SerializeObject(locationRoot));
                var loadedRemoteItem = _remoteCatalogHashFilter.Func_ExecuteFilter(JsonConvert.SerializeObject(locationRoot));
                
                // A filter may return a list of matches, and only the first is used. An empty list
                // throws here.
                loadedLocalItem = loadedLocalItem is System.Collections.Generic.List<JToken> ? (loadedLocalItem as System.Collections.Generic.List<JToken>)[0] : loadedLocalItem;
                loadedRemoteItem = loadedRemoteItem is System.Collections.Generic.List<JToken> ? (loadedRemoteItem as System.Collections.Generic.List<JToken>)[0] : loadedRemoteItem;

                string localHashInternalId = (loadedLocalItem as JToken)[_internalIdKey].Value<string>();
                string remoteHashInternalId = (loadedRemoteItem as JToken)[_internalIdKey].Value<string>();

                // This expands any "{...}" placeholder in the internal id, such as the cache
                // hash's runtime path.
                localHash = Addressables.ResolveInternalId(localHashInternalId);
                remoteHash = Addressables.ResolveInternalId(remoteHashInternalId);
            }
            
            if (Application.isEditor)
            {
                // An already absolute path passes through Path.Combine unchanged. Only a relative
                // one is joined to the project folder.
                localHash = Path.Combine(Directory.GetParent(Application.dataPath).FullName, localHash);
            }
            
            // 로컬 카탈로그 해시 불러오기               
            using (var loadLocalCatalogCo = UnityWebRequest.Get(localHash))
            {
                await loadLocalCatalogCo.SendWebRequest();
                localCatalogText = loadLocalCatalogCo.downloadHandler.text;
            }
                
            // 원격 카탈로그 해시 불러오기
            using (var loadRemoteCatalogCo = UnityWebRequest.Get(remoteHash))
            {
                await loadRemoteCatalogCo.SendWebRequest();
                remoteCatalogText = loadRemoteCatalogCo.downloadHandler.text;
            }

            // Local comes at index 0 and remote at index 1, as every caller indexes them.
            return new[] {localCatalogText, remoteCatalogText};
        }
    }
}
