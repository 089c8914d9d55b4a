// What a scene file holds, written as code: objects, their components and serialized values.
using System;
using System.Collections.Generic;
using System.Reflection;
using Allavex.Framework.Core.DataFiltering;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace VRWARE.Cloud.Example
{
    /// <summary>
    /// Helpers that create GameObjects, components and assets in code, and write serialized fields
    /// by reflection.
    /// </summary>
    internal static class SceneKit
    {
        public static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // worldPositionStays is false, so the new object keeps its default local transform
            // under the parent rather than its world placement.
            if (parent != null) go.transform.SetParent(parent, false);
            // An inactive object also keeps every child created under it later inactive in the
            // hierarchy.
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// A null GameObject throws here on parent.transform; root objects use the Transform
        /// overload with its null default.
        /// </summary>
        public static GameObject Go(string name, GameObject parent, bool active = true) => Go(name, parent.transform, active);

        public static T Add<T>(GameObject parent, string name) where T : Component => Go(name, parent).AddComponent<T>();

        // Sets a serialized field (public or [SerializeField], also of a base class).
        public static T Set<T>(this T target, string field, object value)
        {
            // Type.GetField with NonPublic does not return private fields declared in base
            // classes, so the loop asks each type from the most derived upward. The first type
            // that declares the field wins.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) { info.SetValue(target, value); return target; }
            }
            // Reached only when no type in the chain has an instance field by that name.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static TMP_Text Text(GameObject parent, string name, string text = "")
        {
            var label = Add<TMP_Text>(parent, name);
            label.text = text;
            return label;
        }

        public static Button Button(GameObject parent, string name, string label = null)
        {
            var button = Add<Button>(parent, name);
            // Only null skips the Label; an empty string still adds an empty Label child.
            if (label != null) Text(button.gameObject, "Label", label);
            return button;
        }

        // A GP_JsonFilterSettings asset with one rule.
        public static GP_JsonFilterSettings Filter(string name, SearchMode mode, string key, bool exclude, params string[] values)
        {
            // The rule's values are copied into a new List, so the params array is not kept.
            var item = new JsonFilterItem().Set("_filterName", name).Set("_mode", mode).Set("_key", key).Set("_exclude", exclude)
                .Set("_allowedValues", new List<string>(values));
            var filter = ScriptableObject.CreateInstance<GP_JsonFilterSettings>().Set("_filters", new List<JsonFilterItem> { item });
            // For example, Filter("Launcher", …) names the asset GP_LauncherFilterSettings.
            filter.name = "GP_" + name + "FilterSettings";
            return filter;
        }

        /// <summary>
        /// Every entry comes from the "Launcher" table. Both strings convert implicitly to
        /// TableReference and TableEntryReference.
        /// </summary>
        public static LocalizedString Loc(string entry) => new LocalizedString("Launcher", entry);

        /// <summary>
        /// For example, SceneRef("Update") gives the path Assets/Scenes/Update.unity.
        /// </summary>
        public static SceneReference SceneRef(string name) => new SceneReference().Set("path", $"Assets/Scenes/{name}.unity");
    }
}
