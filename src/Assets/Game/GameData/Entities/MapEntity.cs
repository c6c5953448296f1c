/*
 * Base class for objects placed on the map. At play time it removes any "hint" child and caches
 * the sprite and particle renderers of its children. In each LateUpdate it rewrites its z from its
 * y and a virtual sorting layer. It also offers empty input hooks for subclasses, plus entry
 * points stored as offsets from the object's position.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Components;
using UnityEngine;
using UniRx;
using Game.Services;
using uFrame.Kernel;

namespace Game
{
    public class MapEntity : Entity
    {
        /// <summary>
        /// Depth gap between adjacent virtual layers. Two objects on neighbouring layers keep their
        /// layer order in z only while their y values differ by less than 20.
        /// </summary>
        private const float c_layer_size = 20f;

        private IEnumerator hintEnumerator = null;
        protected SpriteRenderer[] spriteRenderers;
        protected ParticleSystemRenderer[] particleSystemRenderers;

        [HideInInspector]
        [SerializeField]
        public Vector3[] enterPoints = new Vector3[3];

        protected bool isNeedAutoalign = true;

        /// <summary>
        /// The numeric values matter: DEFAULT is 3, and SetupZ multiplies the value by
        /// c_layer_size.
        /// </summary>
        public enum eVirtualSortingLayer
        {
            DEFAULT_MINUS_3,
            DEFAULT_MINUS_2,
            DEFAULT_MINUS_1,

            DEFAULT,

            DEFAULT_PLUS_1,
            DEFAULT_PLUS_2,
            DEFAULT_PLUS_3
        }
        public eVirtualSortingLayer sortingLayer = eVirtualSortingLayer.DEFAULT;


        public override void Awake()
        {
            if (Application.isPlaying)
            {
                if (transform.FindChild("hint") != null)
                    Destroy(transform.FindChild("hint").gameObject);

                base.Awake();
                spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
                particleSystemRenderers = GetComponentsInChildren<ParticleSystemRenderer>();
                
            }
           

        }

        public void LateUpdate()
        {
            if (isNeedAutoalign && Application.isPlaying)
            {
                SetupZ();
            }
        }

        public void SetMapLayer(int layer)
        {
            sortingLayer = (eVirtualSortingLayer)layer;
        }

        public void SetupZ()
        {
            Vector3 pos = transform.position;
            // Example: y = 5 on DEFAULT (3) gives z = 5 - 60 = -55, while on DEFAULT_PLUS_1 (4) it
            // gives -75.
            pos.z = pos.y - (float)sortingLayer * c_layer_size;
            transform.position = pos;
        }

        public virtual void OnInputEnter()
        {

        }

        public virtual void OnInputExit()
        {

        }

        public virtual void OnInputDown()
        {

        }

        public virtual void OnInputDownAlternate()
        {

        }

        public virtual Vector3 GetPosition()
        {
            return transform.position;
        }

        public virtual GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector3 GetEntryPoint(int idx)
        {
            // An out-of-range index falls back to the first entry point, or to the object's own
            // position when none is stored.
            if (idx < enterPoints.Length)
            {
                return enterPoints[idx] + transform.position;
            }
            if (enterPoints.Length > 0)
            {
                return enterPoints[0] + transform.position;
            }
            return transform.position;
        }

        public bool HaveEntryPoint(int idx)
        {
            // A zero offset counts as no entry point, so a point placed exactly on the object's
            // origin is treated as absent.
            return idx > -1 && idx < enterPoints.Length && enterPoints[idx] != Vector3.zero;
        }
    }
}
