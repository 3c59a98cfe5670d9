/*
 * Keeps a queue of reusable T instances: Pop hands out a queued one or builds a new one, Push puts
 * one back, and Dispose drains the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel.Channels;

namespace Pooling
{
    class ObjectPool<T> : IDisposable
        where T : new()
    {
        protected Queue<T> items;

        public ObjectPool()
        {
        }

        public ObjectPool(int capacity)
        {
            items = new Queue<T>(capacity);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual T Pop()
        {
            T comp = default(T);
            
            // The count is read outside the lock and checked again inside it, so a queue emptied
            // in between never reaches Dequeue.
            if (items.Count > 0)
                lock (items)
                {
                    if (items.Count > 0)
                    comp = items.Dequeue();
                }

            // When nothing was dequeued, the caller still gets an instance from the parameterless
            // constructor that the new() constraint guarantees.
            if (comp == null)
                comp = new T();
            
            return comp;
        }

        public virtual void Push(T instance)
        {
            lock (items)
            {
                if (instance != null)
                    items.Enqueue(instance);
            }
        }
    
        #region IDisposable Members

        public void Dispose()
        {
            T entry = default(T);

            try
            {
                // Entries are disposed only when T implements IDisposable; an exception from any
                // Dispose ends the draining, and Clear then drops the rest undisposed.
                if (typeof(IDisposable).IsAssignableFrom(typeof(T)))
                {
                    while (items.Count > 0)
                    {
                        entry = items.Dequeue();

                        if (entry is IDisposable)
                            ((IDisposable)entry).Dispose();
                    }
                }
            }
            catch { }

            items.Clear();
        }

        #endregion
    }
}
