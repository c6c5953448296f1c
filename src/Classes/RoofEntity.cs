/*
 * A roof sprite that is pushed to z -1000 on Awake. Remove fades it out over about one second and
 * then deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Classes
{
    public class RoofEntity : MapEntity
    {
        public bool enableAutoAlign = false;
        private SpriteRenderer sprite;

        public override void Awake()
        {
            base.Awake();
            sprite = GetComponent<SpriteRenderer>();
            isNeedAutoalign = enableAutoAlign;
            var position = transform.position;
            position.z = -1000;
            transform.position = position;
        }

        public void Remove()
        {
            StartCoroutine(_Remove());
        }

        IEnumerator _Remove()
        {
            // Without a SpriteRenderer the object is deactivated at once.
            if (sprite == null)
            {
                gameObject.SetActive(false);
                yield break;
            }
            float t = 1f;
            while (t > 0)
            {
                t -= Time.deltaTime;
                // Alpha drops by the elapsed time each frame, from 1 to 0 in about one second; the
                // RGB is set to white, so any tint is lost.
                sprite.color = new Color(1f, 1f, 1f, t);
                yield return null;
            }
            gameObject.SetActive(false);
        }
    }
}
