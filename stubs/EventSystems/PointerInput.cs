// Stand-in for the part of Unity's EventSystem and input module that turns mouse input into UI events.
// The host calls these with the object under the pointer; each returns whether some handler got the event.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public static class PointerInput
    {
        static readonly List<GameObject> s_hovered = new List<GameObject>();   // leaf first, then its parents

        static PointerEventData NewData()
        {
            var at = new Vector2(Screen.width / 2f, Screen.height / 2f);
            return new PointerEventData { position = at, pressPosition = at };
        }

        // A raycast reaches an active object unless a parent CanvasGroup does not block raycasts.
        public static bool CanReach(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        static bool Has<T>(GameObject go) => go != null && go.GetComponents<Behaviour>().Any(b => b is T && b.isActiveAndEnabled);

        // Sends to every enabled component of the object that implements T (as ExecuteEvents.Execute).
        static bool Execute<T>(GameObject go, Action<T> call)
        {
            if (!Has<T>(go)) return false;
            foreach (var b in go.GetComponents<Behaviour>())
                if (b is T h && b.isActiveAndEnabled)
                    try { call(h); } catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        // The first object from go up its parents that handles T (as ExecuteEvents.GetEventHandler).
        static GameObject Handler<T>(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent) if (Has<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        // Pointer moves over go: exit for what it left, enter for what it entered, then move to all hovered.
        public static bool Hover(GameObject go, Vector2 delta = default)
        {
            if (!CanReach(go)) return false;
            var chain = new List<GameObject>();
            for (var t = go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            var data = NewData();
            data.delta = delta;
            data.position += delta;
            bool any = false;
            foreach (var old in s_hovered.Where(o => !chain.Contains(o)).ToList()) Execute<IPointerExitHandler>(old, h => h.OnPointerExit(data));
            foreach (var g in chain.Where(o => !s_hovered.Contains(o)).ToList()) any |= Execute<IPointerEnterHandler>(g, h => h.OnPointerEnter(data));
            s_hovered.Clear();
            s_hovered.AddRange(chain);
            foreach (var g in chain) any |= Execute<IPointerMoveHandler>(g, h => h.OnPointerMove(data));
            return any;
        }

        // Press and release on go: down to the first handler up the parents, up to it, click when it is the click handler.
        public static bool Click(GameObject go)
        {
            if (!CanReach(go)) return false;
            var data = NewData();
            var pressed = Handler<IPointerDownHandler>(go) ?? Handler<IPointerClickHandler>(go);
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            var clicked = Handler<IPointerClickHandler>(go);
            return clicked != null && clicked == pressed && Execute<IPointerClickHandler>(clicked, h => h.OnPointerClick(data));
        }

        // Press on go, drag by delta (pixels) and release: begin drag, drag, end drag on the drag handler.
        public static bool Drag(GameObject go, Vector2 delta)
        {
            if (!CanReach(go)) return false;
            var data = NewData();
            var pressed = Handler<IPointerDownHandler>(go);
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            var dragged = Handler<IDragHandler>(go) ?? Handler<IBeginDragHandler>(go);
            Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            data.delta = delta;
            data.position += delta;
            Execute<IDragHandler>(dragged, h => h.OnDrag(data));
            data.delta = Vector2.zero;
            Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            return dragged != null;
        }
    }
}
