namespace NORDELIX.DL.NX;

/// <summary>
/// Holds serial number and device name as text; Reset makes both empty instead of null.
/// </summary>
public class DeviceSystemControlText
{
    public string SerialNumber;           //Seriennummer
    public string DevName;                //Instrument name
    public DeviceSystemControlText()
    {
        Reset();
    }

    public void Reset()
    {
        //SyControl full text
        SerialNumber = "";
        DevName = "";
    }
} //SysCon
