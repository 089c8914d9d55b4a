/*
 * Runs installer and uninstaller executables as separate processes and reports each outcome
 * through a callback. At most one install and one uninstall can run per app Id. Each request is
 * wrapped in a container held in a dictionary keyed by Id, and a second request for a busy Id gets
 * an "already" result straight away. The caller's callback is chained with a sweep that drops
 * every container whose process is missing or has exited, which frees the Id for a later request.
 */
using Allavex.VRWARE.Cloud.Launcher;
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppInstaller : MonoBehaviour
    {

        private Dictionary<string, AppInstallContainer> _currentAppInstallContainer = new Dictionary<string, AppInstallContainer>();
        private Dictionary<string, AppUninstallContainer> _currentAppUninstallContainer = new Dictionary<string, AppUninstallContainer>();

        /// <summary>
        /// 앱을 설치합니다.
        /// </summary>
        public void Func_InstallApp(string installerPath, AppData appData, Action<AppInstallResult> onAppInstallResult)
        {
            
            // The busy-Id result goes only to the caller, without the sweep, so the running
            // container stays registered.
            if (_currentAppInstallContainer.ContainsKey(appData.Id))
            {
                onAppInstallResult?.Invoke(AppInstallResult.AlreadyInstalling);
                return;
            }

            // Added after the caller's callback, so the caller sees the result before the sweep
            // runs.
            onAppInstallResult += Func_RemoveCompleteInstalledContainer;


            AppInstallContainer container = new AppInstallContainer(installerPath, appData, onAppInstallResult);
            // The container is registered before the installer starts, because a missing installer
            // reports NotFound at once. The sweep must then find the container, with its null
            // process, and remove it.
            _currentAppInstallContainer.Add(appData.Id, container);
            
            container.Func_Install();
        }

        /// <summary>
        /// 앱을 제거합니다.
        /// </summary>
        public void Func_UninstallApp(string uninstallerPath, AppData appData, Action<AppUninstallResult> onAppUninstallResult)
        {
            
            if (_currentAppUninstallContainer.ContainsKey(appData.Id))
            {
                onAppUninstallResult?.Invoke(AppUninstallResult.AlreadyUninstalling);
                return;
            }

            onAppUninstallResult += Func_RemoveCompleteUninstalledContainer;


            AppUninstallContainer container = new AppUninstallContainer(uninstallerPath, appData, onAppUninstallResult);
            _currentAppUninstallContainer.Add(appData.Id, container);
            container.Func_Uninstall();
        }

        public void Func_FocusInstaller(AppData appData)
        {
            Debug.Log("포커스 1");
            if (_currentAppInstallContainer.ContainsKey(appData.Id))
            {
                Debug.Log("포커스 2");
                _currentAppInstallContainer[appData.Id].Func_Focus();
            }
        }


        public void Func_FocusUninstaller(AppData appData)
        {
            if (_currentAppUninstallContainer.ContainsKey(appData.Id))
            {
                _currentAppUninstallContainer[appData.Id].Func_Focus();
            }
        }


        private void Func_RemoveCompleteInstalledContainer(AppInstallResult appInstallResult)
        {
            // Removes every finished container, not only the one reporting. ToArray takes a
            // snapshot first, because removing from a dictionary while the query still enumerates
            // it would throw.
            foreach(KeyValuePair<string, AppInstallContainer> item in _currentAppInstallContainer.Where(item => item.Value.InstallProcess == null || item.Value.InstallProcess.HasExited).ToArray())
            {
                _currentAppInstallContainer.Remove(item.Key);
            }
        }

        private void Func_RemoveCompleteUninstalledContainer(AppUninstallResult appUninstallResult)
        {
            foreach (KeyValuePair<string, AppUninstallContainer> item in _currentAppUninstallContainer.Where(item => item.Value.UninstallProcess == null || item.Value.UninstallProcess.HasExited).ToArray())
            {
                _currentAppUninstallContainer.Remove(item.Key);
            }
        }



        /// <summary>
        /// Holds one install request and its process. Its InstallProcess is null until the
        /// installer starts, and the sweep reads that to decide whether the Id is still busy.
        /// </summary>
        internal class AppInstallContainer
        {
            private string _installerPath;
            private AppData _appData;
            private Action<AppInstallResult> _onAppInstallResult;
            private Process _installProcess;
            public Process InstallProcess => _installProcess;

            public AppInstallContainer(string installerPath, AppData appData, Action<AppInstallResult> onAppInstallResult)
            {
                _installerPath = installerPath;
                _appData = appData;
                _onAppInstallResult = onAppInstallResult;
            }


            public void Func_Install()
            {
                if (File.Exists(_installerPath))
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = _installerPath;
                    _installProcess = Process.Start(info);

                    _installProcess.EnableRaisingEvents = true;
                    // Exited fires only while EnableRaisingEvents is true, so that flag is set
                    // before the handler is attached.
                    _installProcess.Exited += async (sender, value) =>
                    {
                        await UniTask.SwitchToMainThread(); // Exited 는 스레드 풀에서 호출되므로 메인 스레드에서 결과를 전달
                        // Exit code 0 reports Success, and any other code reports Failed.
                        if (_installProcess.ExitCode == 0)
                        {
                            _onAppInstallResult?.Invoke(AppInstallResult.Success);
                        }
                        else
                        {
                            _onAppInstallResult?.Invoke(AppInstallResult.Failed);
                        }
                        // Disposed only after the callbacks, because the sweep inside them reads
                        // HasExited, which needs a live Process object.
                        _installProcess.Dispose();
                    };
                }
                else
                {
                    // Reported synchronously with no process started; the null process lets the
                    // sweep remove this container.
                    _onAppInstallResult?.Invoke(AppInstallResult.NotFound);
                }
            }

            public void Func_Focus()
            {
                Debug.Log("포커스 3");
            }
        }

        /// <summary>
        /// Mirrors the install container for uninstallers: a null process before start, Success on
        /// exit code 0, Failed on any other code, and NotFound when the file is missing.
        /// </summary>
        internal class AppUninstallContainer
        {
            private string _uninstallerPath;
            private AppData _appData;
            private Action<AppUninstallResult> _onAppUninstallResult;
            private Process _uninstallProcess;
            public Process UninstallProcess => _uninstallProcess;

            public AppUninstallContainer(string uninstallerPath, AppData appData, Action<AppUninstallResult> onAppUninstallResult)
            {
                _uninstallerPath = uninstallerPath;
                _appData = appData;
                _onAppUninstallResult = onAppUninstallResult;
            }


            public void Func_Uninstall()
            {
                if (File.Exists(_uninstallerPath))
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = _uninstallerPath;
                    _uninstallProcess = Process.Start(info);

                    _uninstallProcess.EnableRaisingEvents = true;
                    _uninstallProcess.Exited += async (sender, value) =>
                    {
                        await UniTask.SwitchToMainThread(); // Exited 는 스레드 풀에서 호출되므로 메인 스레드에서 결과를 전달
                        if (_uninstallProcess.ExitCode == 0)
                        {
                            _onAppUninstallResult?.Invoke(AppUninstallResult.Success);
                        }
                        else
                        {
                            _onAppUninstallResult?.Invoke(AppUninstallResult.Failed);
                        }
                        // Kept after the callbacks so that the sweep's HasExited check still works
                        // on this process.
                        _uninstallProcess.Dispose();
                    };
                }
                else
                {
                    _onAppUninstallResult?.Invoke(AppUninstallResult.NotFound);
                }
            }

            public void Func_Focus()
            {
                
            }
        }
    }


}
