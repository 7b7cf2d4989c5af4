/*
 * IReactor covers scheduling actions now or after a delay, with optional cancellation, plus
 * delays, a clock and the scheduler in use. TaskReactor runs each scheduled action as a task on
 * the TaskScheduler it was given. Its clock is always a RealTimeProvider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LandaTia.Core.Exec
{

    public interface IReactor
    {
        void Schedule(Action action);
        void Schedule(Action action, CancellationToken cancelToken);
        void Schedule(Action action, TimeSpan delay);
        void Schedule(Action action, TimeSpan delay, CancellationToken cancelToken);

        Task Delay(TimeSpan delay);
        Task Delay(TimeSpan delay, CancellationToken cancelToken);

        ITimeProvider TimeProvider { get; }
        TaskScheduler TaskScheduler { get; }
    }

    public class TaskReactor : IReactor
    {
        private readonly TaskScheduler taskScheduler;
        private readonly ITimeProvider timeProvider;

        public TaskReactor(TaskScheduler taskScheduler)
        {
            this.taskScheduler = taskScheduler;
            timeProvider = new RealTimeProvider();
        }

        public void Schedule(Action action)
        {
            var task = new Task(action);
            task.Start(taskScheduler);
        }

        public void Schedule(Action action, CancellationToken cancelToken)
        {
            // If the token is canceled before the task begins running, the action is skipped.
            var task = new Task(action, cancelToken);
            task.Start(taskScheduler);
        }

        public void Schedule(Action action, TimeSpan delay)
        {
            // With no token the action runs after the delay on the reactor's scheduler, whatever
            // the outcome of the delay task.
            Task.Delay(delay).ContinueWith(_ => action(), taskScheduler);
        }

        public void Schedule(Action action, TimeSpan delay, CancellationToken cancelToken)
        {
            // The token also goes to ContinueWith, so a cancellation during the delay cancels the
            // continuation and the action does not run.
            Task.Delay(delay, cancelToken).ContinueWith(_ => action(), cancelToken, TaskContinuationOptions.None,
                taskScheduler);
        }

        public Task Delay(TimeSpan delay)
        {
            // Delays are plain timer tasks and do not use the reactor's scheduler.
            return Task.Delay(delay);
        }

        public Task Delay(TimeSpan delay, CancellationToken cancelToken)
        {
            return Task.Delay(delay, cancelToken);
        }

        public ITimeProvider TimeProvider
        {
            get { return timeProvider; }
        }

        public TaskScheduler TaskScheduler
        {
            get { return taskScheduler; }
        }
    }
}
