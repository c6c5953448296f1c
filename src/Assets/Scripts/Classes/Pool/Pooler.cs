using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Classes.Pool
{
    /// <summary>
    /// Slots below currentIndex are handed out and slots from currentIndex up are ready. Release
    /// puts the returned instance at currentIndex - 1, so the next Fetch hands it out first.
    /// </summary>
    public class Pooler<T> where T: IPoolable
    {
        /// <summary>
        /// Оригинальный порядок
        /// </summary>
        private T originalInstance;
        /// <summary>
        /// Список порядков
        /// </summary>
        private T[] container;
        /// <summary>
        /// Текущий индекс в списке
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Создает порядок
        /// </summary>
        private Func<T, T> populateFunction;
        /// <summary>
        /// Уничтожает порядок
        /// </summary>
        private Action<T> destroyFunction;

        public Pooler(T originalInstance, Func<T, T> populateFunction, Action<T> destroyFunction)
        {
            this.container = new T[0];
            this.originalInstance = originalInstance;
            this.populateFunction = populateFunction;
            this.destroyFunction = destroyFunction;
        }

        /// <summary>
        /// Предварительно заполнить пул указанным количеством порядков
        /// </summary>
        /// <param name="count">Кол-во порядков</param>
        public void Warmup(int count)
        {
            // Only grows the pool. A count at or below the current size does nothing, and the new
            // items are ready rather than out.
            while (this.container.Length < count)
            {
                this.Populate();
            }
        }

        /// <summary>
        /// Достать порядок из пула
        /// </summary>
        /// <returns>Один из порядков</returns>
        public T Fetch()
        {

                // When every item is out, one more is created. The pool size therefore equals the
                // peak number of items out at once.
                if (currentIndex == container.Length)
                    this.Populate();

                T cargo = this.container[currentIndex];

                if (cargo != null)
                {
                    cargo.OnPoolFetch();
                }

                this.currentIndex++;

                return this.container[this.currentIndex - 1];

        }

        /// <summary>
        /// Отправить указанный порядок опять в пул
        /// </summary>
        /// <param name="instance">порядок</param>
        public void Release(T instance)
        {
            instance.OnPoolRelease();

            // With nothing out, OnPoolRelease still runs but the instance is not stored.
            if (this.currentIndex > 0 && this.container.Length >= currentIndex - 1)
            {
                this.container[currentIndex - 1] = instance;
                this.currentIndex--;
            }
        }

        /// <summary>
        /// Принудительно удалить порядок из пула
        /// </summary>
        /// <param name="instance">Порядок</param>
        public void Remove(T instance)
        {
            if (this.container.Length > 0)
            {
                // Drops the first matching entry, then counts every remaining item as out.
                // destroyFunction runs whether or not the instance was found.
                var containerList = this.container.ToList();
                containerList.Remove(instance);
                this.container = containerList.ToArray();
                this.currentIndex = this.container.Length;
                this.destroyFunction.Invoke(instance);
            }
        }

        /// <summary>
        /// Создать порядок, добавить в пул и сразу отправить в него (готово к выдачеи)
        /// </summary>
        private void Populate()
        {
            Array.Resize(ref this.container, this.container.Length + 1);
            this.container[this.container.Length - 1] = this.populateFunction.Invoke(this.originalInstance);
            // A new item starts in the released state, so its first Fetch goes through OnPoolFetch
            // like a reused one.
            this.container[this.container.Length - 1].OnPoolRelease();
        }

        /// <summary>
        /// Полностью ичистить пул
        /// </summary>
        public void Clear()
        {
            foreach (var instance in container)
            {
                this.destroyFunction.Invoke(instance);
            }

            this.originalInstance = default(T);
            this.container = new T[0];
            this.currentIndex = 0;
        }
    }
}
