// Stand-in for TMPro's TMP_Text, TMP_TextInfo, TMP_MeshInfo and TMP_FontAsset (TextMesh Pro package): the text
// and colour of a label, with per-character vertex colours in textInfo (4 per visible character). Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected bool m_enableVertexGradient;
        private Material _sharedMaterial;
        [NonSerialized] private TMP_TextInfo _textInfo;

        public virtual string text
        {
            get => m_text;
            set { if (m_text == value) return; m_text = value; _textInfo = null; }
        }

        public override Color color { get => base.color; set { base.color = value; _textInfo = null; } }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public bool enableVertexGradient { get => m_enableVertexGradient; set => m_enableVertexGradient = value; }
        public virtual Material fontSharedMaterial { get => _sharedMaterial ??= new Material(Shader.Find("TextMeshPro/Distance Field")); set => _sharedMaterial = value; }

        // Rebuilt from the text when it changed: one quad (4 vertices in the text colour) per visible character.
        public TMP_TextInfo textInfo
        {
            get
            {
                if (_textInfo != null) return _textInfo;
                int n = 0;
                foreach (var ch in m_text ?? "") if (!char.IsWhiteSpace(ch)) n++;
                var colors = new Color32[n * 4];
                Color32 c = color;
                for (int i = 0; i < colors.Length; i++) colors[i] = c;
                _textInfo = new TMP_TextInfo { characterCount = (m_text ?? "").Length };
                _textInfo.meshInfo[0].colors32 = colors;
                return _textInfo;
            }
        }

        // The mesh is not rendered here; the vertex data in textInfo stays as the caller left it.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) => _ = textInfo;
    }

    public class TMP_FontAsset : ScriptableObject
    {
        // No glyph atlas is built here, so a font asset holds no cached character data to clear.
        public void ClearFontAssetData(bool setAtlasSizeToZero = false) { }
    }
}
