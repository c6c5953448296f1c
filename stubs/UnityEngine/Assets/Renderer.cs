// Stand-in for Unity's Renderer, SpriteRenderer, Material, SortingLayer and TextMesh (the engine is not available here).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public bool HasProperty(string name)
        {
            // True only for floats already set with SetFloat, whereas Unity checks the shader's
            // properties.
            return floats.ContainsKey(name);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float v;
            return floats.TryGetValue(name, out v) ? v : 0f;
        }

        // The floats set, as the material's inspector shows them (the stand-in player's dump).
        public override string ToString()
        {
            return "{" + string.Join(", ", floats.Select(f => f.Key + "=" + f.Value.ToString(CultureInfo.InvariantCulture)).ToArray()) + "}";
        }
    }

    public struct SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            int i = names.IndexOf(name);
            if (i < 0)
            {
                names.Add(name);
                i = names.Count - 1;
            }
            return i;
        }

        public static string IDToName(int id)
        {
            return id >= 0 && id < names.Count ? names[id] : "";
        }
    }

    public class Renderer : Component
    {
        private Material mat;

        public bool enabled = true;
        public int sortingOrder;
        public int sortingLayerID;

        public Material material
        {
            get { return mat ?? (mat = new Material()); }
            set { mat = value; }
        }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }

        public virtual Bounds bounds
        {
            // A zero-size box at the object's position, whereas Unity gives the world-space box of
            // what the renderer draws.
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                {
                    return base.bounds;
                }
                Bounds b = sprite.bounds;
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
            }
        }
    }

    public class TextMesh : Component
    {
        public string text;
    }
}
