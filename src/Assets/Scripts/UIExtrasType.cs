/*
 * Four extras categories, from ConceptArt = 0 to Other = 3.
 */
namespace Game.Components
{
    public enum UIExtrasType
    {
        ConceptArt,
        Wallpapers,
        Music,
        Other
    }
}
