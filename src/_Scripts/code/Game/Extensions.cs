/*
 * Extension helpers for Unity objects: a one-second sweep of shader highlight properties on child
 * sprites, removal of one element from an array, entry-point lookups that fall back when no
 * MapEntity is present, and bulk enabling of child renderers.
 */
using Game.Classes;
using UnityEngine;
using System.Collections;
using System;

namespace Game
{
    public static class Extensions
    {
        public static void AnimateShaderHighlight(this MonoBehaviour self)
        {
            var sprites = self.gameObject.GetComponentsInChildren<SpriteRenderer>();
            var materials = new Material[sprites.Length];
            for (var i = 0; i < materials.Length; i++)
            {
                // Reading .material gives each renderer its own material instance, so the sweep
                // affects only this object.
                materials[i] = sprites[i].material;
            }
            self.StartCoroutine(_AnimateShaderHighlight(materials));
        }

        public static IEnumerator _AnimateShaderHighlight(Material[] materials)
        {
            // Waits one frame before the first change.
            yield return null;
            var timeout = 1f;
            var maxTimeout = 1f;
            while (timeout > 0f)
            {
                // progress goes from 0 to 1 over about a second. At 0.25, visibility is 0.5, U is
                // -0.05 and V is -0.25; visibility peaks at 1 when progress is 0.5.
                var progress = (1 - timeout / maxTimeout);
                for (var i = 0; i < materials.Length; i++)
                {
                    // Materials without _HighlightTexture are left alone.
                    if (materials[i].HasProperty("_HighlightTexture"))
                    {
                        materials[i].SetFloat("_HighlightVisibility", (1 - Mathf.Abs(progress - .5f) * 2f));
                        materials[i].SetFloat("_HighlightU", -progress * 0.2f);
                        materials[i].SetFloat("_HighlightV", progress - .5f);
                    }
                }
                timeout -= Time.deltaTime;
                yield return null;
            }
        }

        public static T[] RemoveFromArray<T>(this T[] original, T itemToRemove)
        {
            var index = Array.IndexOf(original, itemToRemove); //index
            // Only the first match is removed. With no match the same array instance comes back;
            // otherwise a new, shorter array is returned.
            if (index == -1) return original;

            var originalList = new System.Collections.Generic.List<T>(original);
            originalList.RemoveAt(index); //remove the item

            return originalList.ToArray();
        }

        public static Vector3 GetEntryPoint(this GameObject gameObject, int idx)
        {
            var mapEntity = gameObject.GetComponent<MapEntity>();
            if (mapEntity != null)
            {
                return mapEntity.GetEntryPoint(idx);
            }
            // Without a MapEntity, the object's own position is the entry point for any idx.
            return gameObject.transform.position;
        }

        public static bool HaveEntryPoint(this GameObject gameObject, int idx)
        {
            var mapEntity = gameObject.GetComponent<MapEntity>();
            if (mapEntity != null)
            {
                return mapEntity.HaveEntryPoint(idx);
            }
            return false;
        }

        public static void ToggleComponents<T>(this GameObject gameObject, bool flag) where T : Renderer
        {
            T[] gameComponent = gameObject.GetComponentsInChildren<T>();
            foreach (T gameComponentItem in gameComponent)
            {
                gameComponentItem.enabled = flag;
            }
        }
    }
}
