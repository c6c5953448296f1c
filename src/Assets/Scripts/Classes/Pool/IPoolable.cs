/*
 * Contract for pooled objects: a pool name and hooks for fetch and release.
 */
namespace Game.Classes.Pool
{
    public interface IPoolable
    {
        string GetPoolName();
        void OnPoolFetch();
        void OnPoolRelease();
    }
}
