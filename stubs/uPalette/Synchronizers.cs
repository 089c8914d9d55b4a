// Stand-in for uPalette's synchronizer components (uPalette package): while enabled, each one follows
// the active value of its entry and applies it (a Graphic's colour, or a ValueChanged event).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace uPalette.Runtime.Core.Synchronizer
{
    public abstract class Synchronizer<TValue, TEntryId> : MonoBehaviour where TEntryId : EntryId, new()
    {
        [SerializeField] private TEntryId _entryId = new TEntryId();
        [NonSerialized] private IDisposable _subscription;
        [NonSerialized] private bool _enabled;

        public TEntryId EntryId => _entryId;

        internal abstract Palette<TValue> Palette { get; }
        protected abstract void Apply(TValue value);

        public void SetEntryId(string entryId)
        {
            _entryId.Value = entryId;
            if (_enabled) Bind();
        }

        protected virtual void OnEnable() { _enabled = true; Bind(); }

        protected virtual void OnDisable() { _enabled = false; Unbind(); }

        private void Bind()
        {
            Unbind();
            if (!Palette.ContainsEntry(_entryId.Value)) return; // entry unknown to the store: nothing to follow
            var active = Palette.GetActiveValue(_entryId.Value);
            Apply(active.Value);
            _subscription = active.Subscribe(Apply);
        }

        private void Unbind()
        {
            _subscription?.Dispose();
            _subscription = null;
        }
    }
}

namespace uPalette.Runtime.Core.Synchronizer.Color
{
    using Color = UnityEngine.Color;

    public abstract class ColorSynchronizer : Synchronizer<Color, ColorEntryId>
    {
        internal override Palette<Color> Palette => PaletteStore.Instance.ColorPalette;
    }

    // Sets the colour of the Graphic on the same GameObject.
    public class GraphicColorSynchronizer : ColorSynchronizer
    {
        protected override void Apply(Color value)
        {
            var graphic = GetComponent<Graphic>();
            if (graphic != null) graphic.color = value;
        }
    }

    public class ColorSynchronizeEvent : ColorSynchronizer
    {
        public UnityEvent<Color> ValueChanged { get; } = new UnityEvent<Color>();
        protected override void Apply(Color value) => ValueChanged.Invoke(value);
    }
}

namespace uPalette.Runtime.Core.Synchronizer.Gradient
{
    using Gradient = UnityEngine.Gradient;

    public class GradientSynchronizeEvent : Synchronizer<Gradient, GradientEntryId>
    {
        internal override Palette<Gradient> Palette => PaletteStore.Instance.GradientPalette;
        public UnityEvent<Gradient> ValueChanged { get; } = new UnityEvent<Gradient>();
        protected override void Apply(Gradient value) => ValueChanged.Invoke(value);
    }
}
