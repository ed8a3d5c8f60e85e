/*
 * Logbook assistant for LoRa devices that supports only the text log. Default, Text and All
 * requests all end at the text log, read with the Log command and cleared with LGDL.
 */
using NORDELIX.DL.Logbook;
using NORDELIX.DL.Device;
using LW=NORDELIX.DL.LoRaWan;

namespace NORDELIX.DL.LoRaWan.Logbook
{
class Assistant : NORDELIX.DL.Logbook.Assistant
{
  public Assistant(DeviceClass devclass, DL.Control control, DL.Storage.DataStorage storage) : base(devclass,control,storage)
  { 
    // Overrides the class passed in, so received entries are always tagged LoRa.
    DevClass = DeviceClass.LoRa;
  }
  public override EntryMode DefaultMode
  { get 
    { return EntryMode.Text;
    }
  }
  public override bool ModeIsSupported(EntryMode mode)
  { return mode == EntryMode.Text;
  }
  protected override DeviceCommand RequestTextLogCommand(byte address)
  { return new DeviceCommand(address,(byte)DeviceCommandID.Log,0);
  }
  protected override DeviceCommand DeleteTextLogCommand(byte address)
  { return new DeviceCommand(address,(byte)DeviceCommandID.LGDL,0);
  }
}

}
