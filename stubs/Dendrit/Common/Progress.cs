// Stand-in for the company library (Dendrit.Common.Utilities.Progress): progress reports. A
// report has a step (current of total) and may carry the report of a sub-step.
using System;

namespace Dendrit.Common.Utilities.Progress
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int total, int current, string message, bool canAbort)
        {
            Total = total;
            Current = current;
            Message = message;
            CanAbort = canAbort;
        }

        public int Total { get; }
        public int Current { get; }
        public string Message { get; }
        public bool CanAbort { get; }
        public ProgressEventArgs SubProgress { get; private set; }

        public ProgressEventArgs CreateSubProgress(int total, int current, string message, bool canAbort)
        {
            SubProgress = new ProgressEventArgs(total, current, message, canAbort);
            return SubProgress;
        }

        public void SetSubProgress(ProgressEventArgs subProgress) => SubProgress = subProgress;
    }

    /// <summary>Thrown where the user aborted a running progress.</summary>
    public class ProgressAbortException : Exception
    {
        public ProgressAbortException() : base("Der Vorgang wurde abgebrochen.")
        {
        }
    }
}
