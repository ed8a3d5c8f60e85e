/*
 * Boot assistant for the LoRa modem class. It fixes the device class and boot class to LoRa and
 * always names the same firmware file. It sends an update by filling XModem parameters with an
 * Update command to the device's address and passing the file data to the device's XModem sender.
 */
using NORDELIX.DL.Boot;
using NORDELIX.DL.Device;
using LW=NORDELIX.DL.LoRaWan;

namespace NORDELIX.DL.LoRaWan.Boot
{
public class Assistant : NORDELIX.DL.Boot.Assistant
{
  public Assistant(Parameter parameter) : base(parameter)
  { DevClass = DeviceClass.LoRa;
  }
  public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1)
  {  if (subversion != -1) return base.VersionTitle(bootclass,subversion);
     return "iModem LoRaWan";
  }
  protected override void DetermineDeviceParameter(NORDELIX.DL.Device.Datalogger device)
  { base.DetermineDeviceParameter(device);   
    // Set after the base call so the base determination cannot leave another boot class in place.
    Parameter.BootClass = DeviceBootClass.LoRa;
  }
  public override string DetermineFileName()
   {
    return "iM_LoRa_V1.bin";
  }
  public override ErrorCode SendUpdate(NORDELIX.DL.Device.Datalogger device, byte addr, BootFileInfo file) 
  { try
    { XModemSendParams param = new XModemSendParams();
      param.DevClass  = DevClass;
      param.Command   = new DeviceCommand(device.DevAddress,(byte)DeviceCommandID.Update,0);
      param.Mode      = (int)UpdateMode.Modem;
      param.Startmode = (int)UpdateStartMode.TRB;
      param.Speed     = Parameter.Speed;
      // The token from the device control lets the running transfer be cancelled.
      param.Token     = device.Control.CreateCancelToken();
      if (device.DoSendViaXModem(param,file.Data)) return ErrorCode.OK;
    }
    catch
    {}
    // Reached on a false result from DoSendViaXModem and on any exception while building or
    // sending, so both report TransferError.
    return ErrorCode.TransferError;
  }
}

}
