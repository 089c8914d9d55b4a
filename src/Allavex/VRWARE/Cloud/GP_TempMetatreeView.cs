/*
 * GP_View that wires temporary link buttons, two shortcut buttons and greeting labels.
 * Func_InitializeView first binds each listed button to open its URL and binds the shortcuts to
 * the side controller's two load methods, then fills the nickname placeholder in the labels. Start
 * separately calls Func_HideView with 0.
 */
using System;
using Allavex.Framework.Core.UI;
using Allavex.VRWARE.Cloud.Launcher;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud
{
    public class GP_TempMetatreeView : GP_View
    {
        /// <summary>
        /// Pairs a scene button with the URL it opens; the array is filled in the Inspector.
        /// </summary>
        [Serializable]
        private class TempButton
        {
            public Button button;
            public string url;
        }
        
        [SerializeField]private TempButton[] _tempButtonList;
        [SerializeField]private TMP_Text[] _tempTextList;
        [SerializeField]private GP_SideController _sideController;
        [SerializeField]private Button _tempCloudShortCut;
        [SerializeField]private Button _temp365ShortCut;

        public override void Func_InitializeView()
        {
            InitTempButtons();
            InitUserNickname();
        }

        private void Start()
        {
            Func_HideView(0f);
        }

        private void InitTempButtons()
        {
            foreach (var _tempButton in _tempButtonList)
            {
                // Clears existing listeners first, so calling the method again leaves one URL
                // listener per button.
                _tempButton.button.onClick.RemoveAllListeners();
                // Since C# 5, the foreach variable is a fresh variable on each pass, so each
                // lambda opens its own button's URL, not the last one.
                _tempButton.button.onClick.AddListener(() => OpenURL(_tempButton.url));
            }
            
            _tempCloudShortCut.onClick.AddListener(() =>
            {
                _sideController.Func_LoadVrwareCloud();
            });
            
            _temp365ShortCut.onClick.AddListener(() =>
            {
                _sideController.Func_LoadVrware365();
            });
        }
        
        private void OpenURL(string _url)
        {
            UnityEngine.Application.OpenURL(_url);
        }
        
        /// <summary>
        /// Needs a GP_UserInformationController in the loaded scenes; FindFirstObjectByType returns
        /// null when there is none, and the next line would then throw.
        /// </summary>
        private void InitUserNickname()
        {
            var userInformationController = FindFirstObjectByType<GP_UserInformationController>();
            var nickname = userInformationController.GetUserNickname();
            foreach (var _tempText in _tempTextList)
            {
                // Replaces the placeholder in place; for example, "Hello {$n}" with nickname
                // "guest" becomes "Hello guest", and after this the placeholder is gone, so a
                // later call leaves the label unchanged.
                _tempText.text = _tempText.text.Replace("{$n}",nickname);
            }
        }
    }
}
