/*
 * Runs every queued task on a new background thread of its own, which ends with the task and does
 * not keep the process alive. Inline execution is always refused, and no queue is kept, so
 * GetScheduledTasks is always empty.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools
{
    public class LongRunningThreadScheduler : TaskScheduler
    {
        protected override void QueueTask(Task task)
        {
            new Thread((obj) =>
            {
                var t = (Task)obj;
                TryExecuteTask(t);
            })
            { IsBackground = true }.Start(task);
        }
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return new Task[0];
        }
    }
}
