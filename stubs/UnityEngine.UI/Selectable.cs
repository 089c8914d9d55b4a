// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, ToggleGroup and Slider (Unity UI package):
// interactable state (own flag and parent CanvasGroups), selection-state transitions driven by pointer events,
// clicks through IPointerClickHandler, toggles with groups, sliders with clamped values; with their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private SpriteState m_SpriteState;
        [NonSerialized] private bool _pointerInside, _pointerDown;

        public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; Evaluate(false); } }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }

        // Own flag and every enabled CanvasGroup above (up to one that ignores its parents) must allow interaction.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        /// <summary>
        /// Selected is never produced here; Unity returns it, ahead of Highlighted, while the
        /// object is the EventSystem's current selection.
        /// </summary>
        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : _pointerDown ? SelectionState.Pressed : _pointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        void Evaluate(bool instant) { if (IsActive()) DoStateTransition(currentSelectionState, instant); }

        // No target graphic is modelled here, so there is nothing to tint or swap; the launcher's subclasses react to the state.
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        protected override void OnEnable() { base.OnEnable(); Evaluate(true); }
        protected override void OnDisable() { _pointerInside = _pointerDown = false; DoStateTransition(SelectionState.Normal, true); base.OnDisable(); }

        /// <summary>
        /// Any pointer button counts here. Unity's OnPointerDown and OnPointerUp ignore all but the
        /// left button, and its OnPointerDown also selects the object in the EventSystem when it is
        /// interactable.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { _pointerDown = true; Evaluate(false); }
        public virtual void OnPointerUp(PointerEventData eventData) { _pointerDown = false; Evaluate(false); }
        public virtual void OnPointerEnter(PointerEventData eventData) { _pointerInside = true; Evaluate(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { _pointerInside = false; Evaluate(false); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>
        /// Any pointer button clicks here; Unity's Button and Toggle ignore clicks from all but the
        /// left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();
        private ToggleGroup _group;   // set by whoever builds the scene (no child object is made for it)
        public Graphic graphic;       // the check mark: shown while on

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group { get => _group; set => SetToggleGroup(value, true); }

        void SetToggleGroup(ToggleGroup g, bool setMember)
        {
            _group?.UnregisterToggle(this);
            if (setMember) _group = g;
            if (g == null || !IsActive()) return;
            g.RegisterToggle(this);
            if (m_IsOn) g.NotifyToggleOn(this, true);
        }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // In an active group, a toggle turned on turns the others off; the last one on stays on unless allowed off.
            if (_group != null && _group.isActiveAndEnabled && IsActive())
                if (m_IsOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))
                {
                    m_IsOn = true;
                    _group.NotifyToggleOn(this, notify);
                }
            PlayEffect(false);
            if (notify) m_OnValueChanged.Invoke(m_IsOn);
        }

        void PlayEffect(bool instant) { if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(_group, false); PlayEffect(true); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [NonSerialized] private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        internal void RegisterToggle(Toggle t) { if (!_toggles.Contains(t)) _toggles.Add(t); }
        internal void UnregisterToggle(Toggle t) => _toggles.Remove(t);

        /// <summary>
        /// Unity throws an ArgumentException when the toggle is null or not registered in the
        /// group; this stub has no such check.
        /// </summary>
        internal void NotifyToggleOn(Toggle on, bool notify)
        {
            foreach (var t in _toggles.ToArray())
                if (t != on) { if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }

        internal bool AnyTogglesOn() => _toggles.Any(t => t.isOn);

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in _toggles.ToArray()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            m_AllowSwitchOff = old;
        }

        // Without switch-off, one toggle must be on: the first registered one is turned on.
        void EnsureValidState()
        {
            // When more than one toggle is on, Unity also turns off every one but the first; this
            // stub leaves them on.
            if (!m_AllowSwitchOff && !AnyTogglesOn() && _toggles.Count != 0) _toggles[0].isOn = true;
        }

        protected override void OnEnable() { base.OnEnable(); EnsureValidState(); }
        protected override void Start() { base.Start(); EnsureValidState(); }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) m_OnValueChanged.Invoke(v);
        }
    }
}
