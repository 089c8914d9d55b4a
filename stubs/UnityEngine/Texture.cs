// Stand-in for UnityEngine.Texture, Texture2D, Sprite, Graphics.CopyTexture and U2D.SpriteAtlas (Unity core).
// A texture knows its size and holds Color32 pixels only once someone writes or reads them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] _pixels;   // allocated on first pixel access

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// Only the size is kept; the format, mip-chain and linear arguments are ignored, whereas
        /// Unity creates the texture with them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
        }

        internal Color32[] Pixels => _pixels ?? (_pixels = new Color32[width * height]);
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != width * height) throw new ArgumentException("Array size must be width * height");
            _pixels = (Color32[])colors.Clone();
        }
        public void Apply() { }
    }

    public static class Graphics
    {
        // Copies a region's pixels (when the source holds any).
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
                                       Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (!(src is Texture2D s) || !(dst is Texture2D t) || s._pixels == null) return;
            if (srcX < 0 || srcY < 0 || srcX + srcWidth > s.width || srcY + srcHeight > s.height || dstX < 0 || dstY < 0 || dstX + srcWidth > t.width || dstY + srcHeight > t.height)
                throw new ArgumentException("Graphics.CopyTexture called with region out of bounds");
            var from = s._pixels;
            var to = t.Pixels;
            for (int y = 0; y < srcHeight; y++)
                Array.Copy(from, (srcY + y) * s.width + srcX, to, (dstY + y) * t.width + dstX, srcWidth);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            if (texture == null) throw new ArgumentException("Texture is null");
            // Only the texture is kept; the rect, pivot, pixelsPerUnit, extrude and mesh type
            // arguments are ignored, whereas a Unity sprite keeps them and reports them through
            // its properties.
            return new Sprite { texture = texture };
        }
    }
}

namespace UnityEngine.U2D
{
    // A sprite atlas asset; nothing packs sprites into it here, so it stays empty.
    public class SpriteAtlas : Object
    {
        readonly List<Sprite> _sprites = new List<Sprite>();

        public bool CanBindTo(Sprite sprite) => sprite != null && _sprites.Contains(sprite);
        // Like Unity, hands out a copy of the packed sprite.
        public Sprite GetSprite(string name)
        {
            var s = _sprites.Find(x => x && x.name == name);
            return s == null ? null : Instantiate(s);
        }
    }
}
