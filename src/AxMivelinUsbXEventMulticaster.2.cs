namespace AxObnoTec
{
    using System.Runtime.InteropServices;
      
    
    /// <summary>
    /// Supports events sinking for interface _DUsbXEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxMivelinUsbXEventMulticaster : ObnoTec._DUsbXEvents
    {
        
        private AxMivelinUsbX parent;
        
        /// <summary>
        /// AxMivelinUsbXEventMulticaster constructor
        /// </summary>
        public AxMivelinUsbXEventMulticaster(AxMivelinUsbX parent)
        {
            this.parent = parent;
        }

        
        
        /// <summary>
        /// Called through the COM event interface for each new measurement.
        /// </summary>
        public virtual void MeasureArrived(object measurement, short deviceHandle)
        {
            _DUsbXEvents_MeasureArrivedEvent e = new 
                _DUsbXEvents_MeasureArrivedEvent(measurement, deviceHandle);
            // The control, not this sink, is the sender, so handlers see the event coming from the
            // control.
            parent.RaiseOnMeasureArrived(parent, e);
        }
    }
}
