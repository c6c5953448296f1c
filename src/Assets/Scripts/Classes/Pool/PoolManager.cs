using System;
using System.Collections.Generic;

namespace Game.Classes.Pool
{
    /// <summary>
    /// Keeps one Pooler per pool name. Every lookup uses the instance's GetPoolName(), so a
    /// released or removed instance must report the same name as the original it was created from.
    /// </summary>
    public class PoolManager<T> where T : IPoolable
    {
        /// <summary>
        /// Создает порядок
        /// </summary>
        private Func<T, T> populateFunction;

        /// <summary>
        /// Уничтожает порядок
        /// </summary>
        private Action<T> destroyFunction;

        /// <summary>
        /// Список пулов
        /// </summary>
        private Dictionary<string, Pooler<T>> pools = new Dictionary<string, Pooler<T>>();

        public PoolManager(Func<T, T> populateFunction, Action<T> destroyFunction)
        {
            this.populateFunction = populateFunction;
            this.destroyFunction = destroyFunction;
        }

        /// <summary>
        /// Создать пул из оригинала
        /// </summary>
        /// <param name="instance">Оригинал порядка</param>
        public void Create(T instance)
        {
            var p = new Pooler<T>(instance, populateFunction, destroyFunction);
            // Dictionary.Add throws on a duplicate name, so each pool name can be created only
            // once until Clear.
            this.pools.Add(instance.GetPoolName(), p);
        }

        /// <summary>
        /// Достать порядок по названию
        /// </summary>
        /// <param name="name">Название пула</param>
        public T Fetch(string name)
        {
            // An unknown name throws KeyNotFoundException; check Contains first when the pool may
            // not exist.
            return pools[name].Fetch();
        }

        /// <summary>
        /// Отправить указанный порядок опять в пул
        /// </summary>
        /// <param name="instance">порядок</param>
        public void Release(T instance)
        {
            this.pools[instance.GetPoolName()].Release(instance);
        }

        /// <summary>
        /// Принудительно удалить порядок из пула
        /// </summary>
        /// <param name="instance">Порядок</param>
        public void Remove(T instance)
        {
            this.pools[instance.GetPoolName()].Remove(instance);
        }

        /// <summary>
        /// Проверка наличия пула с указанным именем
        /// </summary>
        /// <param name="name">Имя</param>
        public bool Contains(string name)
        {
            return this.pools.ContainsKey(name);
        }

        /// <summary>
        /// Полностью очищает список пулов
        /// </summary>
        public void Clear()
        {
            // Each pool is emptied before the dictionary so destroyFunction runs for every
            // instance they hold.
            foreach (var key in this.pools.Keys)
            {
                pools[key].Clear();
            }

            pools.Clear();
        }
    }
}
