/*
 * Marks an item as selected by showing or hiding its Selected image; with no image assigned,
 * Select does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Classes;
using Game.Services;

namespace Game.Components
{
    public class UiExtrasToggleSelect : MonoBehaviour
    {
        public Image Selected;

        public void Select(bool value)
        {
            if (Selected != null)
                Selected.gameObject.SetActive(value);
        }
    }
}
