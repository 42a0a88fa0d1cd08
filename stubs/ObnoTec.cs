// Stand-in for the USB measurement control and its type library (namespace ObnoTec), which can't
// be had here: the two interfaces that AxMivelinUsbX and its multicaster call, and MivelinUsbX, a
// plain control with simulated devices. It is not the real control and talks to no hardware.
namespace ObnoTec
{
  using System;
  using System.Collections.Generic;


  public interface _DUsbX
  {
    int OpenUSB(ref int lWarning);
    int CloseUSB();
    int GetNumberOfDevices(ref short deviceNumber);
    int GetDeviceHandle(short deviceIndex, ref short deviceHandle);
    int Write(short deviceHandle, object data);
    int Read(short deviceHandle, ref object data);
    int DetectDevices();
    int RefreshDevice(short deviceHandle);
    int GetErrorFromCode(int lErrorCode, ref object varErrorString);
    int GetDriverVersion(ref short nDriverVersion);
    int StopCS(short deviceHandle);
    int SelectInterface(short deviceHandle, short interfaceIndex);
    int RefreshAllDevices();
    int StopAllCS();
    int StartCS(short deviceHandle, ref object varDeviceResponse);
    int StartTM(short deviceHandle, short pulseFrequency, ref object varDeviceResponse);
    int SuspendStream(short deviceHandle);
    int ResumeStream(short deviceHandle);
    int StopTM(short deviceHandle);
  }

  public interface _DUsbXEvents
  {
    void MeasureArrived(object measurement, short deviceHandle);
  }

  /// <summary>
  /// Stand-in control: devices are numbered by handle (index + 1) once detected, and a device
  /// takes a sample through Measure, which reaches the advised sinks only while it streams.
  /// </summary>
  public class MivelinUsbX : _DUsbX
  {

    public const int Success = 0, NotOpen = 1, NoDevice = 2, BadFrequency = 3;

    public const short Version = 100;

    private short attached, found;

    private bool open;

    private short[] interfaces;

    private object[] data;

    // "CS" or "TM" while the device streams, else null.
    private string[] streams;

    private bool[] suspended;

    private List<_DUsbXEvents> sinks = new List<_DUsbXEvents>();

    public MivelinUsbX(short attached) {
      this.attached = attached;
      interfaces = new short[attached];
      data = new object[attached];
      streams = new string[attached];
      suspended = new bool[attached];
    }

    public void Advise(_DUsbXEvents sink)
    {
      sinks.Add(sink);
    }

    public void Measure(short deviceHandle, object measurement)
    {
      if (Check(deviceHandle) != Success || streams[deviceHandle - 1] == null || suspended[deviceHandle - 1]) {
        return;
      }
      foreach (_DUsbXEvents sink in sinks) {
        sink.MeasureArrived(measurement, deviceHandle);
      }
    }

    private int Check(short deviceHandle)
    {
      if (!open) {
        return NotOpen;
      }
      return deviceHandle < 1 || deviceHandle > found ? NoDevice : Success;
    }

    public int OpenUSB(ref int lWarning)
    {
      open = true;
      lWarning = attached == 0 ? 1 : 0;
      return Success;
    }

    public int CloseUSB()
    {
      if (!open) {
        return NotOpen;
      }
      open = false;
      streams = new string[attached];
      return Success;
    }

    public int GetNumberOfDevices(ref short deviceNumber)
    {
      if (!open) {
        return NotOpen;
      }
      deviceNumber = found;
      return Success;
    }

    public int GetDeviceHandle(short deviceIndex, ref short deviceHandle)
    {
      int result = Check((short)(deviceIndex + 1));
      if (result == Success) {
        deviceHandle = (short)(deviceIndex + 1);
      }
      return result;
    }

    // Runs action on the device's index when the handle is known.
    private int Do(short deviceHandle, Action<int> action)
    {
      int result = Check(deviceHandle);
      if (result == Success) {
        action(deviceHandle - 1);
      }
      return result;
    }

    public int Write(short deviceHandle, object data)
    {
      return Do(deviceHandle, i => this.data[i] = data);
    }

    public int Read(short deviceHandle, ref object data)
    {
      int result = Check(deviceHandle);
      if (result == Success) {
        data = this.data[deviceHandle - 1];
      }
      return result;
    }

    public int DetectDevices()
    {
      if (!open) {
        return NotOpen;
      }
      found = attached;
      return Success;
    }

    public int RefreshDevice(short deviceHandle)
    {
      return Check(deviceHandle);
    }

    public int GetErrorFromCode(int lErrorCode, ref object varErrorString)
    {
      switch (lErrorCode) {
        case Success: varErrorString = "Success"; break;
        case NotOpen: varErrorString = "The USB driver is not open"; break;
        case NoDevice: varErrorString = "No device with that index or handle"; break;
        case BadFrequency: varErrorString = "The pulse frequency must be positive"; break;
        default: varErrorString = "Unknown error code " + lErrorCode; break;
      }
      return Success;
    }

    public int GetDriverVersion(ref short nDriverVersion)
    {
      if (!open) {
        return NotOpen;
      }
      nDriverVersion = Version;
      return Success;
    }

    public int SelectInterface(short deviceHandle, short interfaceIndex)
    {
      return Do(deviceHandle, i => interfaces[i] = interfaceIndex);
    }

    public int RefreshAllDevices()
    {
      return DetectDevices();
    }

    public int StartCS(short deviceHandle, ref object varDeviceResponse)
    {
      return Start(deviceHandle, "CS", "CS on interface ", ref varDeviceResponse);
    }

    public int StartTM(short deviceHandle, short pulseFrequency, ref object varDeviceResponse)
    {
      if (Check(deviceHandle) == Success && pulseFrequency <= 0) {
        return BadFrequency;
      }
      return Start(deviceHandle, "TM", "TM at " + pulseFrequency + " Hz on interface ", ref varDeviceResponse);
    }

    private int Start(short deviceHandle, string mode, string reply, ref object varDeviceResponse)
    {
      int result = Check(deviceHandle);
      if (result == Success) {
        streams[deviceHandle - 1] = mode;
        suspended[deviceHandle - 1] = false;
        varDeviceResponse = reply + interfaces[deviceHandle - 1];
      }
      return result;
    }

    public int StopCS(short deviceHandle)
    {
      return Do(deviceHandle, i => streams[i] = null);
    }

    public int StopTM(short deviceHandle)
    {
      return StopCS(deviceHandle);
    }

    public int StopAllCS()
    {
      if (!open) {
        return NotOpen;
      }
      for (int i = 0; i < streams.Length; i++) {
        if (streams[i] == "CS") {
          streams[i] = null;
        }
      }
      return Success;
    }

    public int SuspendStream(short deviceHandle)
    {
      return Do(deviceHandle, i => suspended[i] = true);
    }

    public int ResumeStream(short deviceHandle)
    {
      return Do(deviceHandle, i => suspended[i] = false);
    }

  }
}
