/*
 * Loads the launcher's app catalogue from an API response, filters it, and runs the install,
 * update, uninstall and launch flows that the view asks for. Each response passes through the
 * ignore filters, keeps the old objects of apps that are still busy, and then redraws the full
 * list and the recent-apps row. View events look the app up by id in `_currentAppDatas` and send
 * it to the downloader, installer or launcher. The callbacks of those modules change
 * `LocalAppState` on the shared AppData objects and tell the view to redraw the item. After each
 * step the info observer is started again.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core;
using Allavex.Framework.Core.DataFiltering;
using Allavex.Framework.Locale;
using Allavex.VRWARE.Cloud.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
		public class GP_AppController : MonoBehaviour
		{
				/// <summary>
				/// Holds null until the first apps response arrives; the action handlers treat null
				/// as "app not found".
				/// </summary>
				public AppData[] CurrentAppDatas => _currentAppDatas;

				[Header("- Settings & Filters")]
				[SerializeField]
				private List<GP_JsonFilterSettings> _ignoreAppsFilters = new();

				[SerializeField]
				private GP_AppView _view;

				[Header("- API Events")]
				[SerializeField]
				private GP_AppsResponseEvent _appsResponseEvent;

				[Header("- App Modules")]
				[SerializeField]
				private GP_AppDownloader _appDownloader;

				[SerializeField]
				private GP_AppInstaller _appInstaller;

				[SerializeField]
				private GP_AppLauncher _appLauncher;

				[SerializeField]
				private GP_AppUsageTracker _appUsageTracker;

				[SerializeField]
				private GP_AppInfoObserver _appInfoObserver;

				/// <summary>
				/// Optional second pass over the recent-apps row; when it is null, every recently
				/// used app that is still in the catalogue is shown.
				/// </summary>
				[SerializeField]
				private GP_JsonFilterSettings _installedOrRecentlyUsedAppFilterSetting;
				/// <summary>
				/// Not serialized; it is set only through `Func_OnChangeCategory` and passed to the
				/// view on every full redraw.
				/// </summary>
				private GP_JsonFilterSettings _appCategoryFilterSettings;

				[Header("- Popups")]
				[SerializeField]
				private GP_LocalizedStringPopupData _installPopup;

				[SerializeField]
				private GP_LocalizedStringPopupData _updatePopup;

				[SerializeField]
				private GP_LocalizedStringPopupData _uninstallPopup;

				[SerializeField]
				private GP_LocalizedStringPopupData _appDataInvalidPopup;

				private AppData[] _currentAppDatas;

				private void Awake()
				{
						// Passing zero as the argument hides the view at once, before any data
						// exists.
						_view.Func_HideView(0f);

						_appsResponseEvent.Func_RegisterListener(Func_OnAppsResponse);

						_view.OnAppActionRequested += Func_OnAppActionRequested;
						_view.OnAppProgressActionRequested += Func_OnAppProgressActionRequested;
						_view.OnOpenWebRequested += Func_OnOpenWeb;
				}

				private void OnDestroy()
				{
						// Mirrors Awake so the destroyed controller no longer receives API or view
						// events.
						_appsResponseEvent.Func_UnregisterListener(Func_OnAppsResponse);

						_view.OnAppActionRequested -= Func_OnAppActionRequested;
						_view.OnAppProgressActionRequested -= Func_OnAppProgressActionRequested;
						_view.OnOpenWebRequested -= Func_OnOpenWeb;
				}

				#region Dirive API
				/// <summary>
				/// Filtering and state preservation must run before `_currentAppDatas` is replaced,
				/// because preservation reads the previous array.
				/// </summary>
				private async void Func_OnAppsResponse(APIResponse<AppData[]> appsResponse)
				{
						var newDatas = appsResponse.Data.ToList();
						newDatas = Func_FilterIgnoredApps(newDatas);
						Func_PreserveActiveAppStates(newDatas);

						_currentAppDatas = newDatas.ToArray();
						var recentAppDatas = Func_GetFilteredRecentApps(_currentAppDatas);
						_view.Func_ClearAndDrawAppList(_currentAppDatas,_appCategoryFilterSettings);
						_view.Func_UpdateRecentAppsList(recentAppDatas);

						// Item state and download progress are pushed one frame after the list is
						// redrawn, rather than in the same frame.
						await UniTask.Yield();

						foreach (AppData appData in _currentAppDatas)
						{
								_view.Func_UpdateAppItemState(appData.Id);
								_view.Func_UpdateAppProgress(appData, _appDownloader.Func_GetAppDownloadProgress(appData));
						}
				}

				/// <summary>
				/// Apps in the middle of an install, update, download or launch keep their old
				/// AppData object, with the new info merged in by `Func_OverrideAppInfoData`.
				/// Pending download, install and launch callbacks captured that object and keep
				/// writing its state. If the object were swapped out, those writes would land on an
				/// object that is no longer in the list. Apps that are missing from the new
				/// response are dropped.
				/// </summary>
				private void Func_PreserveActiveAppStates(List<AppData> newAppDatas)
				{
						if (_currentAppDatas == null) return;

						foreach (var oldAppData in _currentAppDatas)
						{
								var platformData = oldAppData.CurrentPlatformDetailData;
								if (platformData == null) continue;

								var oldAppState = platformData.LocalAppState;

								if (oldAppState == AppState.Installing ||
										oldAppState == AppState.Updating ||
										oldAppState == AppState.Downloading ||
										oldAppState == AppState.Launching)
								{
										var indexInNew = newAppDatas.FindIndex(app => app.Id == oldAppData.Id);

										if (indexInNew >= 0)
										{
												oldAppData.Func_OverrideAppInfoData(newAppDatas[indexInNew]);

												newAppDatas[indexInNew] = oldAppData;
										}
								}
						}
				}
				/// <summary>
				/// Orders the result by position in the tracker's id array. For example, recentIds
				/// ["b","a"] with catalogue [a,b,c] gives [b,a], and c is left out.
				/// </summary>
				private AppData[] Func_GetFilteredRecentApps(AppData[] allDatas)
				{
						string[] recentIds = _appUsageTracker.Func_GetAppIdFromRecentUsageDate();
						if (recentIds == null || recentIds.Length == 0)
						{
								return new AppData[0];
						}

						var recentBaseList = allDatas.Where(app => recentIds.Contains(app.Id)).ToList();
						List<AppData> finalAppDatas;
						if (_installedOrRecentlyUsedAppFilterSetting != null)
						{
								string recentJsonString = JsonConvert.SerializeObject(recentBaseList);

								// Matches on the `app_id` key of the serialized JSON. A result
								// that is not a `List<JToken>` hides the whole recent row.
								if (_installedOrRecentlyUsedAppFilterSetting.Func_ExecuteFilter(recentJsonString) is List<JToken> recentJTokens)
								{
										var finalIds = recentJTokens.Select(j => j["app_id"]?.Value<string>()).ToHashSet();
										finalAppDatas = recentBaseList.Where(app => finalIds.Contains(app.Id)).ToList();
								}
								else
								{
										return new AppData[0];
								}
						}
						else
						{
								finalAppDatas = recentBaseList;
						}

						return finalAppDatas.OrderBy(app => Array.IndexOf(recentIds, app.Id)).ToArray();
				}

				/// <summary>
				/// Each filter's result is serialized again and becomes the input of the next
				/// filter. A null result from any filter empties the whole list. With no filters,
				/// the same list instance is returned.
				/// </summary>
				private List<AppData> Func_FilterIgnoredApps(List<AppData> originDatas)
				{
						if (_ignoreAppsFilters.Count == 0) return originDatas;

						string jsonString = JsonConvert.SerializeObject(originDatas);

						foreach (var filterSetting in _ignoreAppsFilters)
						{
								var result = filterSetting.Func_ExecuteFilter(jsonString);

								if (result != null)
								{
										jsonString = JsonConvert.SerializeObject(result);
								}
								else
								{
										return new List<AppData>();
								}
						}

						return JsonConvert.DeserializeObject<List<AppData>>(jsonString);
				}
				#endregion

				#region App Install Action
				/// <summary>
				/// The state is the button's current meaning: Latest launches the app, and
				/// Installing or Updating only brings the running installer to the front.
				/// </summary>
				private void Func_OnAppActionRequested(string appId, AppState actionState)
				{
						var appData = _currentAppDatas?.FirstOrDefault(app => app.Id == appId);
						if (appData == null)
						{
								Func_InvalidAppData();
								return;
						}

						switch (actionState)
						{
								case AppState.Install:
										Func_ProcessInstallAsync(appData).Forget();
										break;
								case AppState.Update:
										Func_ProcessUpdateAsync(appData).Forget();
										break;
								case AppState.Latest:
										Func_ProcessLaunch(appData);
										break;
								case AppState.Uninstalling:
										Func_ProcessUninstallAsync(appData).Forget();
										break;
								case AppState.Installing:
								case AppState.Updating:
										_appInstaller.Func_FocusInstaller(appData);
										break;
								case AppState.Launching:
										_appLauncher.Func_FocusApp(appData);
										break;
						}
				}

				private void Func_OnAppProgressActionRequested(string appId, AppProgress actionProgress)
				{
						var appData = _currentAppDatas?.FirstOrDefault(app => app.Id == appId);
						// Unlike app actions, an unknown id is ignored here without a popup.
						if (appData == null) return;

						switch (actionProgress)
						{
								case AppProgress.Play:
										_appDownloader.Func_UnpauseDownload(appData);
										break;
								case AppProgress.Pause:
										_appDownloader.Func_PauseDownload(appData);
										break;
								case AppProgress.Cancel:
										_appDownloader.Func_CancelDownload(appData);
										break;
						}
				}

				private async UniTaskVoid Func_ProcessInstallAsync(AppData appData)
				{
						var detailData = appData.CurrentPlatformDetailData;
						if (detailData?.Installation == null)
						{
								Func_InvalidAppData();
								return;
						}

						// Without an installer URL nothing is downloaded; the store path, or else
						// the download page, is opened through the shell's start command, and
						// nothing happens if both are empty.
						if (string.IsNullOrEmpty(detailData.Installation.InstallerFileUrl))
						{
								var storeUrl = !string.IsNullOrEmpty(detailData.Installation.StorePath) ? detailData.Installation.StorePath : detailData.Installation.DownloadPage;
								if (!string.IsNullOrEmpty(storeUrl))
								{
										GP_PowerShellHandler.ExecuteCommand($"start {Func_QuoteCommandArgument(storeUrl)}");
								}
								return;
						}

						if (await GP_PopupController.Func_QuestionPopupAsync(_installPopup, appData.Name, GP_Utility.FormatFileSize((ulong)detailData.Installation.InstallerFileSize)))
						{
								_appInfoObserver.Func_Observe();
								Func_ExecuteDownload(appData, AppState.Install);
						}
				}

				private async UniTaskVoid Func_ProcessUpdateAsync(AppData appData)
				{
						var detailData = appData.CurrentPlatformDetailData;
						if (detailData?.Installation == null)
						{
								Func_InvalidAppData();
								return;
						}

						// Only Managed apps ask for confirmation before the update download; other
						// support types start right away.
						if (detailData.SupportType == AppData.SupportType.Managed)
						{
								if (!await GP_PopupController.Func_QuestionPopupAsync(_updatePopup, appData.Name, GP_Utility.FormatFileSize((ulong)detailData.Installation.InstallerFileSize)))
								{
										return;
								}
						}

						_appInfoObserver.Func_Observe();
						Func_ExecuteDownload(appData, AppState.Update);
				}

				private async UniTaskVoid Func_ProcessUninstallAsync(AppData appData)
				{
						var detail = appData.CurrentPlatformDetailData;
						if (string.IsNullOrEmpty(detail.LocalUninstallFilePath))
						{
								Func_InvalidAppData();
								return;
						}

						if (!await GP_PopupController.Func_QuestionPopupAsync(_uninstallPopup, appData.Name)) return;

						// The state is set before the uninstaller starts, so the item shows
						// Uninstalling while it runs.
						detail.LocalAppState = AppState.Uninstalling;
						_view.Func_UpdateAppItemState(appData.Id);

						_appInstaller.Func_UninstallApp(detail.LocalUninstallFilePath, appData, async _ =>
						{
							await UniTask.Delay(TimeSpan.FromMilliseconds(100));
							_appInfoObserver.Func_Observe();
						});
				}

				/// <summary>
				/// `revertState` is Install or Update. A cancel restores it so the button offers
				/// that action again, and after the download it picks Updating or Installing for
				/// the install phase.
				/// </summary>
				private void Func_ExecuteDownload(AppData appData, AppState revertState)
				{
						_appDownloader.Func_DownloadApp(
								appData,
								(_, val) => _view.Func_UpdateAppProgress(appData, val),
								onAppDownloadResult: result =>
								{
										switch (result)
										{
												case AppDownloadResult.Downloading:
												case AppDownloadResult.Pause:
														appData.CurrentPlatformDetailData.LocalAppState = AppState.Downloading;
														// Pause and Downloading both keep the Downloading
														// state; only the progress control changes between
														// Pause and Play.
														appData.CurrentPlatformDetailData.LocalAppProgress = result == AppDownloadResult.Pause ? AppProgress.Pause : AppProgress.Play;
														break;
												case AppDownloadResult.Cancel:
														appData.CurrentPlatformDetailData.LocalAppState = revertState;
														appData.CurrentPlatformDetailData.LocalAppProgress = AppProgress.Cancel;
														break;
										}

										_view.Func_UpdateAppItemState(appData.Id);
								},
								onDownloadedFilePath: path =>
								{
										_view.Func_UpdateAppProgress(appData, 1);
										appData.CurrentPlatformDetailData.LocalAppState = revertState == AppState.Update ? AppState.Updating : AppState.Installing;
										_view.Func_UpdateAppItemState(appData.Id);

										Func_InstallLocalFile(appData, string.Copy(path));
								});
				}

				/// <summary>
				/// Whatever the result, the state returns to None and the observer runs again. Only
				/// a successful install records the install date and deletes the downloaded
				/// installer file.
				/// </summary>
				private void Func_InstallLocalFile(AppData appData, string path)
				{
						_appInstaller.Func_InstallApp(path, appData, async result =>
						{
								await UniTask.DelayFrame(1);
								if (result == AppInstallResult.Success)
								{
										_appUsageTracker.Func_SetAppInstallDate(appData, DateTime.Now);
										if (File.Exists(path))
												File.Delete(path);
								}

								appData.CurrentPlatformDetailData.LocalAppState = AppState.None;
								_appInfoObserver.Func_Observe();
						});
				}

				private void Func_ProcessLaunch(AppData appData)
				{
						var detail = appData.CurrentPlatformDetailData;
						Debug.Log("??");
						_appUsageTracker.Func_SetAppLaunchDate(appData, DateTime.Now);
						// The launch date is recorded before the switch, so it is also written for
						// command types that no case handles.
						switch (detail.LocalCommandType)
						{
								case AppData.CommandType.UriProtocol:
										// For a UriProtocol command the stored command is only the
										// scheme; "://" is appended before it is opened.
										GP_PowerShellHandler.ExecuteCommand($"start {Func_QuoteCommandArgument(detail.LocalExecutionCommand + "://")}");
										break;
								case AppData.CommandType.Url:
										GP_PowerShellHandler.ExecuteCommand($"start {Func_QuoteCommandArgument(detail.WebContentUrl)}");
										break;
								case AppData.CommandType.FilePath:
										JObject args = new()
										{
												{ "token", "testToken" },
												{ "refreshToken", "Test Refresh Token" },
												{ "sender", $"{Application.productName}" },
										};
										// The JSON object is passed to the launcher as an indented
										// string. A Start result marks the app as Launching, and
										// Exited returns it to None and starts the observer again.
										_appLauncher.Func_LaunchApp(detail.LocalExecutionCommand, appData, async result =>
										{
												await UniTask.Delay(TimeSpan.FromMilliseconds(100));
												if (result == AppLaunchResult.Start)
														detail.LocalAppState = AppState.Launching;
												else if (result == AppLaunchResult.Exited)
												{
														detail.LocalAppState = AppState.None;
														_appInfoObserver.Func_Observe();
												}
												_view.Func_UpdateAppItemState(appData.Id);
										}, args.ToString(Formatting.Indented));
										break;
						}
				}

				private void Func_InvalidAppData()
				{
						GP_PopupController.Func_Popup(_appDataInvalidPopup);
				}

				/// <summary>
				/// Builds one single-quoted literal: ASCII single quotes are doubled and the four
				/// typographic single-quote characters each become two ASCII quotes. For example,
				/// it's becomes 'it''s'.
				/// </summary>
				private static string Func_QuoteCommandArgument(string value)
				{
						var escaped = (value ?? string.Empty)
								.Replace("'", "''")
								.Replace("\u2018", "''")
								.Replace("\u2019", "''")
								.Replace("\u201A", "''")
								.Replace("\u201B", "''");
						return $"'{escaped}'";
				}
				#endregion

				#region Event Action
				private void Func_OnOpenWeb(string url, AppData appData)
				{
						if (string.IsNullOrEmpty(url)) return;
						_appUsageTracker.Func_SetAppLaunchDate(appData, DateTime.Now);
						Application.OpenURL(url);
				}
				#endregion

				#region Filter
				public void Func_OnChangeCategory(GP_JsonFilterSettings newCategoryFilter)
				{
						_appCategoryFilterSettings = newCategoryFilter;
						Func_ApplyCategoryFilterToView();
				}

				/// <summary>
				/// Does nothing until data exists, so a category chosen early only takes effect on
				/// the next full redraw, which passes it to the view.
				/// </summary>
				private void Func_ApplyCategoryFilterToView()
				{
						if (_currentAppDatas == null || _currentAppDatas.Length == 0) return;

						if (_appCategoryFilterSettings == null)
						{
								// A null set is passed when no category filter is active, unlike
								// the empty set produced when the filter matches nothing.
								_view.Func_UpdateCategoryVisibility(null);
								return;
						}

						var jsonString = JsonConvert.SerializeObject(_currentAppDatas);
						var filteredElements = _appCategoryFilterSettings.Func_ExecuteFilter(jsonString);

						var visibleIds = new HashSet<string>();
						if (filteredElements != null)
						{
								// Elements without an `app_id` are skipped, and a result that is
								// not a `List<JToken>` gives an empty visible set.
								if (filteredElements is List<JToken> jArray)
								{
										foreach (var element in jArray)
										{
												var id = element["app_id"]?.Value<string>();
												if (!string.IsNullOrEmpty(id))
														visibleIds.Add(id);
										}
								}
						}

						_view.Func_UpdateCategoryVisibility(visibleIds);
				}
				#endregion
		}
}
