// Stand-in for uPalette's PaletteStore, Palette<T>, Theme and entry ids (uPalette package).
// The store holds a colour and a gradient palette; each palette has themes and entries with one value per theme.
// The host fills it: AddTheme(id, name) (the first theme becomes active), SetValue(entryId, themeId, value), SetActiveTheme(id).
using System;
using System.Collections.Generic;
using UnityEngine;
using uPalette.Runtime.Foundation.TinyRx.ObservableProperty;

namespace uPalette.Runtime.Core
{
    public sealed class PaletteStore
    {
        private static PaletteStore _instance;
        public static PaletteStore Instance => _instance ??= new PaletteStore();

        public Palette<Color> ColorPalette { get; } = new Palette<Color>();
        public Palette<Gradient> GradientPalette { get; } = new Palette<Gradient>();
    }

    public sealed class Theme
    {
        public Theme(string id) { Id = id; }
        public string Id { get; }
    }

    public sealed class Palette<T>
    {
        private readonly Dictionary<string, Theme> _themes = new Dictionary<string, Theme>();
        private readonly Dictionary<string, Dictionary<string, T>> _values = new Dictionary<string, Dictionary<string, T>>();
        private readonly Dictionary<string, ObservableProperty<T>> _activeValues = new Dictionary<string, ObservableProperty<T>>();
        private readonly ObservableProperty<Theme> _activeTheme = new ObservableProperty<Theme>(null);

        public IReadOnlyObservableProperty<Theme> ActiveTheme => _activeTheme;

        public Theme AddTheme(string id, string name)
        {
            var theme = new Theme(id);
            _themes.Add(id, theme);
            if (_activeTheme.Value == null) SetActiveTheme(id);
            return theme;
        }

        // Switches the active theme; subscribers of ActiveTheme and of every active value are told.
        public void SetActiveTheme(string themeId)
        {
            if (!_themes.TryGetValue(themeId, out var theme)) throw new KeyNotFoundException($"uPalette theme '{themeId}' does not exist.");
            _activeTheme.Value = theme;
            foreach (var pair in _activeValues) pair.Value.Value = ValueOf(pair.Key);
        }

        // Sets an entry's value for one theme, creating the entry on first use.
        public void SetValue(string entryId, string themeId, T value)
        {
            if (!_themes.ContainsKey(themeId)) throw new KeyNotFoundException($"uPalette theme '{themeId}' does not exist.");
            if (!_values.TryGetValue(entryId, out var perTheme)) _values[entryId] = perTheme = new Dictionary<string, T>();
            perTheme[themeId] = value;
            if (_activeValues.TryGetValue(entryId, out var active)) active.Value = ValueOf(entryId);
        }

        // The entry's value in the active theme; it changes with the theme.
        public IReadOnlyObservableProperty<T> GetActiveValue(string entryId)
        {
            if (!ContainsEntry(entryId)) throw new KeyNotFoundException($"uPalette entry '{entryId}' does not exist.");
            if (!_activeValues.TryGetValue(entryId, out var active)) _activeValues[entryId] = active = new ObservableProperty<T>(ValueOf(entryId));
            return active;
        }

        internal bool ContainsEntry(string entryId) => entryId != null && _values.ContainsKey(entryId);

        private T ValueOf(string entryId)
            => _activeTheme.Value != null && _values[entryId].TryGetValue(_activeTheme.Value.Id, out var value) ? value : default;
    }

    // Serialized reference to a palette entry by its id (uPalette.Generated's ToEntryId gives the ids).
    [Serializable]
    public abstract class EntryId
    {
        public string Value;
    }

    [Serializable]
    public sealed class ColorEntryId : EntryId
    {
        public ColorEntryId() { }
        public ColorEntryId(string value) => Value = value;
    }

    [Serializable]
    public sealed class GradientEntryId : EntryId
    {
        public GradientEntryId() { }
    }
}
