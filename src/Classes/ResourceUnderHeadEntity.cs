/*
 * Draws a pooled label with a resource icon and count above a target object. Setup fills the text
 * and sprite once, and LateUpdate keeps the label heightOffset above the target every frame. Pool
 * release clears the target and resource, so a reused label stays in place until Setup runs again.
 */
using System;
using UnityEngine;

namespace Game.Classes
{
    public class ResourceUnderHeadEntity : Entity
    {
        private TextMesh textMesh;
        public GameObject target;
        public Resource resource;
        private SpriteRenderer sprite;
        public float heightOffset = 0.1f;

        public override void Awake()
        {
            base.Awake();
            // Setup depends on both components being found here.
            textMesh = GetComponentInChildren<TextMesh>();
            sprite = GetComponentInChildren<SpriteRenderer>();
        }

        public void Setup(GameObject target, Resource resource)
        {
            this.target = target;
            this.resource = resource;
            textMesh.text = resource.Count.ToString();
            // For example, type WOOD loads "Icons/SimpleResources/wood".
            sprite.sprite = Utils.SpriteDatabase.GetSprite("Icons/SimpleResources/" + resource.Type.ToString().ToLower());
            UpdatePosition();
        }

        public override void OnPoolFetch()
        {
            base.OnPoolFetch();
        }

        public override void OnPoolRelease()
        {
            base.OnPoolRelease();
            target = null;
            resource = null;
        }

        public void UpdatePosition()
        {
            if (target != null)
                transform.position = target.transform.position + Vector3.up*heightOffset;
        }

        public void LateUpdate()
        {
            UpdatePosition();
        }
    }
}
