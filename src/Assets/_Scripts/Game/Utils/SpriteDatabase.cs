/*
 * Loads sprites from Resources by path and caches them. The first sprite in the asset is
 * preferred; otherwise a texture is wrapped into a sprite with a centered pivot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Utils
{
    public static class SpriteDatabase
    {
        private static Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();
        public static Sprite GetSprite(string path)
        {
            if (cache.ContainsKey(path))
            {
                return cache[path];
            }

            Sprite[] _sprites = Resources.LoadAll<Sprite>(path);
            if (_sprites.Length > 0)
            {
                cache.Add(path, _sprites[0]);
                return _sprites[0];
            }

            Texture2D _texture = Resources.Load(path) as Texture2D;
            Sprite result = null;

            if (_texture != null)
                result = Sprite.Create(_texture, new Rect(0, 0, _texture.width, _texture.height), Vector2.one * 0.5f);

            // Null results are cached too, so a missing path is not loaded again.
            cache.Add(path, result);


            return result;
        }
    }
}
