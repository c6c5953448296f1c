/*
 * Two input types with fixed values: NORMAL = 0, which is the default, and ALTERNATE = 1.
 */
namespace Game.Services
{
    public enum eInputType
    {
        NORMAL = 0,
        ALTERNATE = 1
    }
}
