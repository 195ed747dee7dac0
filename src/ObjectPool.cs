/*
 * Keeps reusable objects in a stack per exact runtime type, up to MaxPoolSize each, and hands them
 * back on request. Types carrying NonPoolableAttribute are neither stored nor returned, and that
 * check is cached per type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Glow
{
    public class ObjectPool
    {
        private Dictionary<Type, Stack<object>> pool;
        /// <summary>
        /// Null from TryGetValue means the type has not been checked yet.
        /// </summary>
        private Dictionary<Type, bool?> poolable;

        public ObjectPool()
        {
            pool = new Dictionary<Type, Stack<object>>(20);
            poolable = new Dictionary<Type, bool?>(50);
            MaxPoolSize = 200;
        }

        public int MaxPoolSize { get; set; }

        public bool IsPoolable(Type type)
        {
            bool? isType;
            poolable.TryGetValue(type, out isType);

            if (isType == null)
            {
                // A type is poolable when no NonPoolableAttribute is found on it or its base
                // classes.
                isType = Attribute.GetCustomAttribute(type, typeof(NonPoolableAttribute)) == null;
				poolable.Add(type, isType);
            }

            return isType.Value;
        }

        public bool IsPoolable<T>() where T : class
        {
            return IsPoolable(typeof(T));
        }

        public void PutObject(object item)
        {
            // Pooling goes by the object's own type, so an object is returned only to a request
            // for that exact type; item must not be null.
            Type type = item.GetType();

            if (IsPoolable(type))
            {
                Stack<object> items;
                pool.TryGetValue(type, out items);

                if (items == null)
                {
                    items = new Stack<object>(50);
                    pool.Add(type, items);
                }

                // Objects beyond the cap are dropped, for example the 201st with the default of
                // 200.
                if (items.Count < MaxPoolSize)
                {
                    items.Push(item);
                }
            }
        }

        public object GetObject(Type type)
        {
            if (IsPoolable(type))
            {
                Stack<object> items;
                pool.TryGetValue(type, out items);

                // Null tells the caller to construct a new object itself.
                if (items == null || items.Count == 0)
                {
                    return null;
                }

                return items.Pop();
            }

            return null;
        }

        public T GetObject<T>() where T : class
        {
            if (IsPoolable<T>())
            {
                Type type = typeof(T);

                Stack<object> items;
                pool.TryGetValue(type, out items);

                if (items == null || items.Count == 0)
                {
                    return null;
                }

                return (T)items.Pop();
            }

            return null;
        }
    }
}
