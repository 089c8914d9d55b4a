// Stand-in for TMPro.TMP_InputField and TMP_Dropdown (TextMesh Pro package): the input text with its selection events
// (nothing selects text here, so they never fire) and content/input type (a password shows as asterisks in its text
// component), and a dropdown's options and value.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }

        [Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }

        public TMP_Text textComponent;   // the label showing the text
        [SerializeField] protected string m_Text = "";
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private TextSelectionEvent m_OnTextSelection = new TextSelectionEvent();
        [SerializeField] private TextSelectionEvent m_OnEndTextSelection = new TextSelectionEvent();

        public TextSelectionEvent onTextSelection { get => m_OnTextSelection; set => m_OnTextSelection = value; }
        public TextSelectionEvent onEndTextSelection { get => m_OnEndTextSelection; set => m_OnEndTextSelection = value; }
        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; ForceLabelUpdate(); } }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                ForceLabelUpdate();
            }
        }

        // A content type other than Custom sets the input type it implies.
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                if (value == ContentType.Password || value == ContentType.Pin) m_InputType = InputType.Password;
                else if (value == ContentType.Autocorrected) m_InputType = InputType.AutoCorrect;
                else if (value != ContentType.Custom) m_InputType = InputType.Standard;
                ForceLabelUpdate();
            }
        }

        // Changing the input type directly makes the content type Custom.
        public InputType inputType
        {
            get => m_InputType;
            set
            {
                if (m_InputType == value) return;
                m_InputType = value;
                m_ContentType = ContentType.Custom;
                ForceLabelUpdate();
            }
        }

        // Shows the text, or one asterisk per character for a password, in the text component.
        public void ForceLabelUpdate()
        {
            if (textComponent != null)
                textComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
        }

        protected override void OnEnable() { base.OnEnable(); ForceLabelUpdate(); }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private Graphic m_Placeholder;   // with one, -1 means "nothing chosen"
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool IsExpanded { get; private set; }

        // -1 means "nothing chosen" (a dropdown with a placeholder shows it then); choosing closes the list.
        public int value
        {
            get => m_Value;
            set
            {
                IsExpanded = false;
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, m_Placeholder ? -1 : 0, m_Options.Count - 1);
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions() { m_Options.Clear(); m_Value = m_Placeholder ? -1 : 0; }
        public void AddOptions(List<OptionData> options) => m_Options.AddRange(options);

        // Opens the option list (the host then picks one by setting value).
        public void Show() { if (IsActive() && IsInteractable() && m_Options.Count > 0) IsExpanded = true; }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
    }
}
