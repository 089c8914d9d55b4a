/*
 * Static entry point for showing the single popup: it formats the strings of a GP_BasePopupData
 * asset and hands them, with button callbacks, to the GP_PopupView of the controller found in the
 * scene. The static _instance is filled in Awake, so no popup can be shown before that Awake has
 * run. Func_QuestionPopupAsync turns the two button callbacks into an awaitable bool.
 */
using System;
using Cysharp.Threading.Tasks;

using UnityEngine;

namespace Allavex.Framework.Core
{
    public class GP_PopupController : MonoBehaviour
    {
        
        private static GP_PopupController _instance;
        private bool _initialized;

        [SerializeField] private GP_PopupView _view;

        private void Awake()
        {
            if (!_initialized || _instance == null)
            {
                Func_Initialize();
            }

            _view.Func_InitializeView();
            // Zero duration hides the view at once, so the popup starts closed.
            _view.Func_HideView(0);
        }
        
        private void Func_Initialize()
        {
            _initialized = true;
            // Includes inactive objects, so a controller on a disabled GameObject is still found.
            _instance = FindFirstObjectByType<GP_PopupController>(FindObjectsInactive.Include);
        }
        
        // 팝업 notice 버튼에 액션이 할당되지 않은 팝업창을 호출
        public static void Func_Popup(GP_BasePopupData popupData)
        {
            Func_Popup(popupData, null, null);
        }

        // 팝업 notice와 question 버튼에 액션이 할당된 팝업창을 호출
        public static void Func_Popup(GP_BasePopupData popupData, Action positiveEvent = null,
            Action negativeEvent = null)
        {
            Func_Popup(popupData, positiveEvent, negativeEvent, null, null, null, null);
        }

        public static void Func_Popup(GP_BasePopupData popupData, Action positiveEvent = null,
            Action negativeEvent = null, object[] titleArgs = null, object[] descriptionArgs = null,
            object[] positiveButtonArgs = null, object[] negativeButtonArgs = null)
        {
            // 팝업 데이터에서 문자열 가져온 후 포맷팅 할당
            var title = Func_FormatText(popupData.TitleText, titleArgs);
            var description = Func_FormatText(popupData.DescriptionText, descriptionArgs);
            var positiveButton = Func_FormatText(popupData.PositiveButtonText, positiveButtonArgs);
            var negativeButton = Func_FormatText(popupData.NegativeButtonText, negativeButtonArgs);

            // If another popup is shown while one is open, the view first runs the previous
            // negative callback, so a pending Func_QuestionPopupAsync completes with false.
            _instance._view.Func_Popup(title, description, positiveButton, negativeButton, positiveEvent, negativeEvent,
                popupData.UseNegativeButton);
        }

        // async와 await를 이용하는 팝업 메서드
        public static async UniTask<bool> Func_QuestionPopupAsync(GP_BasePopupData popupData,
            params object[] descriptionArgs)
        {
            // bool값을 미룬 채로 반환
            var tcs = new UniTaskCompletionSource<bool>();

            // 버튼 이벤트에 할당되면 bool값 setting
            Func_Popup(
                popupData,
                positiveEvent: () => tcs.TrySetResult(true),
                negativeEvent: () => tcs.TrySetResult(false),
                descriptionArgs: descriptionArgs
            );

            // bool 값 변환
            return await tcs.Task;
        }

        // 문자열 포맷팅
        private static string Func_FormatText(string text, object[] args)
        {
            // Without args the text is returned unformatted, so braces stay literal; e.g. "Level
            // {0}" with args [3] becomes "Level 3".
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }

    }
}
