/*
 * Game modes; NONE = 0 is the value an unset field of this type holds.
 */
namespace Game.Classes
{
    public enum eGameMode
    {
        NONE,
        CHALLENGE,
        RELAX,
        SUPERHARD
    }
}
