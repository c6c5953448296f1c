// Stand-in for Unity's Camera and 2D physics queries (the engine is not available here).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>
        /// When no active camera is tagged MainCamera, this stub returns the first active camera it
        /// finds, unlike Unity, which returns null.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in Player.components)
                {
                    var cam = c as Camera;
                    if (cam == null || !cam.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (cam.m_GameObject.tag == "MainCamera")
                    {
                        return cam;
                    }
                    first = first ?? cam;
                }
                return first;
            }
        }

        float UnitsPerPixel
        {
            get { return 2f * orthographicSize / Screen.height; }
        }

        /// <summary>
        /// Only orthographic projection is modelled, scaled from orthographicSize and
        /// Screen.height; Unity also handles perspective cameras.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width * 0.5f) * UnitsPerPixel, c.y + (position.y - Screen.height * 0.5f) * UnitsPerPixel, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3((position.x - c.x) / UnitsPerPixel + Screen.width * 0.5f, (position.y - c.y) / UnitsPerPixel + Screen.height * 0.5f, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); }
        }

        internal virtual bool OverlapPoint(Vector2 point)
        {
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
            }
        }

        internal override bool OverlapPoint(Vector2 point)
        {
            var p = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Mathf.Abs(p.x - offset.x) <= size.x * 0.5f && Mathf.Abs(p.y - offset.y) <= size.y * 0.5f;
        }
    }

    public struct RaycastHit2D
    {
        readonly Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider)
        {
            m_Collider = collider;
        }

        public Collider2D collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider != null;
        }
    }

    public static class Physics2D
    {
        // A point query at origin (the game casts with a zero direction): the frontmost enabled collider there.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            Collider2D best = null;
            int bestOrder = int.MinValue;
            foreach (var c in Player.components)
            {
                var col = c as Collider2D;
                if (col == null || !col.isActiveAndEnabled || !col.OverlapPoint(origin))
                {
                    continue;
                }
                var sr = col.GetComponent<SpriteRenderer>();
                int order = sr != null ? sr.sortingOrder : int.MinValue;
                if (best == null || order >= bestOrder)
                {
                    best = col;
                    bestOrder = order;
                }
            }
            return new RaycastHit2D(best);
        }
    }
}
