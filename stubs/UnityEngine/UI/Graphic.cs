// Stands in for the Unity engine: Graphic, the base of the UI components that would be drawn; it keeps its values and draws nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        internal static readonly List<Graphic> s_Active = new List<Graphic>();

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; SetVerticesDirty(); } }

        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        static Material s_DefaultUI;

        public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material { name = "Default UI Material" }); } }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; SetMaterialDirty(); } }

        public virtual Texture mainTexture { get { return material == null ? null : material.mainTexture; } }

        public RectTransform rectTransform { get { return transform as RectTransform ?? gameObject.AddComponent<RectTransform>(); } }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Active.Add(this);
        }

        protected override void OnDisable()
        {
            s_Active.Remove(this);
            base.OnDisable();
        }

        // Nothing is drawn here, so a dirty graphic needs no rebuild.
        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }

        public virtual void SetVerticesDirty() { }

        public virtual void SetMaterialDirty() { }


        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        // The mesh is built as in Unity, and then nothing draws it.
        protected virtual void UpdateGeometry() { OnPopulateMesh(new VertexHelper()); }

        protected virtual void UpdateMaterial() { }

        // A pointer hits the graphic unless a CanvasGroup above it blocks raycasts.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }


    }
}
