// Stand-in for Unity's UnityEngine.EventSystems (engine stand-in, no renderer): UIBehaviour, EventSystem, pointer data and
// raycast results, and the input module and raycaster bases. The canvas is screen space: a UI object's transform.position
// is in screen pixels, and RaycastAll hits the graphics whose rectangle (centred there, sizeDelta x lossyScale) holds the pointer.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class StandaloneInputModule : BaseInputModule
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        // Sorting layers in drawing order (the game's project settings: Default below Foreground).
        private static readonly string[] SortingLayers = { "Default", "Foreground" };

        static EventSystem()
        {
            Engine.Resetting += () => current = null;
        }

        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        // Every active, enabled raycast-target Graphic under a Canvas whose screen rectangle holds the pointer, topmost
        // first: higher sorting layer (from the nearest Canvas with overrideSorting) first, then later in hierarchy order.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(GameObject gameObject, int layer, int order)>();
            int order = 0;
            foreach (GameObject root in new List<GameObject>(Engine.Objects))
            {
                if (!root || root.transform.parent != null || !root.activeInHierarchy)
                {
                    continue;
                }
                foreach (Graphic graphic in root.GetComponentsInChildren<Graphic>())
                {
                    order++;
                    if (Hits(graphic, eventData.position, out int layer))
                    {
                        hits.Add((graphic.gameObject, layer, order));
                    }
                }
            }
            hits.Sort((a, b) => a.layer != b.layer ? b.layer.CompareTo(a.layer) : b.order.CompareTo(a.order));
            foreach (var hit in hits)
            {
                raycastResults.Add(new RaycastResult { gameObject = hit.gameObject });
            }
        }

        private static bool Hits(Graphic graphic, Vector2 point, out int layer)
        {
            layer = 0;
            RectTransform rt = graphic.rectTransform;
            if (!graphic.raycastTarget || !graphic.IsActive() || rt == null)
            {
                return false;
            }
            bool underCanvas = false;
            bool sortingFound = false;
            for (Transform t = rt; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts)
                {
                    return false;
                }
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    underCanvas = true;
                    if (!sortingFound && canvas.enabled && canvas.overrideSorting)
                    {
                        sortingFound = true;
                        layer = System.Math.Max(0, System.Array.IndexOf(SortingLayers, canvas.sortingLayerName));
                    }
                }
            }
            Vector3 scale = rt.lossyScale;
            Vector2 size = new Vector2(System.Math.Abs(rt.sizeDelta.x * scale.x), System.Math.Abs(rt.sizeDelta.y * scale.y));
            Vector3 centre = rt.position;
            return underCanvas && new Rect(centre.x - size.x / 2f, centre.y - size.y / 2f, size.x, size.y).Contains(point);
        }
    }
}
