// Stand-in for FishNet's SyncVar, SyncList and SyncHashSet: they hold the value; SyncVar and SyncList raise OnChange as server and as client, as a host sees it.
using System;
using System.Collections;
using System.Collections.Generic;
using FishNet.Object.Synchronizing.Internal;
using UnityEngine;

namespace FishNet.Object.Synchronizing.Internal
{
    public abstract class SyncBase
    {
        internal NetworkBehaviour behaviour;

        protected void Raise(Action<bool> invoke)
        {
            if (behaviour == null) return;
            if (behaviour.IsServerInitialized) invoke(true);
            if (behaviour.IsClientInitialized) invoke(false);
        }

        internal abstract void OnStartClient();
    }
}

namespace FishNet.Object.Synchronizing
{
    public enum SyncListOperation
    {
        Add,
        Insert,
        Set,
        RemoveAt,
        Clear,
        Complete,
    }

    public class SyncVar<T> : SyncBase, ICopiedOnInstantiate
    {
        public delegate void OnChanged(T prev, T next, bool asServer);

        readonly T initialValue;
        T value;

        public event OnChanged OnChange;

        public SyncVar() { }

        public SyncVar(T initialValue) { value = this.initialValue = initialValue; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                var prev = this.value;
                this.value = value;
                Raise(asServer => OnChange?.Invoke(prev, value, asServer));
            }
        }

        internal override void OnStartClient()
        {
            if (!EqualityComparer<T>.Default.Equals(value, initialValue)) OnChange?.Invoke(initialValue, value, false);
        }

        public void CopyFrom(object original) => value = ((SyncVar<T>)original).value;

        public override string ToString() => value?.ToString() ?? "null";
    }

    public class SyncList<T> : SyncBase, ICopiedOnInstantiate, IEnumerable<T>
    {
        public delegate void SyncListChanged(SyncListOperation op, int index, T oldItem, T newItem, bool asServer);

        readonly List<T> items = new List<T>();

        public event SyncListChanged OnChange;

        public int Count => items.Count;

        public T this[int index]
        {
            get => items[index];
            set
            {
                var prev = items[index];
                items[index] = value;
                Changed(SyncListOperation.Set, index, prev, value);
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            Changed(SyncListOperation.Add, items.Count - 1, default, item);
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var prev = items[index];
            items.RemoveAt(index);
            Changed(SyncListOperation.RemoveAt, index, prev, default);
        }

        public void Dirty(int index) => Changed(SyncListOperation.Set, index, items[index], items[index]);

        public void Dirty(T item)
        {
            int index = items.IndexOf(item);
            if (index >= 0) Dirty(index);
        }

        void Changed(SyncListOperation op, int index, T prev, T next) => Raise(asServer => OnChange?.Invoke(op, index, prev, next, asServer));

        internal override void OnStartClient()
        {
            // This stub never raises Complete, whereas FishNet's SyncList raises it on clients
            // after a batch of changes has been applied.
            for (int i = 0; i < items.Count; i++) OnChange?.Invoke(SyncListOperation.Add, i, default, items[i], false);
        }

        public void CopyFrom(object original)
        {
            items.Clear();
            items.AddRange(((SyncList<T>)original).items);
        }

        public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class SyncHashSet<T> : SyncBase, ICopiedOnInstantiate, IEnumerable<T>
    {
        readonly HashSet<T> items = new HashSet<T>();

        public bool Add(T item) => items.Add(item);

        public bool Remove(T item) => items.Remove(item);

        public bool Contains(T item) => items.Contains(item);

        internal override void OnStartClient() { }

        public void CopyFrom(object original)
        {
            items.Clear();
            items.UnionWith(((SyncHashSet<T>)original).items);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
