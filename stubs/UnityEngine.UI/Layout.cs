// Stand-in for UnityEngine.UI.LayoutElement, CanvasScaler, ScrollRect and AspectRatioFitter (Unity UI package):
// the settings the launcher reads or writes. No layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
    }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] protected float m_ScaleFactor = 1;
        // Constant pixel size mode: the factor goes to the Canvas on the same object.
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set { m_ScaleFactor = Mathf.Max(0.01f, value); var c = GetComponent<Canvas>(); if (c != null) c.scaleFactor = m_ScaleFactor; }
        }
    }

    public class ScrollRect : UIBehaviour { }

    public class AspectRatioFitter : UIBehaviour { }
}
