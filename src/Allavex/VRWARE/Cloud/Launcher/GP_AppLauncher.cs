/*
 * Starts an app's executable with launch arguments and tracks at most one running launch per app
 * Id. Each launch is held in a container keyed by Id. The caller's callback is chained with a
 * sweep that removes containers whose process is missing or has exited. Start is reported right
 * after the process begins, and Exited is reported later on Unity's main thread.
 */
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
    public class GP_AppLauncher : MonoBehaviour
    {

        private Dictionary<string, AppLaunchContainer> _currentAppLaunchContainer = new Dictionary<string, AppLaunchContainer>();

        /// <summary>
        /// 앱을 실행합니다.
        /// </summary>
        public void Func_LaunchApp(string appPath, AppData appData, Action<AppLaunchResult> onAppLaunchResult, params string[] args)
        {
            // While a launch for this Id is still tracked, a second request gets AlreadyLaunching
            // and nothing starts.
            if (_currentAppLaunchContainer.ContainsKey(appData.Id))
            {
                onAppLaunchResult?.Invoke(AppLaunchResult.AlreadyLaunching);
                return;
            }

            // The sweep also runs on the Start result. The new process has not exited then, so it
            // stays tracked and keeps blocking duplicates until it ends.
            onAppLaunchResult += Func_RemoveExitedContainer;
            
            
            AppLaunchContainer container = new AppLaunchContainer(appPath, appData, onAppLaunchResult, args);
            // Registered before launching, so an immediate NotFound result lets the sweep find and
            // remove this container.
            _currentAppLaunchContainer.Add(appData.Id, container);
            container.Func_Launch();
        }

        /// <summary>
        /// 앱 프로세스에 포커스를 획득합니다.
        /// </summary>
        /// <param name="appData"></param>
        public void Func_FocusApp(AppData appData)
        {
            if (_currentAppLaunchContainer.ContainsKey(appData.Id))
            {
                _currentAppLaunchContainer[appData.Id].Func_Focus();
            }
        }


        private void Func_RemoveExitedContainer(AppLaunchResult appLaunchResult)
        {
            // ToArray snapshots the finished entries, so removing them does not disturb the
            // enumeration.
            foreach (KeyValuePair<string, AppLaunchContainer> item in _currentAppLaunchContainer.Where(item => item.Value.LaunchProcess == null || item.Value.LaunchProcess.HasExited).ToArray())
            {
                _currentAppLaunchContainer.Remove(item.Key);
            }
        }

    }

    internal class AppLaunchContainer
    {
        private List<string> _args = new List<string>();

        private string _appPath;
        private AppData _appData;
        private Action<AppLaunchResult> _onAppLaunchResult;
        private Process _launchProcess;
        public Process LaunchProcess => _launchProcess;

        public AppLaunchContainer(string appPath, AppData appData, Action<AppLaunchResult> onAppLaunchResult, params string[] args)
        {
            _appPath = appPath;
            _appData = appData;
            _onAppLaunchResult = onAppLaunchResult;
            // A params call with no extra arguments passes an empty array, not null. The default
            // flag is used only when null is passed explicitly.
            if(args != null)
            {
                _args.AddRange(args);
            }
            else
            {
                _args.Add("-vrware-cloud-launch");
            }
        }

        public void Func_Launch()
        {
            if (File.Exists(_appPath))
            {
                

                // With UseShellExecute off, the path must point at an executable, and ArgumentList
                // can be used.
                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    FileName = _appPath,
                    UseShellExecute = false,
                };
                foreach(string item in _args)
                {
                    // Each entry becomes one argument with the flag in front, so "a b" is passed
                    // as the single argument "-vrware-cloud-launch a b". An empty list passes no
                    // arguments.
                    processStartInfo.ArgumentList.Add($"-vrware-cloud-launch {item}");
                }
                _launchProcess = Process.Start(processStartInfo);
                _onAppLaunchResult?.Invoke(AppLaunchResult.Start);
                // Exited fires only after EnableRaisingEvents is set. Start has already been
                // reported by then.
                _launchProcess.EnableRaisingEvents = true;
                _launchProcess.Exited += async (sender, value) =>
                {
                    await UniTask.SwitchToMainThread(); // Exited 는 스레드 풀에서 호출되므로 메인 스레드에서 결과를 전달
                    _onAppLaunchResult?.Invoke(AppLaunchResult.Exited);
                    // Disposed after the callback, because the sweep it triggers still reads
                    // HasExited.
                    _launchProcess.Dispose();
                };
            }
            else
            {
                _onAppLaunchResult?.Invoke(AppLaunchResult.NotFound);
            }
        }

        public void Func_Focus()
        {
        }
    }

}
