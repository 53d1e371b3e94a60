using System;

namespace Jalmevik
{
    /// <summary>Hands a background job's result to the UI thread.</summary>
    public class ProgressEventArgs : EventArgs
    {
        public object Object { get; set; }
    }
}
