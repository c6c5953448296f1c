/*
 * Event payload naming a changed resource type, which may be null, and a count.
 */
namespace Game
{
    public class EventResourcesChanged
    {
        public Resource.eType? Type;
        public int Count;
    }
}
