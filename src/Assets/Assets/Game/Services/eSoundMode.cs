/*
 * Sound modes with aliases: MODE2 and APPEND equal LOOP (0), and MODE1 and INTERRUPT equal ONE
 * (1).
 */
namespace Game.Services
{
    public enum eSoundMode
    {
        LOOP,
        ONE,
        MODE2 = LOOP,
        MODE1 = ONE,
        APPEND = LOOP,
        INTERRUPT = ONE
    }
}
