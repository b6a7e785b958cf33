using System;

namespace Tallerel.Processing
{
    /// <summary>
    /// Tells whether an <see cref="IProcessor"/> is now processing.
    /// </summary>
    public class ProcessesingStateChangedEvent : EventArgs
    {
        public ProcessesingStateChangedEvent(bool isProcessing)
        {
            IsProcessing = isProcessing;
        }

        public bool IsProcessing { get; private set; }
    }
}
