/*
 * A Slider that, after the normal pointer-up handling, invokes the optional OnPointerUpCallback
 * event, so listeners can act once the pointer is released.
 */
using Game.Classes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace Game.Components
{
    public class SoundSlider : Slider
    {
        public UnityEvent OnPointerUpCallback;
        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            
            if (OnPointerUpCallback != null)
            {
                OnPointerUpCallback.Invoke();
            }
        }
    }
    }
