/*
 * Contract for an object drawn with an outline hint: its size class, where None = 0 is the
 * default, a scale, a position, and whether the outline is available.
 */
using UnityEngine;

namespace Game.Classes
{
    public enum eHintType
    {
        None,
        SMALL,
        MEDIUM,
        BIG
    }

    public interface IOutlineHintable
    {
        eHintType GetHintType();
        float GetHintScale();
        Vector3 GetOutlineHintPosition();
        bool IsOutlineAvailable();
    }
}
