/*
 * Marker entity shown and hidden through the CanvasGroup that Awake finds among its children.
 * Taking it from the pool sets alpha to 1, and returning it sets alpha to 0 before the base
 * release runs.
 */
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Classes
{
    public class NpcMarkEntity : Entity
    {
        private Text textMesh;
        private CanvasGroup canvasGroup;

        public override void Awake()
        {
            base.Awake();
            canvasGroup = GetComponentInChildren<CanvasGroup>();
        }

        public void Setup(int resNumber)
        {
        }

        public override void OnPoolFetch()
        {
            base.OnPoolFetch();
            canvasGroup.alpha = 1;
        }

        public override void OnPoolRelease()
        {
            canvasGroup.alpha = 0;
            base.OnPoolRelease();

        }
    }
}
