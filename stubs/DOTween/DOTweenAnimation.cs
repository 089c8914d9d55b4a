// Stand-in for DOTween Pro's DOTweenAnimation component: one tween set up by its serialized settings on its own
// GameObject (transform, or the CanvasGroup / Graphic there for Fade and Color), created at Awake, played at Start
// when autoPlay is on, and controlled by id through DORestartById / DOPause like DOTween's (target = the GameObject).
using System;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public enum DOTweenAnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade }
}

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public string id = "";
        public DOTweenAnimationType animationType = DOTweenAnimationType.None;
        public float duration = 1f;
        public float delay;
        public bool autoPlay = true;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor = Color.white;

        [NonSerialized] private Tween _tween;

        private void Awake() => CreateTween();

        private void Start() { if (autoPlay && _tween != null) _tween.Restart(); }

        private void OnDestroy() => _tween?.KillNow();

        void CreateTween()
        {
            var tf = transform;
            var group = GetComponent<CanvasGroup>();
            var graphic = GetComponent<Graphic>();
            Func<Action<float>> startup;
            switch (animationType)
            {
                case DOTweenAnimationType.Move: startup = () => { var a = tf.position; return k => tf.position = Vector3.LerpUnclamped(a, endValueV3, k); }; break;
                case DOTweenAnimationType.LocalMove: startup = () => { var a = tf.localPosition; return k => tf.localPosition = Vector3.LerpUnclamped(a, endValueV3, k); }; break;
                case DOTweenAnimationType.Rotate: startup = () => { var a = tf.eulerAngles; return k => tf.eulerAngles = Vector3.LerpUnclamped(a, endValueV3, k); }; break;
                case DOTweenAnimationType.LocalRotate: startup = () => { var a = tf.localEulerAngles; return k => tf.localEulerAngles = Vector3.LerpUnclamped(a, endValueV3, k); }; break;
                case DOTweenAnimationType.Scale: startup = () => { var a = tf.localScale; return k => tf.localScale = Vector3.LerpUnclamped(a, endValueV3, k); }; break;
                case DOTweenAnimationType.Color when graphic != null:
                    startup = () => { var a = graphic.color; return k => graphic.color = Color.LerpUnclamped(a, endValueColor, k); }; break;
                case DOTweenAnimationType.Fade when group != null:
                    startup = () => { var a = group.alpha; return k => group.alpha = Mathf.LerpUnclamped(a, endValueFloat, k); }; break;
                case DOTweenAnimationType.Fade when graphic != null:
                    startup = () => { var a = graphic.color.a; return k => { var c = graphic.color; c.a = Mathf.LerpUnclamped(a, endValueFloat, k); graphic.color = c; }; }; break;
                // Any other target leaves no tween. DOTween Pro also colours and fades a
                // SpriteRenderer or another renderer.
                default: return;
            }
            // Kept after completing so that it can be restarted; paused until played.
            _tween = new Tweener(duration, startup, gameObject) { id = id, delay = delay, autoKill = false, playing = false };
        }

        // Restarts the tweens of this GameObject that have the id.
        public void DORestartById(string id)
        {
            foreach (var t in DOTween.Tweens.Where(t => ReferenceEquals(t.target, gameObject) && Equals(t.id, id))) t.Restart();
        }

        // Pauses every tween of this GameObject.
        public void DOPause()
        {
            foreach (var t in DOTween.Tweens.Where(t => ReferenceEquals(t.target, gameObject))) t.playing = false;
        }
    }
}
