// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image and RawImage (Unity UI package): colour, sprite and
// texture; CrossFadeColor/CrossFadeAlpha fade the renderer tint over time on the player loop. Nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }

        // The CanvasRenderer tint that cross-fades change (multiplied with color when drawn).
        [NonSerialized] Color _tint = Color.white, _fadeFrom, _fadeTo;
        [NonSerialized] float _fadeTime, _fadeDuration;
        [NonSerialized] bool _fadeUnscaled, _fading;

        /// <summary>
        /// Unlike Unity, which stops any running fade and returns when the target already equals
        /// the current tint, this stub starts a new fade toward the same colour.
        /// </summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha) targetColor.a = _tint.a;
            StartFade(targetColor, duration, ignoreTimeScale);
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = _tint;
            c.a = alpha;
            StartFade(c, duration, ignoreTimeScale);
        }

        void StartFade(Color target, float duration, bool unscaled)
        {
            if (duration <= 0f || !isActiveAndEnabled) { _tint = target; StopFade(); return; }
            _fadeFrom = _tint; _fadeTo = target; _fadeTime = 0f; _fadeDuration = duration; _fadeUnscaled = unscaled;
            if (!_fading) PlayerLoopHost.Update += StepFade;
            _fading = true;
        }

        void StepFade()
        {
            if (this == null) { StopFade(); return; }
            _fadeTime += _fadeUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            float k = Mathf.Clamp01(_fadeTime / _fadeDuration);
            _tint = Color.Lerp(_fadeFrom, _fadeTo, k);
            if (k >= 1f) StopFade();
        }

        void StopFade()
        {
            if (_fading) PlayerLoopHost.Update -= StepFade;
            _fading = false;
        }

        protected override void OnDisable() { StopFade(); base.OnDisable(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}
