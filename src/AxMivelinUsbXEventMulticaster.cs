namespace AxObnoTec
{
  using System.Runtime.InteropServices;


  /// <summary>
  /// Supports events sinking for interface _DUsbXEvents.
  /// The ActiveX control calls into this object through the connection point set up in
  /// AxMivelinUsbX.CreateSink, so it must stay COM-visible and expose no class interface of its
  /// own.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  public class AxMivelinUsbXEventMulticaster : ObnoTec._DUsbXEvents
  {

    private AxMivelinUsbX parent;

    /// <summary>
    /// AxMivelinUsbXEventMulticaster constructor
    /// </summary>
    public AxMivelinUsbXEventMulticaster(AxMivelinUsbX parent) {
      this.parent = parent;
    }

    /// <summary>
    /// Called through the COM event interface for each new measurement.
    /// Each measurement from the control is wrapped in an event object and forwarded to the host,
    /// with the host passed as the sender.
    /// </summary>
    public virtual void MeasureArrived(object measurement, short deviceHandle)
    {
      _DUsbXEvents_MeasureArrivedEvent e = new _DUsbXEvents_MeasureArrivedEvent(measurement, deviceHandle);
      // The control, not this sink, is the sender, so handlers see the event coming from the
      // control.
      parent.RaiseOnMeasureArrived(parent, e);
    }

  }
}
