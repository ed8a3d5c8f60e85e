/*
 * Models USB serial devices and a manager that keeps user-chosen names keyed by device serial
 * number. GetCustomInfo copies a stored name onto a device description. UpdateCustomInfo stores or
 * changes a name and reports whether the list changed. GetComPorts collects the COM numbers of
 * enumerated devices. The enumeration members are virtual and return empty results here, and
 * UsbDevice.ConnectAsync only clears its identity on a new connect and reports through the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NORDELIX.Com
{
  public class UsbDeviceInfo
  {
    public int ComNumber;
    public string SerialNumber;
    public string CustomName;
    public string Description;

    public UsbDeviceInfo()
    {
      CustomName = "";
      ComNumber = -1;
      SerialNumber = "";
      Description = "";
    }

    public UsbDeviceInfo( UsbDeviceInfo source )
    {
      CopyFrom( source );
    }

    public void CopyFrom( UsbDeviceInfo source )
    {
      CustomName = source.CustomName;
      ComNumber = source.ComNumber;
      SerialNumber = source.SerialNumber;
      Description = source.Description;
    }

    /// <summary>
    /// The title falls back from the custom name to the description, then to the generic USB cable
    /// text.
    /// </summary>
    public string Title
    {
      get
      {
        if (string.IsNullOrWhiteSpace( CustomName ))
        {
          if (!string.IsNullOrWhiteSpace( Description ))
            return Description;
          return Localization.Text( IDS.UsbKabel );
        }
        return CustomName;
      }
    }

    public string InfoText
    {
      get
      {
        // Example: serial "A1" with ComNumber 5 gives "A1 (COM5)". With ComNumber 0 or -1 it gives
        // just "A1".
        string ss = ComNumber > 0 ? " (COM" + ComNumber.ToString() + ")" : "";
        return SerialNumber + ss;
      }
    }
  }

  public class UsbCustomInfo
  {
    public string SerialNumber;
    public string CustomName;
  }

  public class UsbManager
  {
    public List<UsbCustomInfo> CustomNames;

    public UsbManager()
    {
      CustomNames = new List<UsbCustomInfo>();
    }

    public virtual UsbDevice CreateDevice( CommDeviceParams parameter )
    {
      UsbDevice result = new UsbDevice();
      result.Params.CopyFrom( parameter );
      return result;
    }

    public virtual UInt32 NumberOfDevices
    { get { return 0; } }

    public virtual List<UsbDeviceInfo> GetDeviceInfos()
    { return new List<UsbDeviceInfo>(); }

    public void GetCustomInfo( UsbDeviceInfo device )
    {
      for (int i = 0; i < CustomNames.Count; i++)
      {
        var x = CustomNames[i];
        // Serial numbers match regardless of case, and the first match wins.
        if (string.Compare( device.SerialNumber, x.SerialNumber, true ) == 0)
        {
          device.CustomName = x.CustomName;
          break;
        }
      }
    }

    /// <summary>
    /// Returns true when an entry is added or a stored name changes. Serials compare without case,
    /// names with case, so stored "Lab" versus new "lab" is a change. The loop does not stop at the
    /// first match, so every entry with that serial gets the new name.
    /// </summary>
    public bool UpdateCustomInfo(UsbDeviceInfo device)
    {
      var hasnew = true;
      var result = false;
      UsbCustomInfo x;
      for (int i = 0; i < CustomNames.Count; i++)
      {
        x = CustomNames[i];
        if (string.Compare( device.SerialNumber, x.SerialNumber, true ) == 0)
        {
          hasnew = false;
          result = string.Compare(x.CustomName, device.CustomName) != 0;
          x.CustomName = device.CustomName;
        }
      }
      if (hasnew)
      {
        x = new UsbCustomInfo {
            SerialNumber = device.SerialNumber,
            CustomName = device.CustomName
        };
        CustomNames.Add( x );
        result = true;
      }
      return result;
    }

    public List<int> GetComPorts()
    {
      List<int> result = new List<int>();
      var devs = GetDeviceInfos();
      foreach (var dev in devs)
      {
        // Devices without a positive COM number are left out.
        if (dev.ComNumber > 0)
          result.Add( dev.ComNumber );
      }
      return result;
    }
  }

  public class UsbDevice : CommDevice
  {
    public string SerialNumber;
    public int ComNumber;
    protected int baudrate;

    public UsbDevice()
    {
      SerialNumber = "";
      ComNumber = -1;
      baudrate = 9600;
      ConType = ConType.USB;
    }

    protected override bool RfcAble
    { get { return false; } }

    public override bool BaudIsVariable
    {
      get { return true; }
    }

    public override Int32 InitSearchBaud
    {
      get { return Params.InitSearchBaud; }
    }

    public override int CurrentBaud
    {
      get { return baudrate; }
    }

    protected override async Task<bool> ConnectAsync(bool ANew, EventHandler<CommResultEventArgs> AOnFinished, CancellationToken AToken)
    {
      RfcState = 0;
      // A new connection forgets the previously bound device. No port is opened here, and the
      // result keeps its default outcome.
      if (ANew)
      {
        SerialNumber = "";
        ComNumber = -1;
      }
      CommResultEventArgs result = new CommResultEventArgs(this);
      await Task.Delay(10, AToken);
      if (AOnFinished != null)
        AOnFinished(this, result);
      return result.Success;
    }
  }
}
