// Stand-in for Unity's UnityEngine.EventSystems (EventSystem, pointer events), the engine is not available here.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public Vector2 position;
        public InputButton button;

        /// <summary>
        /// The event system argument is ignored in this stub; Unity's event data keeps a reference
        /// to it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static List<GameObject> hovered = new List<GameObject>();
        static GameObject pointerOver;
        internal static GameObject selected;

        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[systems.Count - 1] : null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return selected != null ? selected : null; }
        }

        void OnEnable()
        {
            systems.Remove(this);
            systems.Add(this);
        }

        void OnDisable()
        {
            systems.Remove(this);
        }

        void Update()
        {
            // The input module: a press on no UI object clears the selection.
            if (this == current && !IsPointerOverGameObject()
                && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)))
            {
                selected = null;
            }
            var slider = this == current && selected != null ? selected.GetComponent<Slider>() : null;
            int move = Input.GetKeyDown(KeyCode.RightArrow) ? 1 : Input.GetKeyDown(KeyCode.LeftArrow) ? -1 : 0;
            if (slider != null && move != 0 && slider.IsInteractable())
            {
                slider.Move(move);
            }
        }

        public bool IsPointerOverGameObject()
        {
            return Reachable(pointerOver);
        }

        /// <summary>
        /// The list is built from the object set by the last Hover and its active parent Graphics,
        /// ignoring eventData, unlike Unity, which raycasts at the pointer position through the
        /// scene's raycasters.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (!Reachable(pointerOver))
            {
                return;
            }
            raycastResults.Add(new RaycastResult { gameObject = pointerOver });
            for (var t = pointerOver.transform.parent; t != null; t = t.parent)
            {
                var graphic = t.GetComponent<Graphic>();
                if (graphic != null && graphic.isActiveAndEnabled)
                {
                    raycastResults.Add(new RaycastResult { gameObject = t.gameObject });
                }
            }
        }

        // Stand-in only: the pointer moves onto a UI object (null: onto a world object or nothing).
        public static void Hover(GameObject target)
        {
            if (!Reachable(target))
            {
                target = null;
            }
            var chain = new List<GameObject>();
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            var data = NewEventData(0);
            foreach (var go in hovered)
            {
                if (!chain.Contains(go))
                {
                    Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                }
            }
            var old = hovered;
            hovered = chain;
            pointerOver = target;
            foreach (var go in chain)
            {
                if (!old.Contains(go))
                {
                    Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
                }
            }
        }

        // Stand-in only: the pointer moves onto the object and presses and releases the button there.
        public static void Click(GameObject target, int button)
        {
            Hover(target);
            target = pointerOver;
            if (target == null)
            {
                selected = null;
                return;
            }
            var data = NewEventData(button);
            if (HandlerObject<Selectable>(target) != selected)
            {
                selected = null;
            }
            Execute<IPointerDownHandler>(HandlerObject<IPointerDownHandler>(target), h => h.OnPointerDown(data));
            Execute<IPointerUpHandler>(HandlerObject<IPointerUpHandler>(target), h => h.OnPointerUp(data));
            Execute<IPointerClickHandler>(HandlerObject<IPointerClickHandler>(target), h => h.OnPointerClick(data));
        }

        static PointerEventData NewEventData(int button)
        {
            return new PointerEventData(current) { position = Input.mousePosition, button = (PointerEventData.InputButton)button };
        }

        static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            for (var t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                // A group with interactable off blocks the pointer in this stub; in Unity only
                // blocksRaycasts stops raycasts, and interactable just turns off Selectables.
                if (group != null && group.enabled && (!group.blocksRaycasts || !group.interactable))
                {
                    return false;
                }
            }
            return true;
        }

        static bool Live(Component c)
        {
            var behaviour = c as Behaviour;
            return c != null && (behaviour == null || behaviour.isActiveAndEnabled);
        }

        // The object that handles T for a pointer on go: go or its nearest parent with a live handler.
        static GameObject HandlerObject<T>(GameObject go) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                foreach (var c in t.gameObject.GetComponents<Component>())
                {
                    if (c is T && Live(c))
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        static void Execute<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var c in go.GetComponents<Component>())
            {
                var handler = c as T;
                var selectable = c as Selectable;
                if (handler != null && Live(c) && (selectable == null || selectable.IsInteractable()))
                {
                    send(handler);
                }
            }
        }
    }
}
