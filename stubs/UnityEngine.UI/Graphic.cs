// Stand-in for Unity's UnityEngine.UI graphics (engine stand-in, no renderer): Graphic, MaskableGraphic, Image and
// GraphicRaycaster keep the values set on them (colour, material, sprite, fill); raycastTarget feeds EventSystem.RaycastAll.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Material assignedMaterial;

        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // Never null: without an assigned material a graphic has its own default one.
        public virtual Material material
        {
            get => assignedMaterial ?? (assignedMaterial = new Material(Shader.Find("UI/Default")));
            set => assignedMaterial = value;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
