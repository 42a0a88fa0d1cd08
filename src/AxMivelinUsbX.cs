/*
 * Hosts an ActiveX control in Windows Forms and exposes its methods and its single event to .NET
 * code. AxHost creates the control from the class id given to the base constructor and then calls
 * AttachInterfaces, which stores the control's interface in ocx. Each public method first checks
 * ocx and then forwards its arguments to the control, returning its int result unchanged. For
 * events, CreateSink connects an AxMivelinUsbXEventMulticaster to the control's event interface,
 * and that object calls back into RaiseOnMeasureArrived to raise MeasureArrived. DetachSink uses
 * the saved connection cookie to disconnect again.
 */
namespace AxObnoTec
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;


  /// <summary>
  /// The id in this attribute and the string passed to the base constructor must name the same
  /// class, or the designer and the runtime would create different controls.
  /// </summary>
  [AxHost.Clsid("{28dc9b13-f17f-49c7-9b95-66e8458d3928}")]
  [DesignTimeVisible(true)]
  [DefaultEvent("MeasureArrived")]
  public class AxMivelinUsbX : AxHost
  {

    /// <summary>
    /// Stays null until AttachInterfaces succeeds, and also stays null when the cast there fails,
    /// because that exception is swallowed.
    /// </summary>
    private ObnoTec._DUsbX ocx;

    /// <summary>
    /// The multicaster object passed to the control as its event sink.
    /// </summary>
    private AxMivelinUsbXEventMulticaster eventMulticaster;

    /// <summary>
    /// Holds the event connection made in CreateSink; DetachSink needs it to disconnect.
    /// </summary>
    private AxHost.ConnectionPointCookie cookie;

    public AxMivelinUsbX() : base("28dc9b13-f17f-49c7-9b95-66e8458d3928") {
    }

    /// <summary>
    /// Raised only from RaiseOnMeasureArrived, so handlers run only while the sink from CreateSink
    /// is connected.
    /// </summary>
    public event _DUsbXEvents_MeasureArrivedEventHandler MeasureArrived;

    /// <summary>
    /// Every wrapper below follows this pattern: a null ocx raises InvalidActiveXStateException
    /// naming the method, otherwise the call goes straight to the control. The control fills any
    /// ref argument, and its int return value is passed back without being checked.
    /// </summary>
    public virtual int OpenUSB(ref int lWarning)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("OpenUSB", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.OpenUSB(ref lWarning);
      return result;
    }

    public virtual int CloseUSB()
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("CloseUSB", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.CloseUSB();
      return result;
    }

    public virtual int GetNumberOfDevices(ref short deviceNumber)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("GetNumberOfDevices", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.GetNumberOfDevices(ref deviceNumber);
      return result;
    }

    public virtual int GetDeviceHandle(short deviceIndex, ref short deviceHandle)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("GetDeviceHandle", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.GetDeviceHandle(deviceIndex, ref deviceHandle);
      return result;
    }

    /// <summary>
    /// The data object is passed to the control as it is, with no conversion or validation here.
    /// </summary>
    public virtual int Write(short deviceHandle, object data)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("Write", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.Write(deviceHandle, data);
      return result;
    }

    /// <summary>
    /// On return, data holds whatever object the control wrote into the ref argument.
    /// </summary>
    public virtual int Read(short deviceHandle, ref object data)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("Read", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.Read(deviceHandle, ref data);
      return result;
    }

    public virtual int DetectDevices()
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("DetectDevices", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.DetectDevices();
      return result;
    }

    public virtual int RefreshDevice(short deviceHandle)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("RefreshDevice", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.RefreshDevice(deviceHandle);
      return result;
    }

    public virtual int GetErrorFromCode(int lErrorCode, ref object varErrorString)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("GetErrorFromCode", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.GetErrorFromCode(lErrorCode, ref varErrorString);
      return result;
    }

    public virtual int GetDriverVersion(ref short nDriverVersion)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("GetDriverVersion", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.GetDriverVersion(ref nDriverVersion);
      return result;
    }

    public virtual int StopCS(short deviceHandle)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("StopCS", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.StopCS(deviceHandle);
      return result;
    }

    public virtual int SelectInterface(short deviceHandle, short interfaceIndex)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("SelectInterface", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.SelectInterface(deviceHandle, interfaceIndex);
      return result;
    }

    public virtual int RefreshAllDevices()
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("RefreshAllDevices", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.RefreshAllDevices();
      return result;
    }

    public virtual int StopAllCS()
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("StopAllCS", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.StopAllCS();
      return result;
    }

    public virtual int StartCS(short deviceHandle, ref object varDeviceResponse)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("StartCS", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.StartCS(deviceHandle, ref varDeviceResponse);
      return result;
    }

    public virtual int StartTM(short deviceHandle, short pulseFrequency, ref object varDeviceResponse)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("StartTM", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.StartTM(deviceHandle, pulseFrequency, ref varDeviceResponse);
      return result;
    }

    public virtual int SuspendStream(short deviceHandle)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("SuspendStream", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.SuspendStream(deviceHandle);
      return result;
    }

    public virtual int ResumeStream(short deviceHandle)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("ResumeStream", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.ResumeStream(deviceHandle);
      return result;
    }

    public virtual int StopTM(short deviceHandle)
    {
      if (ocx == null) {
        throw new AxHost.InvalidActiveXStateException("StopTM", AxHost.ActiveXInvokeKind.MethodInvoke);
      }
      int result = ocx.StopTM(deviceHandle);
      return result;
    }

    /// <summary>
    /// If creating the sink or the connection point throws, the exception is dropped, so the
    /// control keeps working but MeasureArrived never fires.
    /// </summary>
    protected override void CreateSink()
    {
      try {
        eventMulticaster = new AxMivelinUsbXEventMulticaster(this);
        cookie = new AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(ObnoTec._DUsbXEvents));
      }
      catch (Exception) {
      }
    }

    /// <summary>
    /// If CreateSink failed, cookie is null, and the resulting exception is also caught here.
    /// </summary>
    protected override void DetachSink()
    {
      try {
        cookie.Disconnect();
      }
      catch (Exception) {
      }
    }

    /// <summary>
    /// GetOcx returns the control's IDispatch object, and the cast picks out the _DUsbX interface
    /// that every wrapper method calls through.
    /// </summary>
    protected override void AttachInterfaces()
    {
      try {
        ocx = (ObnoTec._DUsbX)GetOcx();
      }
      catch (Exception) {
      }
    }

    /// <summary>
    /// Called by the multicaster for each measurement from the control. The null check means an
    /// event with no subscribers is simply dropped.
    /// </summary>
    internal void RaiseOnMeasureArrived(object sender, _DUsbXEvents_MeasureArrivedEvent e)
    {
      if (MeasureArrived != null) {
        MeasureArrived(sender, e);
      }
    }

  }

  /// <summary>
  /// Carries one measurement and the handle of the device that produced it, using public fields
  /// rather than an EventArgs subclass.
  /// </summary>
  public class _DUsbXEvents_MeasureArrivedEvent
  {

    public object measurement;

    public short deviceHandle;

    public _DUsbXEvents_MeasureArrivedEvent(object measurement, short deviceHandle) {
      this.measurement = measurement;
      this.deviceHandle = deviceHandle;
    }

  }

  /// <summary>
  /// Handler signature for MeasureArrived. When raised through the multicaster, sender is the
  /// AxMivelinUsbX host itself.
  /// </summary>
  public delegate void _DUsbXEvents_MeasureArrivedEventHandler(object sender, _DUsbXEvents_MeasureArrivedEvent e);
}
