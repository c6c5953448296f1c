/*
 * Projects P onto the infinite line through A and B. Because t is not clamped, the point can lie
 * outside AB. For A(0,0), B(2,0) and P(3,5), t is 1.5 and the result is (3,0).
 */
using UnityEngine;

namespace Game.Utils
{
    public static class Geometry
    {
        public static Vector2 GetClosestPoint(Vector2 A, Vector2 B, Vector2 P)
        {
            Vector2 ap = new Vector2(P.x - A.x, P.y - A.y);
            Vector2 ab = new Vector2(B.x - A.x, B.y - A.y);
            float sqrab = Mathf.Pow(ab.x, 2) + Mathf.Pow(ab.y, 2);
            float mul = ap.x * ab.x + ap.y * ab.y;
            float t = mul / sqrab;

            return new Vector2(A.x + ab.x * t, A.y + ab.y * t);
        }
    }
}
