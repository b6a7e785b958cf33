using System;

namespace Tallerel.Processing
{
    /// <summary>
    /// Something that works in the background and tells when it starts and stops.
    /// </summary>
    public interface IProcessor
    {
        bool IsProcessing { get; }

        event EventHandler<ProcessesingStateChangedEvent> ProcessingStateChanged;
    }
}
