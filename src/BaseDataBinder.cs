using System.Collections.Generic;

/// <summary>
/// Base class for the various data binders used in the chat system, this class handles everything
/// that's generic to all the data providers and allows different types of backing stores
/// </summary>
public class BaseDataBinder : IChatDataBinder
{
    // a little screwy since a struct, but better than having a base class for each of the underlying providers
    // (i.e. dict and array)
    protected readonly IDataStore Data;

    /// <summary>
    /// Kept sorted by expiry time in ascending order, and at most one entry per key, because
    /// SetValue always removes the key before adding it.
    /// </summary>
    private readonly LinkedList<KeyValuePair<ChatVariableId, float>> _dataTimeouts =
        new LinkedList<KeyValuePair<ChatVariableId, float>>();

    // constructors for the different underlying backings
    public BaseDataBinder(float[] data)
    {
        Data = new ArrayDataStore(data);
    }

    public BaseDataBinder(Dictionary<ChatVariableId, float> data)
    {
        Data = new DictDataStore(data);
    }

    /// <summary>
    /// Every variable whose timeout is earlier than curTime is reset to 0. The ids are gathered
    /// first because SetValue removes nodes from the list being walked.
    /// </summary>
    public void PruneValues(float curTime)
    {
        // lazily create the list if needed
        List<ChatVariableId> lazyExpireIds = null;
        foreach (var kvp in _dataTimeouts)
        {
            if (kvp.Value < curTime)
            {
                if (lazyExpireIds == null)
                {
                    lazyExpireIds = new List<ChatVariableId>();
                }
                lazyExpireIds.Add(kvp.Key);
            }
        }

        if (lazyExpireIds != null)
        {
            // clear all these values
            foreach (var id in lazyExpireIds)
            {
                SetValue(id, 0);
            }
        }
    }

    public void AddValue(ChatVariableId key, float increment)
    {
        var current = Data[key];
        SetValue(key, current + increment);
    }

    public void SetValue(ChatVariableId key, float val)
    {
        SetValue(key, val, float.PositiveInfinity);
    }

    /// <summary>
    /// A value within float.Epsilon of zero is stored as exactly 0 and loses its timeout. A timeout
    /// of PositiveInfinity means the value never expires.
    /// </summary>
    public virtual void SetValue(ChatVariableId key, float val, float timeout)
    {
        // Nullify any floating point garbage - normal conditions should default to 0.
        if (val > -float.Epsilon && val < float.Epsilon)
        {
            Data[key] = 0;
            RemoveTimeout(key);
        }
        else
        {
            Data[key] = val;
            if (float.IsPositiveInfinity(timeout))
            {
                RemoveTimeout(key);
            }
            else
            {
                RemoveTimeout(key);
                AddTimeout(key, timeout);
            }
        }
    }

    private void RemoveTimeout(ChatVariableId id)
    {
        // lazily create the list only if needed
        List<LinkedListNode<KeyValuePair<ChatVariableId, float>>> lazyRemove = null;

        for (var node = _dataTimeouts.First; node != null; node = node.Next)
        {
            if (node.Value.Key.Equals(id))
            {
                if (lazyRemove == null)
                {
                    lazyRemove = new List<LinkedListNode<KeyValuePair<ChatVariableId, float>>>();
                }
                lazyRemove.Add(node);
            }
        }

        if (lazyRemove == null)
        {
            return;
        }

        foreach (var linkedListNode in lazyRemove)
        {
            _dataTimeouts.Remove(linkedListNode);
        }
    }

    /// <summary>
    /// Walks the list to the first node with a later expiry. Equal times go after existing ones, so
    /// the list stays in ascending order.
    /// </summary>
    private void AddTimeout(ChatVariableId id, float timeout)
    {
        var node = _dataTimeouts.First;
        while (node != null)
        {
            // find the node which the new value will go _before_
            if (node.Value.Value > timeout)
            {
                break;
            }
            node = node.Next;
        }

        if (node == null)
        {
            // No later node exists, so the new entry belongs at the end.
            _dataTimeouts.AddLast(new KeyValuePair<ChatVariableId, float>(id, timeout));
        }
        else
        {
            _dataTimeouts.AddBefore(node, new KeyValuePair<ChatVariableId, float>(id, timeout));
        }
    }

    /// <summary>
    /// Goal here is to keep this as simple as possible so we don't have to adjust the code later when the underlying
    /// protocol changes - the main API works on named data keys and can be thus optimized internally. No changes on
    /// the behavioral side of things.
    /// </summary>
    protected interface IDataStore
    {
        float this[ChatVariableId index] { get; set; }
    }

    // implementation of a flat float array as the data store - this will be the most optimized for production
    private class ArrayDataStore : IDataStore
    {
        private readonly float[] _data;

        public ArrayDataStore(float[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Indexes the array directly; an id outside the array throws.
        /// </summary>
        public float this[ChatVariableId index]
        {
            get { return _data[index.Value]; }
            set { _data[index.Value] = value; }
        }
    }

    // implementation of a dictionary store - this will be used for the current dynamic rule backing
    private class DictDataStore : IDataStore
    {
        private readonly Dictionary<ChatVariableId, float> _data;

        public DictDataStore(Dictionary<ChatVariableId, float> data)
        {
            _data = data;
        }

        public float this[ChatVariableId index]
        {
            get
            {
                // A key never set reads as 0.
                float val;
                _data.TryGetValue(index, out val);
                return val;
            }

            set { _data[index] = value; }
        }
    }
}
