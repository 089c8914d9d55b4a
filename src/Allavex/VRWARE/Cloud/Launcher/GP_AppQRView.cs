/*
 * Shows a QR code panel. An open call subscribes to the encoder's finish event, shows the panel
 * and starts encoding, and a one-shot handler then puts the resulting texture on the raw image.
 * The short open overload hides the info texts and uses black accents. The long overload fills in
 * the app name, platform and description, and tints the outline and check mark with the app color.
 * Closing removes the subscription, empties the texts and restores black.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppQRView : Framework.Core.UI.GP_View
    {
        [SerializeField] private QRCodeEncodeController _qrEncoder;
        [SerializeField, Header("- QR UI")] private CanvasGroup _qrUIGroup;
        [SerializeField] private Button _closeButton;
        [SerializeField] private RawImage _qrImage;
        [SerializeField] private Image _qrGuideOutline;
        [SerializeField] private Image _qrUseableCheckMark;

        [SerializeField, Header("- QR Info")] private TMP_Text _qrAppNameText;
        [SerializeField] private TMP_Text _qrPlatformText;
        [SerializeField] private TMP_Text _qrDescriptionText;
        [SerializeField] private TMP_Text _qrUseableText;
        /// <summary>
        /// Format string that receives platformName as argument {0}; the usable locale is formatted
        /// the same way.
        /// </summary>
        [SerializeField] private LocalizedString _qrPlatformTitleLocale;
        [SerializeField] private LocalizedString _qrPlatformUseableLocale;
        /// <summary>
        /// Per-platform descriptions. The first entry whose platform matches is used; with no
        /// match, the description text keeps whatever it held before.
        /// </summary>
        [SerializeField] private List<QRDescriptionInfo> _qrDescriptions = new();

        [Serializable]
        private class QRDescriptionInfo
        {
            public LocalizedString locale;
            public RuntimePlatform platform;
        }

        public override void Func_InitializeView()
        {
            _closeButton.onClick.AddListener(Func_CloseQRCode);
        }

        public void Func_OpenQRCode(string qrCode)
        {
            // Subscribing before Encode means the handler is already in place even if the encoder
            // reports completion during the call. The handler removes itself after one result.
            _qrEncoder.onQREncodeFinished += Func_OnQREncoded;
            _qrUIGroup.gameObject.SetActive(true);
            _qrEncoder.Encode(qrCode, QRCodeEncodeController.CodeMode.QR_CODE);

            _qrDescriptionText.gameObject.SetActive(false);
            _qrUseableText.gameObject.SetActive(false);

            _qrGuideOutline.color = Color.black;
            _qrUseableCheckMark.color = Color.black;
        }

        public void Func_OpenQRCode(string appName, Color appColor, RuntimePlatform platform, string qrCode)
        {
            _qrEncoder.onQREncodeFinished += Func_OnQREncoded;
            _qrUIGroup.gameObject.SetActive(true);
            _qrEncoder.Encode(qrCode, QRCodeEncodeController.CodeMode.QR_CODE);

            // QR Info
            string platformName = null;
            // IPhonePlayer is shown as "iOS"; every other platform shows its enum name, e.g.
            // Android becomes "Android".
            switch (platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    platformName = "iOS";
                    break;
                default:
                    platformName = platform.ToString();
                    break;
            }

            _qrAppNameText.text = appName;
            _qrPlatformText.text = string.Format(_qrPlatformTitleLocale.GetLocalizedString(), platformName);
            QRDescriptionInfo descriptionInfo = _qrDescriptions.Find(desc => desc.platform == platform);
            if (descriptionInfo != null)
                _qrDescriptionText.text = descriptionInfo.locale.GetLocalizedString();
            _qrUseableText.text = string.Format(_qrPlatformUseableLocale.GetLocalizedString(), platformName);

            _qrDescriptionText.gameObject.SetActive(true);
            _qrUseableText.gameObject.SetActive(true);

            _qrGuideOutline.color = appColor;
            _qrUseableCheckMark.color = appColor;
        }

        public void Func_CloseQRCode()
        {
            // Removes any pending subscription, so an encode that finishes after closing does not
            // set the image.
            _qrEncoder.onQREncodeFinished -= Func_OnQREncoded;
            _qrUIGroup.gameObject.SetActive(false);

            _qrAppNameText.text = default;
            _qrPlatformText.text = default;
            _qrDescriptionText.text = default;
            _qrUseableText.text = default;

            _qrGuideOutline.color = Color.black;
            _qrUseableCheckMark.color = Color.black;
        }

        private void Func_OnQREncoded(Texture2D qrTexture)
        {
            _qrEncoder.onQREncodeFinished -= Func_OnQREncoded;
            // A null texture leaves the previous QR image in place.
            if (qrTexture != null)
                _qrImage.texture = qrTexture;
        }
    }
}
