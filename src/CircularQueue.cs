/*
 * Fixed-size ring buffer queue. Enqueue on a full queue drops the oldest entry. EnqueueFirstOrReplace
 * puts the given items at the head, in their order, so they come out next; on a full queue each one
 * replaces the newest entry.
 */
using System.Collections.Generic;

public class CircularQueue<T>
{
    T[] buffer;
    int head;
    int count;

    public CircularQueue(int capacity)
    {
        buffer = new T[capacity];
    }

    public int Count
    {
        get { return count; }
    }

    public void Enqueue(T item)
    {
        if (count == buffer.Length)
        {
            head = (head + 1) % buffer.Length;
            count--;
        }
        buffer[(head + count) % buffer.Length] = item;
        count++;
    }

    public void EnqueueFirstOrReplace(List<T> items)
    {
        for (int i = items.Count - 1; i >= 0; --i)
        {
            // On a full queue the slot before the head is the newest entry, which is overwritten.
            head = (head - 1 + buffer.Length) % buffer.Length;
            buffer[head] = items[i];
            if (count < buffer.Length)
                count++;
        }
    }

    public T Dequeue()
    {
        T item = buffer[head];
        buffer[head] = default(T);
        head = (head + 1) % buffer.Length;
        count--;
        return item;
    }
}
