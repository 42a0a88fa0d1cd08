namespace AxObnoTec
{
  using System.Runtime.InteropServices;


  /// <summary>
  /// The ActiveX control calls into this object through the connection point set up in
  /// AxMivelinUsbX.CreateSink, so it must stay COM-visible and expose no class interface of its
  /// own.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  public class AxMivelinUsbXEventMulticaster : ObnoTec._DUsbXEvents
  {

    AxMivelinUsbX parent;

    public AxMivelinUsbXEventMulticaster(AxMivelinUsbX parent) {
      this.parent = parent;
    }

    /// <summary>
    /// Each measurement from the control is wrapped in an event object and forwarded to the host,
    /// with the host passed as the sender.
    /// </summary>
    public virtual void MeasureArrived(object measurement, short deviceHandle)
    {
      _DUsbXEvents_MeasureArrivedEvent e = new _DUsbXEvents_MeasureArrivedEvent(measurement, deviceHandle);
      parent.RaiseOnMeasureArrived(parent, e);
    }

  }
}
