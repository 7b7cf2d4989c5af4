/*
 * Turns the exit of an IOeProcess into a Task. The constructor hooks Exited, and RunAsync starts
 * the process and returns the task. The task completes on exit code 0, faults with
 * ProcessException on any other code, or is canceled if the token fires first. The exit handler
 * and the cancel handler each unhook Exited, and the TrySet calls keep whichever outcome arrives
 * first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LandaTia.Core
{

    public class AsyncProcessRunner
    {
        private readonly IOeProcess process;
        /// <summary>
        /// Holds the outcome; its int result is only ever 0 because nonzero codes become
        /// exceptions.
        /// </summary>
        private readonly TaskCompletionSource<int> completionSource;

        public AsyncProcessRunner(IOeProcess process)
        {
            this.process = process;
            completionSource = new TaskCompletionSource<int>();
            process.Exited += OnProcessExited;
        }

        public Task RunAsync(CancellationToken cancelToken)
        {
            cancelToken.Register(OnTaskCanceled);
            process.Start();
            return completionSource.Task;
        }

        private void OnTaskCanceled()
        {
            process.Exited -= OnProcessExited;
            // A process that has already exited has set the task, and has nothing left to kill.
            if (completionSource.Task.IsCompleted)
            {
                return;
            }
            try
            {
                process.Kill();
            }
            catch (InvalidOperationException)
            {
                // It exited between the check and the kill.
            }
            completionSource.TrySetCanceled();
        }

        private void OnProcessExited(object sender, EventArgs args)
        {
            process.Exited -= OnProcessExited;
            // Exit code 0 counts as success; any other code faults the task with a
            // ProcessException carrying that code.
            if (process.ExitCode == 0)
            {
                completionSource.TrySetResult(0);
            }
            else
            {
                completionSource.TrySetException(new ProcessException(process.ExitCode));
            }
        }

        public static Task RunAsync(IOeProcess process, CancellationToken cancelToken)
        {
            AsyncProcessRunner runner = new AsyncProcessRunner(process);
            return runner.RunAsync(cancelToken);
        }
    }
}
