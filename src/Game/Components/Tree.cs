/*
 * Gives each tree a random tint, size and mirroring once per instance id, and while playing sways
 * it by feeding a sine of real time into the material's _Skew. It also runs in edit mode, where
 * _instanceId, saved but hidden in the inspector, marks whether this object was already
 * randomized.
 */
using UnityEngine;
using Game.Classes;

namespace Game.Components
{
    [ExecuteInEditMode]
    public class Tree : MapEntity
    {
        public float scaleAmount = 1.5f;
        public float rndScaleAmount = 0.2f;
        public float rndColorAmount = 0.2f;

        [HideInInspector]
        public int _instanceId;
        SpriteRenderer renderer;
        private Material material;

        // Use this for initialization
        override public void Awake()
        {
            base.Awake();
            this.renderer = GetComponent<SpriteRenderer>();

            // Randomizes when the stored id is unset or differs from the current instance id, then
            // stores the id so later Awakes with a matching id skip this.
            if (_instanceId == 0 || _instanceId != GetInstanceID())
            {
                // With the default 0.2, each color channel falls between 0.8 and 1.
                renderer.color = new Color(Random.Range(1 - rndColorAmount, 1), Random.Range(1 - rndColorAmount, 1),
                    Random.Range(1 - rndColorAmount, 1));
                // The defaults give a uniform scale between 1.4 and 1.6, and half the time x is
                // negated to mirror the sprite.
                Vector3 scale = Vector3.one*Random.Range(scaleAmount - rndScaleAmount/2, scaleAmount + rndScaleAmount/2);
                if (Random.Range(0f, 1f) < 0.5f)
                {
                    scale.x = scale.x * -1;
                }
                transform.localScale = scale;
                _instanceId = GetInstanceID();
            }
            if (Application.isPlaying)
            {
                // renderer.material gives this tree its own material copy, taken only in play
                // mode, so _Skew changes affect only this tree.
                material = renderer.material;
            }
        }

        // Update is called once per frame
        public override void Update()
        {
            if (Application.isPlaying)
            {
                // The skew swings between -0.25 and 0.25 over a period of about 6.28 seconds.
                material.SetFloat("_Skew", Mathf.Sin(Time.realtimeSinceStartup) * 0.25f);
            }
        }
    }
}
