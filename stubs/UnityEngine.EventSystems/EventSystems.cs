// Stand-in for UnityEngine.EventSystems: EventSystem.current, RaycastAll over the UI under the pointer
// (topmost first), IsPointerOverGameObject, and the click dispatch: a left press over a UI object invokes
// the onClick of its Button, or of its nearest parent's, before the frame's Update calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            foreach (var root in Engine.SceneObjects().Where(o => o.transform.parent == null).Reverse())
                raycastResults.AddRange(Hits(root, eventData.position));
        }

        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }

        // root 以下で point に当たる UI（後に描かれたもの = 上にあるもの が先）
        internal static List<RaycastResult> Hits(GameObject root, Vector2 point)
        {
            var drawn = new List<GameObject>();
            Collect(root, drawn);
            drawn.Reverse();
            return drawn.Where(go => go.transform is RectTransform rt && rt.rect.Contains(point) && IsTarget(go))
                .Select(go => new RaycastResult { gameObject = go }).ToList();
        }

        private static void Collect(GameObject go, List<GameObject> drawn)
        {
            if (!go.activeInHierarchy) return;
            drawn.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, drawn);
        }

        private static bool IsTarget(GameObject go) =>
            go.GetComponents<Graphic>().Any(g => g.enabled && g.raycastTarget) || go.GetComponents<Button>().Any(b => b.enabled);

        internal static void DispatchClick()
        {
            if (current == null || !Input.GetMouseButtonDown(0)) return;
            var results = new List<RaycastResult>();
            current.RaycastAll(new PointerEventData(current) { position = Input.mousePosition }, results);
            if (results.Count == 0) return;
            Button button = results[0].gameObject.GetComponentInParent<Button>();
            // onClick is invoked on the press here; Unity's Button raises onClick when the pointer
            // is released over the same object it was pressed on.
            if (button != null && button.enabled && button.interactable) button.onClick.Invoke();
        }
    }
}
