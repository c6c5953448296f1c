/*
 * Nine spell kinds, numbered in order from RUN_FAST = 0 to BONUS_WORKER = 8.
 */
namespace Game.Services
{
    public enum eSpellType
    {
        RUN_FAST,
        WORK_FAST,
        FREEZE_TIME,
        PAUSE_TIME,
        FAST_RESOURCES_OUTPUT,
        GET_RESOURCES_SMALL,
        GET_RESOURCES_BIG,
        BAG_BONUS,
        BONUS_WORKER
    }
}
