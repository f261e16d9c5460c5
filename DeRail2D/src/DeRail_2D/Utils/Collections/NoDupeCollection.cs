/*
 * Stores items in a list while refusing duplicates, guarding each operation with one Mutex. Items
 * that implement IHasKey are also kept in KeyedItems under their UniqueKey and are compared only
 * by that key, while other items are compared through the list's Contains. Items holds every
 * stored item, and KeyedItems holds only the keyed ones.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DeRail_2D.Utils.Collections
{
    /// <summary>
    /// A thread safe collection that refuses duplicates. Items implementing IHasKey are compared by their unique key.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NoDupeCollection<T>
    {
        public List<T> Items { get; protected set; }
        public Dictionary<int, T> KeyedItems { get; protected set; }

        /// <summary>
        /// A Mutex can be taken again by the thread that already holds it, which lets Add call
        /// Contains and AddList call Add without blocking themselves.
        /// </summary>
        protected Mutex CollectionMutex = new Mutex();

        public NoDupeCollection()
        {
            Items = new List<T>();
            KeyedItems = new Dictionary<int, T>();
        }

        /// <summary>
        /// Add the given item if it is not already stored.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True if the item was added</returns>
        public virtual bool Add( T item )
        {
            bool added = false;
            CollectionMutex.WaitOne();
            if( item is IHasKey ) {
                IHasKey keyed = (IHasKey)item;
                // Key equality alone decides, so a different object whose UniqueKey is already
                // stored, say 5, is refused.
                if( KeyedItems.ContainsKey( keyed.UniqueKey ) ) {
                    added = false;
                }
                else {
                    KeyedItems.Add( keyed.UniqueKey, item );
                    Items.Add( item );
                    added = true;
                }
            }
            else if( Contains( item ) ) {
                added = false;
            }
            else {
                Items.Add( item );
                added = true;
            }
            CollectionMutex.ReleaseMutex();
            return added;
        }

        /// <summary>
        /// Add every item of the given list that is not already stored.
        /// </summary>
        /// <param name="items"></param>
        public virtual void AddList( List<T> items )
        {
            // The mutex is held across the whole batch, so no other thread's change lands between
            // these items.
            CollectionMutex.WaitOne();
            foreach( T item in items ) {
                Add( item );
            }
            CollectionMutex.ReleaseMutex();
        }

        public virtual void Remove( T item )
        {
            CollectionMutex.WaitOne();
            if( item is IHasKey ) {
                IHasKey keyed = (IHasKey)item;
                if( KeyedItems.ContainsKey( keyed.UniqueKey ) ) {
                    // Removes the object stored under that key, which may be a different instance
                    // from the one passed in.
                    Items.Remove( KeyedItems[keyed.UniqueKey] );
                    KeyedItems.Remove( keyed.UniqueKey );
                }
            }
            else if( Contains( item ) ) {
                Items.Remove( item );
            }
            CollectionMutex.ReleaseMutex();
        }

        public virtual bool Contains( T item )
        {
            bool found = false;
            CollectionMutex.WaitOne();
            if( item is IHasKey ) {
                if( KeyedItems.ContainsKey( ( (IHasKey)item ).UniqueKey ) ) {
                    found = true;
                }
            }
            else if( Items.Contains( item ) ) {
                found = true;
            }
            CollectionMutex.ReleaseMutex();
            return found;
        }

        public virtual void Clear()
        {
            CollectionMutex.WaitOne();
            Items.Clear();
            KeyedItems.Clear();
            CollectionMutex.ReleaseMutex();
        }
    }
}
