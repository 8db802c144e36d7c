using System.Collections.Generic;

/// <summary>
/// A thread-safe queue that provides multiple methods for accessing elements in the queue.
/// </summary>
/// <typeparam name="T">The type of the values in the queue.</typeparam>
public class ConcurrentQueue<T>
{
    private readonly object _lockObj = new object();
    private readonly Queue<T> _queue = new Queue<T>();

    /// <summary>
    /// Get the current count of elements in the queue, waiting until access to the queue is obtained.
    /// </summary>
    /// <returns>The count of elements in the queue.</returns>
    public int BlockingCount()
    {
        // Waits for the lock, so this can stall a caller while another thread holds it.
        lock(_lockObj)
        {
            return _queue.Count;
        }
    }

    /// <summary>
    /// Try to Get the current count of elements in the queue. Return immediately if access is not granted.
    /// </summary>
    /// <returns>True if the operation successfully completed, false if it was blocked.</returns>
    public bool TryCount(out int count)
    {
        // The Try methods never wait; a false return means the lock was busy, not that the queue
        // is empty.
        if(System.Threading.Monitor.TryEnter(_lockObj))
        {
            try
            {
                count = _queue.Count;
            }
            finally
            {
                System.Threading.Monitor.Exit(_lockObj);
            }

            return true;
        }

        // -1 marks that no count was read.
        count = -1;
        return false;
    }

    /// <summary>
    /// Clear the queue, waiting until access to the queue is obtained.
    /// </summary>
    public void BlockingClear()
    {
        lock(_lockObj)
        {
            _queue.Clear();
        }
    }

    /// <summary>
    /// Try to clear the queue. Return immediately if access is not granted.
    /// </summary>
    public bool TryClear()
    {
        if(System.Threading.Monitor.TryEnter(_lockObj))
        {
            try
            {
                _queue.Clear();
            }
            finally
            {
                System.Threading.Monitor.Exit(_lockObj);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Enqueue (add to the end of the queue) an item, waiting until access to the queue is obtained.
    /// </summary>
    /// <param name="item">The element to add to the end of the queue.</param>
    public void BlockingEnqueue(T item)
    {
        lock(_lockObj)
        {
            _queue.Enqueue(item);
        }
    }
    /// <summary>
    /// Try to enqueue (add to the end of the queue) an item. Return immediately if access is not granted.
    /// </summary>
    /// <param name="item">The element to add to the end of the queue.</param>
    /// <returns>True if the operation successfully completed, false if it was blocked.</returns>
    public bool TryEnqueue(T item)
    {
        if(System.Threading.Monitor.TryEnter(_lockObj))
        {
            try
            {
                _queue.Enqueue(item);
            }
            finally
            {
                System.Threading.Monitor.Exit(_lockObj);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Dequeue (remove and return the first item from the queue), waiting until access to the queue is obtained.
    /// </summary>
    /// <returns>The element to be dequeued from the top of the queue.</returns>
    public T BlockingDequeue()
    {
        lock(_lockObj)
        {
            // Throws InvalidOperationException when the queue is empty.
            return _queue.Dequeue();
        }
    }

    /// <summary>
    /// Try to dequeue (remove and return the first item from the queue). Return immediately if access is not granted.
    /// </summary>
    /// <param name="item">The element to be dequeued from the top of the queue.</param>
    /// <returns>True if the operation successfully completed, false if it was blocked.</returns>
    public bool TryDequeue(out T item)
    {
        if(System.Threading.Monitor.TryEnter(_lockObj))
        {
            try
            {
                // An empty queue still throws here rather than returning false; the lock is
                // released by finally first.
                item = _queue.Dequeue();
            }
            finally
            {
                System.Threading.Monitor.Exit(_lockObj);
            }

            return true;
        }

        item = default(T);
        return false;
    }

    /// <summary>
    /// Peek (return but don't un-queue the first element) the item from the top of the queue, waiting until access to the queue is obtained.
    /// </summary>
    /// <returns>The element on the top of the queue.</returns>
    public T BlockingPeek()
    {
        lock(_lockObj)
        {
            // Throws InvalidOperationException when the queue is empty.
            return _queue.Peek();
        }
    }

    /// <summary>
    /// Try to peek (return but don't un-queue the first element) the item from the top of the queue. Return immediately if access is not granted.
    /// </summary>
    /// <param name="item">The element on the top of the queue.</param>
    /// <returns>True if the operation successfully completed, false if it was blocked.</returns>
    public bool TryPeek(out T item)
    {
        if(System.Threading.Monitor.TryEnter(_lockObj))
        {
            try
            {
                // Empty queue throws, same as TryDequeue.
                item = _queue.Peek();
            }
            finally
            {
                System.Threading.Monitor.Exit(_lockObj);
            }

            return true;
        }

        item = default(T);
        return false;
    }
}
