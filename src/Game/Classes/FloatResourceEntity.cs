/*
 * Pooled UI popup that shows a resource icon and a count. CanvasGroup alpha keeps it invisible
 * except between OnPoolFetch and OnPoolRelease, and Setup fills it from the resource's count and
 * type.
 */
using Game.Services;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Classes
{
    public class FloatResourceEntity : Entity
    {
        private Text textMesh;
        private Image sprite;
        private CanvasGroup canvasGroup; 

        public override void Awake()
        {
            base.Awake();
            textMesh = GetComponentInChildren<Text>();
            // Expects a child named "Image" that holds the icon.
            sprite = transform.FindChild("Image").GetComponentInChildren<Image>();
            canvasGroup = GetComponent<CanvasGroup>();

            canvasGroup.alpha = 0;
        }

        public void Setup(Resource resource)
        {
            textMesh.text = resource.Count.ToString();
            // The sprite path ends with the resource type name in lowercase.
            sprite.sprite = Game.Utils.SpriteDatabase.GetSprite("Icons/SimpleResources/" + resource.Type.ToString().ToLower());
        }

        public override void OnPoolFetch()
        {
            base.OnPoolFetch();
            canvasGroup.alpha = 1;
        }

        public override void OnPoolRelease()
        {
            base.OnPoolRelease();
            canvasGroup.alpha = 0;
        }
    }
}
