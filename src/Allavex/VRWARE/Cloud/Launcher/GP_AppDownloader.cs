/*
 * Downloads app installers into a temp folder, one container per app id, with resume, pause,
 * cancel and MD5 checking. GP_AppDownloader keeps a dictionary from app id to
 * AppDownloadContainer. Before adding a container it checks for a duplicate, the concurrent limit
 * and free disk space, and it maps pause, resume and cancel calls onto that container while
 * updating the app's LocalAppProgress. Each container runs its own request, appending to a partial
 * file and resuming from that file's length through an HTTP Range header. Results flow back
 * through one Action<AppDownloadResult> chain that also includes the downloader's removal handler,
 * which drops finished containers from the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Networking;
using Allavex.Framework.Core;
using Debug = UnityEngine.Debug;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppDownloader : MonoBehaviour
    {
        /// <summary>
        /// Func_DownloadApp refuses a new download once the dictionary holds this many entries, so
        /// a value of 0 or less blocks every download.
        /// </summary>
        [SerializeField, Header("- 동시에 다운로드 가능한 개수")]
        private int _downloadTaskLimit;

        private string TempDownloadPath => Path.Combine(GP_Utility.TempPath, "App");

        /// <summary>
        /// Snapshot of the tracked app ids; paused downloads stay in the dictionary and so are
        /// included.
        /// </summary>
        public string[] CurrentDownloadingInstallIds => _currentAppDownloadContainer.Keys.ToArray();

        /// <summary>
        /// Keyed by AppData.Id. An entry stays from the start of a download until the download
        /// finishes, fails or is cancelled, including while it is paused.
        /// </summary>
        private Dictionary<string, AppDownloadContainer> _currentAppDownloadContainer =
            new Dictionary<string, AppDownloadContainer>();

        private void Awake()
        {
        }

        /// <summary>
        /// Cancels each container's token so pending requests stop when the component goes away; no
        /// result callbacks are raised here and the dictionary is not cleared.
        /// </summary>
        private void OnDestroy()
        {
            if (_currentAppDownloadContainer.Count > 0)
            {
                foreach (var appId in _currentAppDownloadContainer.Keys)
                {
                    if (_currentAppDownloadContainer[appId].CancellationTokenSource
                        .IsCancellationRequested == false)
                    {
                        _currentAppDownloadContainer[appId].CancellationTokenSource.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in the order duplicate, limit, space, and each one reports a single
        /// result and returns without creating a container. The space check compares against the
        /// full installer size even when a partial file already exists.
        /// </summary>
        public void Func_DownloadApp(AppData appData, EventHandler<float> onDownloadProgress,
            Action<AppDownloadResult> onAppDownloadResult, Action<string> onDownloadedFilePath)
        {
            // 받고 있는 파일이 같으면 돌려주기
            if (_currentAppDownloadContainer.ContainsKey(appData.Id))
            {
                onAppDownloadResult?.Invoke(AppDownloadResult.AlreadyDownloading);
                return;
            }

            if (_currentAppDownloadContainer.Count >= _downloadTaskLimit)
            {
                onAppDownloadResult?.Invoke(AppDownloadResult.DownloadTaskLimit);
                return;
            }

            if (Func_CheckDriveEnoughFreeSpace(TempDownloadPath,
                    appData.CurrentPlatformDetailData.Installation.InstallerFileSize) == false)
            {
                onAppDownloadResult?.Invoke(AppDownloadResult.NotEnoughFreeSpace);
                return;
            }

            // 앱 다운로더에서 받을 경로 잡기
            string downloadFilePath = Path.Combine(TempDownloadPath,
                WebUtility.UrlDecode(Path.GetFileName(appData.CurrentPlatformDetailData.Installation.InstallerFileUrl)));

            // 다운로드 종료시 컨테이너에서 제거
            onAppDownloadResult += Func_RemoveCompleteDownloadContainer;

            // 다운로드하는 동안 컨테이너에 저장되는 데이터
            AppDownloadContainer container = new AppDownloadContainer(downloadFilePath,
                appData, onDownloadProgress, onAppDownloadResult, onDownloadedFilePath);

            // The temp file name is the URL-decoded last segment of the installer URL, e.g.
            // My%20App.exe becomes My App.exe. The removal handler was appended to
            // onAppDownloadResult before the container was built, so the stored delegate calls the
            // caller's handler first and then Func_RemoveCompleteDownloadContainer.
            _currentAppDownloadContainer.Add(appData.Id, container);

            // Func_Download is async void, so it returns at its first await or after finishing
            // synchronously, as when a complete file with a matching hash is already on disk;
            // LocalAppProgress is set to Play only after that.
            container.Func_Download();

            appData.CurrentPlatformDetailData.LocalAppProgress = AppProgress.Play;
        }

        /// <summary>
        /// Returns the last combined progress in 0..1, or 0 for ids not in the dictionary,
        /// including ones already removed after finishing.
        /// </summary>
        public float Func_GetAppDownloadProgress(AppData appData)
        {
            if (_currentAppDownloadContainer.ContainsKey(appData.Id))
            {
                return _currentAppDownloadContainer[appData.Id].Progress;
            }

            return 0;
        }

        /// <summary>
        /// Does nothing for an id that is not being tracked. The space check again uses the full
        /// installer size; on failure the container stays in the dictionary, still paused.
        /// </summary>
        public void Func_UnpauseDownload(AppData appData)
        {
            if (_currentAppDownloadContainer.ContainsKey(appData.Id))
            {
                var container = _currentAppDownloadContainer[appData.Id];

                if (Func_CheckDriveEnoughFreeSpace(TempDownloadPath,
                        appData.CurrentPlatformDetailData.Installation.InstallerFileSize) == false)
                {
                    container?.OnAppDownloadResult?.Invoke(AppDownloadResult.NotEnoughFreeSpace);
                    return;
                }

                appData.CurrentPlatformDetailData.LocalAppProgress = AppProgress.Play;
                // Builds a new request that resumes from the partial file's current length.
                container.Func_Download();
            }
        }

        /// <summary>
        /// Cancel raises AppDownloadResult.Cancel, which the removal handler ignores, so the entry
        /// is removed here explicitly. The partial file is left on disk, so a later download to the
        /// same path resumes from it.
        /// </summary>
        public void Func_CancelDownload(AppData appData)
        {
            if (_currentAppDownloadContainer.ContainsKey(appData.Id))
            {
                _currentAppDownloadContainer[appData.Id].Func_Cancel();
                _currentAppDownloadContainer.Remove(appData.Id);

                appData.CurrentPlatformDetailData.LocalAppProgress = AppProgress.Cancel;
            }
        }

        /// <summary>
        /// The container stays in the dictionary so Func_UnpauseDownload can find it and resume
        /// from the partial file.
        /// </summary>
        public void Func_PauseDownload(AppData appData)
        {
            if (_currentAppDownloadContainer.ContainsKey(appData.Id))
            {
                _currentAppDownloadContainer[appData.Id].Func_Pause();

                appData.CurrentPlatformDetailData.LocalAppProgress = AppProgress.Pause;
            }
        }

        /// <summary>
        /// Runs as part of every container's result delegate. Only Success, NotFound and Failed
        /// trigger removal, and then every container whose IsDone is true is removed, not only the
        /// one that raised the result. ToArray takes a snapshot so the loop can remove entries
        /// while iterating. Downloading, Pause, Cancel and NotMatchFile pass through without
        /// effect.
        /// </summary>
        private void Func_RemoveCompleteDownloadContainer(AppDownloadResult appDownloadResult)
        {
            switch (appDownloadResult)
            {
                case AppDownloadResult.Success:
                case AppDownloadResult.NotFound:
                case AppDownloadResult.Failed:
                    foreach (var item in _currentAppDownloadContainer
                                 .Where((item) => item.Value.IsDone)
                                 .ToArray())
                    {
                        _currentAppDownloadContainer.Remove(item.Key);
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns true only when the drive holding path has strictly more free bytes than
        /// fileSize; any exception, such as an invalid root, is logged and counts as not enough
        /// space.
        /// </summary>
        private bool Func_CheckDriveEnoughFreeSpace(string path, long fileSize)
        {
            try
            {
                var driveInfo = new DriveInfo(Path.GetPathRoot(path));

                return driveInfo.AvailableFreeSpace > fileSize;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Owns one app's download state between calls: the current request, the cancellation
        /// source that pause and cancel replace, the last progress value, and the callbacks given
        /// at creation.
        /// </summary>
        internal class AppDownloadContainer
        {
            public UnityWebRequest Request => request;
            public bool IsDone => _isDone;
            public UnityWebRequest.Result RequestResult => request.result;
            public float Progress => lastProgress;
            public Action<AppDownloadResult> OnAppDownloadResult => _onAppDownloadResult;
            public CancellationTokenSource CancellationTokenSource => _cancellationTokenSource;

            /// <summary>
            /// _isDownloading blocks a second concurrent request; only Func_Cancel and Func_Pause
            /// reset it to false.
            /// </summary>
            private bool _isDownloading;
            private bool _isDone;

            private string _downloadFilePath;
            private AppData _appData;

            private EventHandler<float> _onDownloadProgress;
            private Action<AppDownloadResult> _onAppDownloadResult;

            // 앱이 다 다운로드됐는데 등록으로 연결 못했을 때 재시도 버튼에게 넘겨줄 이벤트
            private Action<string> _onDownloadedFilePath;

            private CancellationTokenSource _cancellationTokenSource;

            private UnityWebRequest request;
            private float lastProgress;

            public AppDownloadContainer(string downloadFilePath,
                AppData appData,
                EventHandler<float> onDownloadProgress,
                Action<AppDownloadResult> onAppDownloadResult,
                Action<string> onDownloadedFilePath)
            {
                _downloadFilePath = downloadFilePath;
                _appData = appData;
                _onDownloadProgress = onDownloadProgress;
                _onAppDownloadResult = onAppDownloadResult;
                _onDownloadedFilePath = onDownloadedFilePath;

                _cancellationTokenSource = new CancellationTokenSource();
            }

            /// <summary>
            /// Takes one of three paths: it reports Downloading for a request already in flight,
            /// finishes at once from a complete verified file, or requests the rest of the file and
            /// then verifies it. NotMatchFile is always followed by Failed, so in that case it is
            /// Failed that triggers removal.
            /// </summary>
            public async void Func_Download()
            {
                float alreadyDownloadedProgress = 0;

                // A repeated call while a request is running only re-reports Downloading instead
                // of starting another request.
                if (_isDownloading)
                {
                    _isDone = false;
                    OnAppDownloadResult?.Invoke(AppDownloadResult.Downloading);
                    return;
                }

                _isDone = false;
                _isDownloading = true;

                OnAppDownloadResult?.Invoke(AppDownloadResult.Downloading);
                request = UnityWebRequest.Get(_appData.CurrentPlatformDetailData.Installation.InstallerFileUrl);

                // Turns off the Expect: 100-continue handshake for this request.
                request.useHttpContinue = false;

                // Pause and cancel replace the source with a fresh one, so in the shown code this
                // is false only after OnDestroy cancelled it; then nothing is downloaded and no
                // final result is raised.
                if (_cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested == false)
                {
                    long checkResumeFilePosition = 0;

                    FileInfo file = new FileInfo(_downloadFilePath);
                    if (file.Exists)
                    {
                        checkResumeFilePosition = file.Length;

                        // A partial file longer than the expected size cannot be resumed, so it is
                        // deleted and the download starts from zero.
                        if (_appData.CurrentPlatformDetailData.Installation.InstallerFileSize <
                            checkResumeFilePosition)
                        {
                            File.Delete(_downloadFilePath);
                            checkResumeFilePosition = 0;
                        }
                    }

                    // 이미 다운로드가 되어 있으면 해시값 체크 후 성공 처리
                    if (_appData.CurrentPlatformDetailData.Installation.InstallerFileSize == checkResumeFilePosition)
                    {
                        FileInfo fileInfo = new FileInfo(_downloadFilePath);

                        byte[] hash;
                        using (var md5 = MD5.Create())
                        {
                            using (var stream = fileInfo.OpenRead())
                            {
                                hash = md5.ComputeHash(stream);
                            }
                        }

                        // Formats the MD5 as lowercase hex without dashes, e.g. bytes AB 01 become
                        // ab01, and compares it case-sensitively with the expected hash.
                        string hashStr = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                        if (_appData.CurrentPlatformDetailData.Installation.InstallerFileHash == hashStr)
                        {
                            _isDone = true;
                            OnAppDownloadResult?.Invoke(AppDownloadResult.Success);
                            _onDownloadedFilePath?.Invoke(_downloadFilePath);
                            return;
                        }

                        // 해시값이 다르면 손상된 파일이므로 지우고 처음부터 다시 받음
                        File.Delete(_downloadFilePath);
                        checkResumeFilePosition = 0;
                    }

                    try
                    {
                        // Fraction already on disk, e.g. 400 of 1000 bytes gives 0.4; the Range
                        // header then asks for bytes=400- and the file handler appends to the
                        // existing file.
                        alreadyDownloadedProgress =
                            checkResumeFilePosition / (float)
                                _appData.CurrentPlatformDetailData.Installation.InstallerFileSize;
                        request.SetRequestHeader("Range", $"bytes={checkResumeFilePosition}-");
                        request.downloadHandler = new DownloadHandlerFile(_downloadFilePath, true);

                        // 이곳에서 서버에서 다운로드를 받아옴
                        using (request)
                        {
                            var progress = new Progress<float>();
                            
                            progress.ProgressChanged += (object sender, float value) =>
                            {
                                // Maps the request's own 0..1 progress onto the remaining part:
                                // with 0.4 already on disk, a request at 0.5 gives 0.4 + 0.5 * 0.6
                                // = 0.7.
                                float totalProgress = alreadyDownloadedProgress + value * (1 - alreadyDownloadedProgress); 
                                lastProgress = totalProgress;
                                _onDownloadProgress?.Invoke(sender, totalProgress);
                            };
                            
                            await request.SendWebRequest()
                                .ToUniTask(progress, PlayerLoopTiming.Update, _cancellationTokenSource.Token);

                            ((IProgress<float>)progress).Report(1f);
                        }

                        // The final Report(1f) above makes the combined progress exactly 1, since
                        // a + 1 * (1 - a) = 1. IsDone is set before any result is raised so the
                        // removal handler sees this container as finished.
                        _isDone = true;

                        // A size mismatch or a hash mismatch after the transfer reports
                        // NotMatchFile and then Failed.
                        FileInfo downloadedFileInfo = new FileInfo(_downloadFilePath);

                        // MD5 Hash 파일 변환
                        if (_appData.CurrentPlatformDetailData.Installation.InstallerFileSize == downloadedFileInfo.Length)
                        {
                            byte[] hash;
                            using (var md5 = MD5.Create())
                            {
                                using (var stream = downloadedFileInfo.OpenRead())
                                {
                                    hash = md5.ComputeHash(stream);
                                }
                            }

                            string hashStr = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                            if (_appData.CurrentPlatformDetailData.Installation.InstallerFileHash == hashStr)
                            {
                                OnAppDownloadResult?.Invoke(AppDownloadResult.Success);
                                _onDownloadedFilePath?.Invoke(_downloadFilePath);
                            }
                            else
                            {
                                OnAppDownloadResult?.Invoke(AppDownloadResult.NotMatchFile);
                                OnAppDownloadResult?.Invoke(AppDownloadResult.Failed);
                            }
                        }
                        else
                        {
                            OnAppDownloadResult?.Invoke(AppDownloadResult.NotMatchFile);
                            OnAppDownloadResult?.Invoke(AppDownloadResult.Failed);
                        }
                    }
                    catch (UnityWebRequestException e)
                    {
                        _isDone = true;

                        // 404 reports NotFound and 416 (range not satisfiable) reports
                        // NotMatchFile; every request error is then logged and ends with Failed.
                        if (e.ResponseCode == 404)
                        {
                            OnAppDownloadResult?.Invoke(AppDownloadResult.NotFound);
                        }

                        if (e.ResponseCode == 416)
                        {
                            OnAppDownloadResult?.Invoke(AppDownloadResult.NotMatchFile);
                        }

                        Debug.LogException(e);

                        OnAppDownloadResult?.Invoke(AppDownloadResult.Failed);
                    }
                }
            }

            /// <summary>
            /// Cancelling the token stops the awaited request; the source is replaced so a later
            /// Func_Download passes its cancellation check.
            /// </summary>
            public void Func_Cancel()
            {
                _isDownloading = false;

                _cancellationTokenSource.Cancel();

                _cancellationTokenSource = new CancellationTokenSource();

                OnAppDownloadResult?.Invoke(AppDownloadResult.Cancel);
            }

            /// <summary>
            /// Same as Func_Cancel except for the reported result; the partial file remains and the
            /// next Func_Download resumes from its length.
            /// </summary>
            public void Func_Pause()
            {
                _isDownloading = false;

                _cancellationTokenSource.Cancel();

                _cancellationTokenSource = new CancellationTokenSource();

                OnAppDownloadResult?.Invoke(AppDownloadResult.Pause);
            }
        }
    }
}
