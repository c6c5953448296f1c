// Stand-in for Unity's Sprite (the engine is not available here).
namespace UnityEngine
{
    public class Sprite : Object
    {
        private Vector2 normalizedPivot;

        public Sprite()
        {
            pixelsPerUnit = 100f;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Vector2 pivot
        {
            get { return Vector2.Scale(normalizedPivot, rect.size); }
        }

        /// <summary>
        /// Spans the whole rect here; Unity takes it from the sprite mesh, which may be tighter.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                return new Bounds(Vector2.Scale(new Vector2(0.5f, 0.5f) - normalizedPivot, size), size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, normalizedPivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }
}
