/*
 * Exercises the wrapper end to end: a first call with no control attached throws, then a control
 * with two devices is attached by hand and every wrapper method is called in turn, printing each
 * returned code. Samples are pushed straight into the control with Measure. They reach the
 * MeasureArrived handler through the advised multicaster only while that device streams and is not
 * suspended.
 */
namespace AxObnoTec.Example
{
  using System;
  using System.Reflection;
  using System.Windows.Forms;


  public static class Program
  {

    private static void Show(string step, int code, object value)
    {
      Console.WriteLine("{0}: code {1}, {2}", step, code, value);
    }

    public static void Main()
    {
      AxMivelinUsbX usb = new AxMivelinUsbX();
      int warning = 0;
      try {
        // Throws because the wrapper has no control yet; the exception is caught so the run goes
        // on.
        usb.OpenUSB(ref warning);
      }
      catch (AxHost.InvalidActiveXStateException ex) {
        Console.WriteLine("Before a control is attached: " + ex);
      }

      // The container's part, which Mono's AxHost can't do: AttachInterfaces would set ocx, and
      // CreateSink would advise the multicaster on the control's connection point.
      ObnoTec.MivelinUsbX control = new ObnoTec.MivelinUsbX(2);
      // GetField returns null if the private field is renamed, and SetValue then throws a
      // NullReferenceException.
      typeof(AxMivelinUsbX).GetField("ocx", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(usb, control);
      control.Advise(new AxMivelinUsbXEventMulticaster(usb));

      usb.MeasureArrived += (sender, e) => Console.WriteLine("Measurement {0} from device {1}", e.measurement, e.deviceHandle);

      short count = 0, first = 0, second = 0, none = 0, version = 0;
      object text = null, data = null, response = null;
      Show("OpenUSB", usb.OpenUSB(ref warning), "warning " + warning);
      Show("GetDriverVersion", usb.GetDriverVersion(ref version), version);
      Show("DetectDevices", usb.DetectDevices(), "");
      Show("GetNumberOfDevices", usb.GetNumberOfDevices(ref count), count);
      Show("GetDeviceHandle 0", usb.GetDeviceHandle(0, ref first), first);
      Show("GetDeviceHandle 1", usb.GetDeviceHandle(1, ref second), second);
      // Index 5 gives handle 6, past the two detected devices, so the code is an error, which
      // GetErrorFromCode then turns into text.
      int wrong = usb.GetDeviceHandle(5, ref none);
      usb.GetErrorFromCode(wrong, ref text);
      Show("GetDeviceHandle 5", wrong, text);
      Show("SelectInterface", usb.SelectInterface(first, 1), "");
      Show("Write", usb.Write(first, new byte[] { 1, 2, 3 }), "1 2 3");
      Show("Read", usb.Read(first, ref data), string.Join(" ", (byte[])data));
      Show("StartCS", usb.StartCS(first, ref response), response);
      Show("StartTM", usb.StartTM(second, 50, ref response), response);
      control.Measure(first, 1.5);
      control.Measure(second, 2.5);
      Show("SuspendStream", usb.SuspendStream(first), "");
      // Dropped because the first device is suspended, so only 1.5, 2.5 and 3.5 are printed as
      // measurements.
      control.Measure(first, 9.9);
      Show("ResumeStream", usb.ResumeStream(first), "");
      control.Measure(first, 3.5);
      Show("StopCS", usb.StopCS(first), "");
      Show("StopTM", usb.StopTM(second), "");
      Show("StopAllCS", usb.StopAllCS(), "");
      Show("RefreshDevice", usb.RefreshDevice(first), "");
      Show("RefreshAllDevices", usb.RefreshAllDevices(), "");
      Show("CloseUSB", usb.CloseUSB(), "");
    }

  }
}
