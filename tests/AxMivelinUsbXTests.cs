/*
 * Checks the wrapper against a control built in-process. Attach sets the wrapper's private ocx
 * field, advises a multicaster over the wrapper, then opens the driver, so each test starts with
 * an open session. Tests then call wrapper methods, push samples into the control with Measure,
 * and compare return codes and the events collected in arrived. xUnit builds a new class instance
 * for each test, so arrived and control never carry over between tests.
 */
namespace AxObnoTec.Tests
{
  using System.Collections.Generic;
  using System.Reflection;
  using System.Windows.Forms;
  using ObnoTec;
  using Xunit;


  public class AxMivelinUsbXTests
  {

    /// <summary>
    /// Event args recorded by the MeasureArrived handler, in arrival order; tests count and inspect
    /// them.
    /// </summary>
    private List<_DUsbXEvents_MeasureArrivedEvent> arrived = new List<_DUsbXEvents_MeasureArrivedEvent>();

    /// <summary>
    /// The control behind the wrapper from the last Attach, kept so tests can push samples with
    /// Measure.
    /// </summary>
    private MivelinUsbX control;

    /// <summary>
    /// Does the container's part that Mono's AxHost can't, as the example does (sets ocx as
    /// AttachInterfaces would, advises the multicaster as CreateSink would), then opens the driver.
    /// </summary>
    private AxMivelinUsbX Attach(short devices, bool detect = true)
    {
      AxMivelinUsbX usb = new AxMivelinUsbX();
      control = new MivelinUsbX(devices);
      typeof(AxMivelinUsbX).GetField("ocx", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(usb, control);
      control.Advise(new AxMivelinUsbXEventMulticaster(usb));
      usb.MeasureArrived += (sender, e) => {
        Assert.Same(usb, sender);
        arrived.Add(e);
      };
      int warning = 0;
      usb.OpenUSB(ref warning);
      // Without detection the control reports no devices; only the session test passes false.
      if (detect) {
        usb.DetectDevices();
      }
      return usb;
    }

    [Fact]
    public void CallBeforeControlIsAttachedThrowsNamingTheCall()
    {
      short count = 0;
      AxHost.InvalidActiveXStateException ex = Assert.Throws<AxHost.InvalidActiveXStateException>(() => new AxMivelinUsbX().GetNumberOfDevices(ref count));
      Assert.Contains("GetNumberOfDevices", ex.ToString());
    }

    [Fact]
    public void SessionOpensWithWarningGivesVersionAndCloses()
    {
      AxMivelinUsbX usb = Attach(0, false);
      int warning = 0;
      short version = 0;
      Assert.Equal(MivelinUsbX.Success, usb.OpenUSB(ref warning));
      // Built with zero devices, so OpenUSB reports a nonzero warning while still succeeding.
      Assert.NotEqual(0, warning);
      Assert.Equal(MivelinUsbX.Success, usb.GetDriverVersion(ref version));
      Assert.Equal(MivelinUsbX.Version, version);
      Assert.Equal(MivelinUsbX.Success, usb.CloseUSB());
      Assert.Equal(MivelinUsbX.NotOpen, usb.DetectDevices());
    }

    [Fact]
    public void DevicesAreFoundCountedAndChosen()
    {
      AxMivelinUsbX usb = Attach(2);
      short count = 0, handle = 0;
      Assert.Equal(MivelinUsbX.Success, usb.GetNumberOfDevices(ref count));
      Assert.Equal(2, count);
      Assert.Equal(MivelinUsbX.Success, usb.GetDeviceHandle(1, ref handle));
      Assert.Equal(2, handle);
      // Index 2 maps to handle 3, past the two devices. The handle keeps 2 because the failed call
      // leaves it unset, so SelectInterface acts on device 2.
      Assert.Equal(MivelinUsbX.NoDevice, usb.GetDeviceHandle(2, ref handle));
      Assert.Equal(MivelinUsbX.Success, usb.SelectInterface(handle, 3));
      Assert.Equal(MivelinUsbX.NoDevice, usb.RefreshDevice(3));
      Assert.Equal(MivelinUsbX.Success, usb.RefreshAllDevices());
    }

    [Fact]
    public void WrittenDataIsReadBackPerDevice()
    {
      AxMivelinUsbX usb = Attach(2);
      object data = null;
      Assert.Equal(MivelinUsbX.Success, usb.Write(1, new byte[] { 7, 8 }));
      Assert.Equal(MivelinUsbX.Success, usb.Read(1, ref data));
      Assert.Equal(new byte[] { 7, 8 }, data);
      // Device 2 was never written, so Read overwrites data with null.
      usb.Read(2, ref data);
      Assert.Null(data);
    }

    [Fact]
    public void ContinuousSamplingDeliversMeasurementsUntilStopped()
    {
      AxMivelinUsbX usb = Attach(2);
      object response = null;
      // Not delivered, because no stream is running yet.
      control.Measure(1, 0.5);
      usb.SelectInterface(1, 2);
      Assert.Equal(MivelinUsbX.Success, usb.StartCS(1, ref response));
      Assert.EndsWith("2", (string)response);
      usb.StartCS(2, ref response);
      control.Measure(1, 1.5);
      control.Measure(2, 2.5);
      Assert.Equal(MivelinUsbX.Success, usb.StopCS(1));
      control.Measure(1, 3.5);
      Assert.Equal(MivelinUsbX.Success, usb.StopAllCS());
      control.Measure(2, 4.5);
      // Of 0.5, 1.5, 2.5, 3.5 and 4.5, only 1.5 and 2.5 arrive; the rest fall before StartCS,
      // after StopCS or after StopAllCS.
      Assert.Equal(2, arrived.Count);
      Assert.Equal(1.5, arrived[0].measurement);
      Assert.Equal(2, arrived[1].deviceHandle);
    }

    [Fact]
    public void TimedMeasurementRunsAtAPositiveFrequency()
    {
      AxMivelinUsbX usb = Attach(1);
      object response = null;
      // A zero frequency is refused before any stream starts, so the later 1.5 is the first sample
      // counted.
      Assert.Equal(MivelinUsbX.BadFrequency, usb.StartTM(1, 0, ref response));
      Assert.Equal(MivelinUsbX.Success, usb.StartTM(1, 50, ref response));
      Assert.Contains("50", (string)response);
      control.Measure(1, 1.5);
      Assert.Equal(MivelinUsbX.Success, usb.StopTM(1));
      control.Measure(1, 2.5);
      Assert.Single(arrived);
    }

    [Fact]
    public void SuspendedStreamDeliversNothingUntilResumed()
    {
      AxMivelinUsbX usb = Attach(1);
      object response = null;
      usb.StartCS(1, ref response);
      Assert.Equal(MivelinUsbX.Success, usb.SuspendStream(1));
      // Dropped while suspended; only 2.5, sent after ResumeStream, arrives.
      control.Measure(1, 1.5);
      Assert.Equal(MivelinUsbX.Success, usb.ResumeStream(1));
      control.Measure(1, 2.5);
      Assert.Equal(2.5, Assert.Single(arrived).measurement);
    }

    [Fact]
    public void MulticasterRaisesMeasureArrivedFromTheWrapper()
    {
      AxMivelinUsbX usb = new AxMivelinUsbX();
      AxMivelinUsbXEventMulticaster sink = new AxMivelinUsbXEventMulticaster(usb);
      // Raised with no handler subscribed, so it must neither throw nor be recorded.
      sink.MeasureArrived(1.5, 4);
      object measurement = new object();
      usb.MeasureArrived += (sender, e) => {
        Assert.Same(usb, sender);
        arrived.Add(e);
      };
      sink.MeasureArrived(measurement, 4);
      // Same checks that the measurement object passes through by reference, not as a copy.
      Assert.Same(measurement, Assert.Single(arrived).measurement);
      Assert.Equal(4, arrived[0].deviceHandle);
    }

    [Fact]
    public void ErrorCodeFromACallIsTurnedIntoText()
    {
      AxMivelinUsbX usb = Attach(1);
      object success = null, failure = null;
      usb.CloseUSB();
      // After CloseUSB, RefreshDevice returns NotOpen; GetErrorFromCode still succeeds and gives
      // text that differs from the success text.
      Assert.Equal(MivelinUsbX.Success, usb.GetErrorFromCode(usb.RefreshDevice(1), ref failure));
      usb.GetErrorFromCode(MivelinUsbX.Success, ref success);
      Assert.IsType<string>(failure);
      Assert.NotEqual(success, failure);
    }

  }
}
