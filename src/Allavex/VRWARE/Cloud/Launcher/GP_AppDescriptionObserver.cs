/*
 * Downloads the app description list for the current remote app version and converts it into a
 * list of AppDescriptionData, logging and returning null when anything fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core;
using Allavex.Framework.Core.Log;
using Allavex.Framework.Core.AppVersion;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppDescriptionObserver : MonoBehaviour
    {
        private const string RemotePath = "https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud/client";
        
        /// <summary>
        /// The version segment comes from GP_BuildInfo.RemoteAppVersion, so each client version
        /// reads its own metadata folder.
        /// </summary>
        public string AppDescriptionUrl => $"{RemotePath}/{GP_BuildInfo.RemoteAppVersion}/metadata/app_description.json";
        
        public async UniTask<List<AppDescriptionData>> Func_GetAppDescriptionDatas()
        {
            using var www = UnityWebRequest.Get(AppDescriptionUrl);
            
            try
            {
                await www.SendWebRequest().ToUniTask();
                
                // The body must be an APIResponse envelope whose Data holds an array. A missing
                // Data throws in ToList and lands in the catch, so callers get null rather than an
                // exception.
                return JsonConvert.DeserializeObject<APIResponse<AppDescriptionData[]>>(
                        www.downloadHandler.text).Data.ToList();
            }
            catch
            {
                GP_LogManager.Exception($"Cannot find {AppDescriptionUrl}");
                return null;
            }
        }
    }
}
