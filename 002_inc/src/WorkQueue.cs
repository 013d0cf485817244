/// <summary>
/// Runs queued parameterless delegates by invoking each one; the default constructor passes 16 and
/// -1.
/// </summary>
internal class WorkQueue : WorkQueue<AnonymousHandler> {
    public WorkQueue() : this(16, -1) { }
    public WorkQueue(int thread) : this(thread, -1) { }
    public WorkQueue(int thread, int capacity) {
        Thread = thread;
        Capacity = capacity;
        Process += delegate(AnonymousHandler ah) { ah(); };
    }
}
