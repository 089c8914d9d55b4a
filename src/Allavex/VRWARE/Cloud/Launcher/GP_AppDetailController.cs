/*
 * Opens the specs, QR-code and description panels when the shared app view asks for them. Specs
 * and descriptions are fetched from their observers and matched to the app by id. If no match is
 * found, a "not supported" popup naming the app is shown instead of the panel.
 */
using Allavex.Framework.Core;
using Allavex.Framework.Locale;
using System;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
		public class GP_AppDetailController : MonoBehaviour
		{
				[SerializeField]
				private GP_AppView _appView;

				[SerializeField]
				private GP_AppSpecsView _appSpecsView;

				[SerializeField]
				private GP_AppQRView _appQRView;

				[SerializeField]
				private GP_AppDescriptionView _appDescriptionView;

				[SerializeField]
				private GP_AppSpecsObserver _appSpecsObserver;

				[SerializeField]
				private GP_AppDescriptionObserver _appDescriptionObserver;

				[SerializeField]
				private GP_LocalizedStringPopupData _notSupportAppSpecsPopup;

				[SerializeField]
				private GP_LocalizedStringPopupData _notSupportAppDescriptionPopup;

				/// <summary>
				/// The same three handlers are removed in OnDestroy, so the app view holds no
				/// reference to this destroyed controller.
				/// </summary>
				private void Awake()
				{
						_appView.OnAppSpecsRequested += Func_OnAppSpecs;
						_appView.OnAppQRRequested += Func_OnAppQRCode;
						_appView.OnAppDescriptionRequested += Func_OnAppDescription;
				}

				private void OnDestroy()
				{
						_appView.OnAppSpecsRequested -= Func_OnAppSpecs;
						_appView.OnAppQRRequested -= Func_OnAppQRCode;
						_appView.OnAppDescriptionRequested -= Func_OnAppDescription;
				}

				private async void Func_OnAppSpecs(AppData appData)
				{
						// A null list from the observer is treated like a missing entry and leads
						// to the "not supported" popup.
						var datas = await _appSpecsObserver.Func_GetAppSpecsDatas();
						var appSpecsData = datas?.Find(data => data.Id == appData.Id);
						if (appSpecsData != null)
						{
								_appSpecsView.Func_OpenAppSpecs(appData.Name, appData.ConvertedColorHex, appSpecsData);
						}
						else
						{
								GP_PopupController.Func_Popup(_notSupportAppSpecsPopup, descriptionArgs: new object[] { appData.Name });
						}
				}

				/// <summary>
				/// Only forwards the data; the QR payload and target platform come straight from
				/// the view event.
				/// </summary>
				private void Func_OnAppQRCode(string qrCode, AppData appData, RuntimePlatform platform)
				{
						_appQRView.Func_OpenQRCode(appData.Name, appData.ConvertedColorHex, platform, qrCode);
				}

				private async void Func_OnAppDescription(AppData appData)
				{
						// The lookup is the same as for specs: the first entry with the same id
						// wins, and a null list shows the popup.
						var datas = await _appDescriptionObserver.Func_GetAppDescriptionDatas();
						var appDescriptionData = datas?.Find(data => data.Id == appData.Id);
						if (appDescriptionData != null)
						{
								_appDescriptionView.Func_OpenAppDescription(appData.Name, appDescriptionData);
						}
						else
						{
								GP_PopupController.Func_Popup(_notSupportAppDescriptionPopup, descriptionArgs: new object[] { appData.Name });
						}
				}
		}
}
