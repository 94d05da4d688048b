using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PilgrimFramework.Replication;

/// <summary>
/// Provides a task scheduler that dedicates a set of threads to running tasks.
/// </summary>
public class FixThreadTaskScheduler : TaskScheduler, System.IDisposable
{
    private System.Collections.Generic.Queue<System.Threading.Tasks.Task> Tasks { get; } =
        new System.Collections.Generic.Queue<System.Threading.Tasks.Task>();

    /// <summary>Initializes a new instance of the FixThreadTaskScheduler class with the specified number of threads.</summary>
    /// <param name="threadName">The prefix used to name the threads of this scheduler.</param>
    /// <param name="numberOfThread">The number of threads that should be created and used by this scheduler.</param>
    public FixThreadTaskScheduler(string threadName, int numberOfThread)
    {
        NumberOfThread = numberOfThread;
        Threads = new System.Lazy<Thread[]>(() =>
        {
            // A count of zero creates no threads, so queued tasks run only if inlined. A negative
            // count throws here, on the first queued task.
            System.Threading.Thread[] threads = new System.Threading.Thread[NumberOfThread];
            for (int i = 0; i < threads.Length; i++)
            {
                // Background threads do not keep the process alive at exit.
                threads[i] = new System.Threading.Thread(DispatchLoop)
                {
                    IsBackground = true, Name = $"{threadName}-{i}"
                };
                threads[i].Start();
            }

            return threads;
        });
    }

    private int NumberOfThread { get; }

    /// <summary>Gets the threads used by the scheduler.</summary>
    private System.Lazy<System.Threading.Thread[]> Threads { get; }

    /// <summary>The number of threads that are currently waiting for work.</summary>
    private int ThreadsWaiting { get; set; }

    /// <summary>Whether the scheduler is currently shutting down.</summary>
    private bool ShouldShutdown { get; set; }

    /// <summary>Gets the maximum concurrency level this scheduler is able to support.</summary>
    public override int MaximumConcurrencyLevel => NumberOfThread;

    protected override void QueueTask(Task task)
    {
        // Reading Value starts all threads on the first queued task, and only once.
        _ = Threads.Value;
        lock (Tasks)
        {
            // Add the task to the queue and wake up a waiting thread if there is one.
            Tasks.Enqueue(task);
            // A thread that is not waiting sees the new task when it next takes the lock, so
            // pulsing only when someone waits loses no work.
            if (ThreadsWaiting > 0) System.Threading.Monitor.Pulse(Tasks);
        }
    }

    /// <summary>
    /// This runs the task on whatever thread calls, not only on this scheduler's threads.
    /// </summary>
    protected override bool TryExecuteTaskInline(System.Threading.Tasks.Task task, bool taskWasPreviouslyQueued)
    {
        return TryExecuteTask(task);
    }

    protected override IEnumerable<System.Threading.Tasks.Task> GetScheduledTasks()
    {
        // Serialize the contents of the queue of tasks for the debugger
        bool lockTaken = false;
        IEnumerable<System.Threading.Tasks.Task> result;
        try
        {
            System.Threading.Monitor.TryEnter(Tasks, ref lockTaken);
            // TryEnter keeps the debugger from blocking. NotSupportedException tells it the list
            // is unavailable right now.
            if (!lockTaken) throw new System.NotSupportedException();
            result = Tasks.ToArray();
        }
        finally
        {
            // Release the lock if we took it
            if (lockTaken) System.Threading.Monitor.Exit(Tasks);
        }

        // Return the task array
        return result;
    }

    /// <summary>The dispatch loop run by all threads in this scheduler.</summary>
    private void DispatchLoop()
    {
        while (true)
        {
            // Get the next item from the queue
            System.Threading.Tasks.Task task = null;
            lock (Tasks)
            {
                // If we've been told to stop, exit.
                if (ShouldShutdown) break;

                if (Tasks.Count == 0)
                {
                    // No work available.  Wait for work to arrive.
                    ThreadsWaiting++;
                    try
                    {
                        // Wait gives up the lock while blocked. On waking, another thread may
                        // already have taken the task, hence the later empty-queue check.
                        System.Threading.Monitor.Wait(Tasks);
                    }
                    finally
                    {
                        // Decrementing in finally keeps the count right even if Wait throws.
                        ThreadsWaiting--;
                    }

                    // If we've been told to stop, exit.
                    if (ShouldShutdown) break;
                }

                // If there's no work, then skip this iteration.
                if (Tasks.Count == 0) continue;
                // Otherwise, get the task that we need to run.
                task = Tasks.Dequeue();
            }

            // Execute the task.
            if (task != null) TryExecuteTask(task);
        }
    }

    /// <summary>Stops the threads of the scheduler.</summary>
    public void Dispose()
    {
        // Indicate to all of the threads that we should shut down
        ShouldShutdown = true;

        // Wake up all threads currently waiting for work so they can exit.
        if (Tasks != null && Threads.IsValueCreated)
            lock (Tasks)
            {
                // Threads that are not waiting see ShouldShutdown when they next take the lock.
                System.Threading.Monitor.PulseAll(Tasks);
            }
    }
}
