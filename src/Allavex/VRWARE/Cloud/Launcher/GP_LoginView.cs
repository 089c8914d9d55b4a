/*
 * Holds the login screen's UI and sends user actions to GP_LoginController. The controller reads
 * the typed credentials and toggle states through the ID, PW, IsSaveID and IsSavePW properties.
 * Func_InitializeView wires every button, the password visibility toggle, and two save toggles
 * kept so that a saved password implies a saved ID. Failure messages show for three seconds and
 * then fade out; a newer message cancels the fade of the older one.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_LoginView : GP_View
    {
        [SerializeField] private GP_LoginController _loginController;
        
        [Header("- 로그인 UI")]
        [SerializeField] private CanvasGroup _loginUI;

        [Header("- 로그인 유저 입력")]
        [SerializeField] private TMP_InputField _idInputField;
        [SerializeField] private TMP_InputField _passwordInputField;
        [SerializeField] private Toggle _passwordShowToggle;
        
        [Header("- 로그인 실패 정보 텍스트")]
        [SerializeField] private TMP_Text _loginFailedInfoText;
        
        [Header("- 로그인 유저 입력 정보 저장")]
        [SerializeField] private Toggle _saveIDToggle;
        [SerializeField] private Toggle _savePasswordToggle;

        [Header("- 로그인 관련 버튼")]
        [SerializeField] private Button _loginButton;
        [SerializeField] private Button _findIDButton;
        [SerializeField] private Button _findPasswordButton;
        [SerializeField] private Button _signUpButton;
        [SerializeField] private Button _allGroupLoginButton;
        [SerializeField] private Button _only365LoginButton;

        [Header("- 모드 선택 UI")]
        [SerializeField] private CanvasGroup _groupSelectUI;
        [SerializeField] private Button _vrwareCloudButton;
        [SerializeField] private Button _vrware365Button;

        /// <summary>
        /// These properties go straight to the input fields, so the controller reads and restores
        /// credentials through the widgets themselves.
        /// </summary>
        public string ID
        {
            get => _idInputField.text;
            set => _idInputField.text = value;
        }

        public string PW
        {
            get => _passwordInputField.text;
            set => _passwordInputField.text = value;
        }

        public bool IsSaveID => _saveIDToggle.isOn;
        public bool IsSavePW => _savePasswordToggle.isOn;

        public override void Func_InitializeView()
        {
            _loginFailedInfoText.gameObject.SetActive(false);
            _loginFailedInfoText.text = null;
            _passwordInputField.asteriskChar = '●';

            // The content type is set to Custom so that inputType alone decides masking. Standard
            // shows the plain text and Password shows the asterisk character, and ForceLabelUpdate
            // redraws the label at once.
            _passwordShowToggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    _passwordInputField.contentType = TMP_InputField.ContentType.Custom;
                    _passwordInputField.inputType = TMP_InputField.InputType.Standard;
                    _passwordInputField.ForceLabelUpdate();
                }
                else
                {
                    _passwordInputField.contentType = TMP_InputField.ContentType.Custom;
                    _passwordInputField.inputType = TMP_InputField.InputType.Password;
                    _passwordInputField.ForceLabelUpdate();
                }
            });

            _loginButton.onClick.AddListener(() => { _loginController.Func_Login(); });
            _findIDButton.onClick.AddListener(() => { _loginController.Func_OpenFindID(); });
            _findPasswordButton.onClick.AddListener(() => { _loginController.Func_OpenFindPW(); });
            _signUpButton.onClick.AddListener(() => { _loginController.Func_OpenSignUp(); });

            // Turning ID saving off also clears the password toggle without notify. The password
            // listener therefore doesn't run, and the saved password is removed by the next
            // successful Func_Login instead.
            _saveIDToggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn == false && _savePasswordToggle.isOn)
                {
                    _savePasswordToggle.SetIsOnWithoutNotify(false);
                }

                if (isOn == false)
                {
                    _loginController.Func_DeleteUserInputID();
                }
            });

            _savePasswordToggle.onValueChanged.AddListener(isOn =>
            {
                // Turning password saving on silently turns ID saving on, which keeps the rule
                // that a saved password always comes with a saved ID.
                if (isOn && _saveIDToggle.isOn == false)
                {
                    _saveIDToggle.SetIsOnWithoutNotify(true);
                }

                if (isOn == false)
                {
                    _loginController.Func_DeleteUserInputPW();
                }
            });
            
            // The group-login and mode buttons call the controller's async void methods directly,
            // with no input blocking like Func_Login uses.
            _allGroupLoginButton.onClick.AddListener(_loginController.Func_LoginAllGroup);
            _only365LoginButton.onClick.AddListener(_loginController.Func_LoginOnly365Group);

            _vrwareCloudButton.onClick.AddListener(_loginController.Func_EnterCloud);
            _vrware365Button.onClick.AddListener(_loginController.Func_Enter365);
        }

        public void Func_ShowLoginUI()
        {
            _loginUI.gameObject.SetActive(true);
        }

        public void Func_HideLoginUI()
        {
            _loginUI.gameObject.SetActive(false);
        }

        public void Func_ShowGroupSelectUI()
        {
            _groupSelectUI.gameObject.SetActive(true);
        }

        public void Func_HideGroupSelectUI()
        {
            _groupSelectUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// The toggles are set without notify, because their listeners delete saved entries when
        /// turned off and would erase data at startup.
        /// </summary>
        public void Func_SetSaveToggle(bool isSaveID, bool isSavePW)
        {
            _saveIDToggle.SetIsOnWithoutNotify(isSaveID);
            _savePasswordToggle.SetIsOnWithoutNotify(isSavePW);
        }
        
        private CancellationTokenSource _loginFailedInfoNotifyCts;

        public async UniTaskVoid Func_ShowLoginFailedInfoText(string message)
        {
            // Any running display is cancelled, so its delay or fade stops and only the newest
            // message controls the text's alpha and visibility.
            if (_loginFailedInfoNotifyCts is not null)
            {
                _loginFailedInfoNotifyCts.Cancel();
                _loginFailedInfoNotifyCts.Dispose();
                _loginFailedInfoNotifyCts = null;
            }

            // The token is linked to the view's destroy token, so destroying the view also ends
            // the wait and the fade.
            _loginFailedInfoNotifyCts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            var token = _loginFailedInfoNotifyCts.Token;

            _loginFailedInfoText.text = message;
            _loginFailedInfoText.alpha = 1;
            _loginFailedInfoText.gameObject.SetActive(true);

            try
            {
                // The wait and the fade use unscaled time, so a paused time scale doesn't freeze
                // the message. Cancellation lands in the empty catch and leaves the text as the
                // newer call set it.
                await UniTask.Delay(TimeSpan.FromSeconds(3), ignoreTimeScale: true, cancellationToken: token);

                //자연스러운 투명도 감소 처리
                float elapsed = 0f;
                while (elapsed < 1)
                {
                    elapsed += Time.unscaledDeltaTime;
                    // The fade lasts one second. At elapsed 0.25 the alpha is 0.75, and the frame
                    // that passes 1 is followed by an explicit alpha of 0 and a hide.
                    _loginFailedInfoText.alpha = Mathf.Lerp(1f, 0f, elapsed / 1);
                    await UniTask.Yield(PlayerLoopTiming.Update, token);
                }

                _loginFailedInfoText.alpha = 0f;
                _loginFailedInfoText.gameObject.SetActive(false);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
