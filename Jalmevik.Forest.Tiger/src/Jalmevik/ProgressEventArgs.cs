// Hands a background job's result to the UI thread.
using System;

namespace Jalmevik
{
    public class ProgressEventArgs : EventArgs
    {
        public object Object { get; set; }
    }
}
