using System;
using System.Collections.Generic;
using System.Threading;

public delegate void AnonymousHandler();

/// <summary>
/// A queue served by up to Thread worker threads, started as items arrive; each worker takes the
/// next item and raises Process with it. With a Capacity above zero, Enqueue waits while the
/// queue holds that many items; -1 sets no bound.
/// </summary>
public class WorkQueue<T> {
    private readonly Queue<T> m_items = new Queue<T>();
    private int m_workers = 0;

    public int Thread = 1;
    public int Capacity = -1;
    public event Action<T> Process;

    public void Enqueue(T item) {
        lock (m_items) {
            while (Capacity > 0 && m_items.Count >= Capacity)
                Monitor.Wait(m_items);
            m_items.Enqueue(item);
            if (m_workers < Thread) {
                m_workers++;
                new System.Threading.Thread(Work) { IsBackground = true }.Start();
            }
            Monitor.PulseAll(m_items);
        }
    }

    private void Work() {
        while (true) {
            T item;
            lock (m_items) {
                while (m_items.Count == 0)
                    Monitor.Wait(m_items);
                item = m_items.Dequeue();
                Monitor.PulseAll(m_items);
            }
            Action<T> process = Process;
            try {
                if (process != null) process(item);
            } catch (Exception) {
                // A failed item must not end the worker: the others in the queue still run.
            }
        }
    }
}
