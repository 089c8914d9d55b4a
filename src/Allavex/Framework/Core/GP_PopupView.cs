using System;
using Allavex.Framework.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.Framework.Core
{
    // 팝업창 View Model
    public class GP_PopupView : GP_View
    {
        [SerializeField] private CanvasGroup popupGroup;

        // Text UI
        [Header("- UI Text")]
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private TMP_Text _positiveButtonText;
        [SerializeField] private TMP_Text _negativeButtonText;

        // Button UI 
        [Header("- UI Button")]
        [SerializeField] private Button _positiveButton;
        [SerializeField] private Button _negativeButton;

        // 버튼에 할당되는 액션
        private Action _positiveButtonEvent;
        private Action _negativeButtonEvent;

        public override void Func_InitializeView()
        {
            // 초기화 - 리스너 제거 후 할당
            _positiveButton.onClick.RemoveAllListeners();
            _negativeButton.onClick.RemoveAllListeners();

            // The callback is copied first because Func_ClosePopup clears both fields. Running it
            // after the close lets it open a new popup that stays shown.
            _positiveButton.onClick.AddListener(() =>
            {
                var positiveButtonEvent = _positiveButtonEvent;
                Func_ClosePopup();
                positiveButtonEvent?.Invoke();
            });
            _negativeButton.onClick.AddListener(() =>
            {
                var negativeButtonEvent = _negativeButtonEvent;
                Func_ClosePopup();
                negativeButtonEvent?.Invoke();
            });
        }

        protected override void OnDestroy()
        {
            _positiveButton.onClick.RemoveAllListeners();
            _negativeButton.onClick.RemoveAllListeners();
            base.OnDestroy();
        }

        // 팝업창 표시
        public void Func_Popup(string title, string description, string positiveButton, string negativeButton, Action positiveButtonEvent, Action negativeButtonEvent, bool useNegativeButton = true)
        {
            // 팝업 레이캐스트 초기화
            popupGroup.blocksRaycasts = false;

            // 팝업 UI 데이터 할당
            _titleText.text = title;
            _descriptionText.text = description;
            _positiveButtonText.text = positiveButton;
            _negativeButtonText.text = negativeButton;

            // 답을 기다리던 이전 팝업은 부정 버튼을 누른 것으로 끝냄
            _negativeButtonEvent?.Invoke();

            // 팝업 버튼 이벤트 액션 할당
            _positiveButtonEvent = positiveButtonEvent;
            _negativeButtonEvent = negativeButtonEvent;


            // 부정 버튼 사용 여부에 따른 버튼 표시 설정
            _negativeButton.gameObject.SetActive(useNegativeButton);

            Func_ShowPopup();
        }

        // 팝업창 표시
        private void Func_ShowPopup()
        {
            // Raycasts turn on only when shown and off on close, so buttons take no clicks while
            // hidden.
            Func_ShowView(0.3f);

            // 팝업 레이캐스트를 활성화
            popupGroup.blocksRaycasts = true;
        }

        // 팝업창 닫기
        private void Func_ClosePopup()
        {
            // Clearing both fields stops the next Func_Popup from firing this popup's negative
            // action again.
            _positiveButtonEvent = null;
            _negativeButtonEvent = null;

            // 팝업 레이캐스트 초기화
            popupGroup.blocksRaycasts = false;

            Func_HideView(0.3f);
        }
    }
}
