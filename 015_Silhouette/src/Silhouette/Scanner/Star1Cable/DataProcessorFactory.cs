/*
 * Builds one DataProcessor per serial port, each with its own MessageDispatcher tagged with that
 * port's name. Buffered partial data stays separate for each port, and hello replies identify the
 * port they came from.
 */
namespace Silhouette.Scanner.Star1Cable
{
    using System;
    using Silhouette.Common.EventAggregation;

    public sealed class DataProcessorFactory : IDataProcessorFactory
    {
        private readonly IEventAggregator eventAggregator;

        public DataProcessorFactory(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        public IDataProcessor Create(string portName)
        {
            var messageDispatcher = new MessageDispatcher(portName, eventAggregator);
            return new DataProcessor(messageDispatcher);
        }
    }
}
