/*
 * Fetches the app specification list for the current remote app version as JSON and returns it as
 * a list. It returns null when the request or the parsing throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core;
using Allavex.Framework.Core.AppVersion;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppSpecsObserver : MonoBehaviour
    {
        private const string RemotePath =
            "https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud/client";

        public string AppSpecsUrl
        {
            get
            {
                // The version segment comes from GP_BuildInfo.RemoteAppVersion, so each app
                // version reads its own app_specs.json.
                return $"{RemotePath}/{GP_BuildInfo.RemoteAppVersion}/metadata/app_specs.json";
            }
        }

        public async UniTask<List<AppSpecsData>> Func_GetAppSpecsDatas()
        {
            try
            {
                using (var webRequest = UnityWebRequest.Get(AppSpecsUrl))
                {
                    await webRequest.SendWebRequest();
                    return JsonConvert
                        .DeserializeObject<APIResponse<AppSpecsData[]>>(webRequest.downloadHandler.text).Data.ToList();
                }
            }
            catch
            {
            }

            // Reached only after an exception was swallowed, so callers must handle a null result.
            return null;
        }
    }
}
