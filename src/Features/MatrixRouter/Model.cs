/*
 * Connects the matrix view to the Router held by the DspProcessor instance. SetOutput changes an
 * output's selection and sends it, and GetOutputValue reads that selection back.
 */
namespace AmpMonitor.Features.MatrixRouter
{
    using System;
    using System.Reactive.Linq;
    using AmpMonitor.Events;
    using AmpMonitor.Device.DspElements;

    using AmpMonitor.Infrastructure;

    public class Model
    {
        public Model()
        {
            DeviceMessageBus.AsObservable<DspMessage>().Do(Handle).Subscribe();
        }

        private static void Handle(DspMessage info)
        {
            
        }

        public void SetOutput(int output, int input)
        {
            DspProcessor.GetInstance().MatrixRouter.Update(output, input, true);
        }

        public int GetOutputValue(int output)
        {
            // Converts the 1-based output number to an array index, the same way Router.Update
            // does.
            output--;
            return DspProcessor.GetInstance().MatrixRouter.OutputSelect[output].val;
        }
    }
}
