// Stand-in for the engine components and assets of Unity core the UI scripts name: Canvas, CanvasGroup,
// Animator, Gradient, Shader and Material. They hold the values set on them; the UI stand-ins read them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    // No state machine here: it only remembers which triggers are set.
    public class Animator : Behaviour
    {
        readonly HashSet<string> _triggers = new HashSet<string>();
        public void SetTrigger(string name) => _triggers.Add(name);
        public void ResetTrigger(string name) => _triggers.Remove(name);
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Unity's colorKeys and alphaKeys copy arrays in and out; here the array itself is kept,
        /// so editing one that was set or read changes the gradient.
        /// </summary>
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        // Blends linearly between the keys around time.
        public Color Evaluate(float time)
        {
            float Sample(int n, Func<int, float> at, Func<int, float> val)
            {
                if (n == 0) return 1f;
                if (time <= at(0)) return val(0);
                for (int i = 1; i < n; i++)
                    if (time <= at(i)) return Mathf.Lerp(val(i - 1), val(i), Mathf.InverseLerp(at(i - 1), at(i), time));
                return val(n - 1);
            }
            var c = colorKeys ?? new GradientColorKey[0];
            var a = alphaKeys ?? new GradientAlphaKey[0];
            return new Color(Sample(c.Length, i => c[i].time, i => c[i].color.r), Sample(c.Length, i => c[i].time, i => c[i].color.g),
                             Sample(c.Length, i => c[i].time, i => c[i].color.b), Sample(a.Length, i => a[i].time, i => a[i].alpha));
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            // Unity returns null for a name it has no shader for; here every name gives a Shader,
            // the same one each time for that name.
            lock (s_shaders) { if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name }; return s; }
        }
    }

    // Keeps the property values set on it.
    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Material(Shader shader) { name = shader?.name ?? ""; }
        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : new Color(0, 0, 0, 0);
    }
}
