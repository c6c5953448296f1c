// Stand-in for Unity's UI controls (Selectable, Button, Toggle, Slider, Scrollbar, InputField), the engine is not available here.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite highlightedSprite;
        public Sprite pressedSprite;
        public Sprite disabledSprite;
    }

    public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        Image targetImage;

        public bool interactable = true;
        public SpriteState spriteState;

        /// <summary>
        /// Without an image set, this stub falls back to the object's own Image component; Unity's
        /// Selectable returns its target graphic as an Image, or null if that graphic is not one.
        /// </summary>
        public Image image
        {
            get { return targetImage != null ? targetImage : GetComponent<Image>(); }
            set { targetImage = value; }
        }

        protected virtual void Awake()
        {
        }

        internal bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem.selected = gameObject;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
            {
                EventSystem.selected = gameObject;
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool on;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float current;

        public float minValue = 0f;
        public float maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();

        // The input module's move event (arrow keys) on the selected slider.
        internal void Move(int direction)
        {
            value += direction * (wholeNumbers ? 1f : (maxValue - minValue) * 0.1f);
        }

        public float value
        {
            get { return current; }
            set
            {
                // Unity's Slider also rounds the clamped value when wholeNumbers is set; this stub
                // only clamps, so a whole-number slider can hold fractions.
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (current != v)
                {
                    current = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public class Scrollbar : Selectable
    {
        float current;
        float handleSize = 0.2f;

        /// <summary>
        /// Unity's Scrollbar raises onValueChanged when its value changes; this stub has no such
        /// event and only clamps the value to 0..1.
        /// </summary>
        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp01(value); }
        }

        public float size
        {
            get { return handleSize; }
            set { handleSize = Mathf.Clamp01(value); }
        }
    }

    public class InputField : Selectable
    {
        string content = "";

        public string text
        {
            get { return content; }
            set { content = value ?? ""; }
        }
    }
}
