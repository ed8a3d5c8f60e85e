/*
 * Holds the shared Bluetooth types for the communication layer: operation results with localized
 * error text, device records with user settings, scan parameters, event callbacks, a scan manager
 * and a Bluetooth connection device. BluetoothManager runs a scan through StartScan, the classic
 * and LE pass methods and ContinueSearch, and reports state changes and found devices through its
 * BluetoothEvents instance. It also keeps CustomInfos, from which per-device names, read mode and
 * speed are copied onto BluetoothDeviceInfo objects. BluetoothDevice decides in ConnectAsync
 * whether to disconnect and reconnect, hands the radio work to its virtual DoConnectAsync and
 * DoDisconnectAsync, and serves reads from a local byte buffer. ConTypeInfo and SupportedConTypes
 * map connection types to localized titles and image ids.
 */
using System;
using System.Collections.Generic;
using NORDELIX.Sys;
using NORDELIX.DL;

namespace NORDELIX.Com
{
/// <summary>
/// Carries the outcome of one adapter operation. BluetoothDevice creates a fresh instance per call
/// and turns it into user text through ToString.
/// </summary>
public class BluetoothResult
{
  /// <summary>
  /// This is the error code returned from the BT adapter after the operation.
  /// </summary>
  public BluetoothErrorCode Code;
  /// <summary>
  /// This is an optional message returned from the SDK object after the operation.
  /// </summary>
  public string Msg = "";

  public void Reset()
  {
    Code = BluetoothErrorCode.OK;
    Msg = "";
  }
  public bool Success
  {
    // True only when Code is OK, whatever Msg holds.
    get => Code == BluetoothErrorCode.OK;
    set => Code = BluetoothErrorCode.OK;
  }
  public override string ToString()
  {
    return ErrorText(Code, Msg);
  }

  /// <summary>
  /// Builds the localized message for the code. For most codes it appends the numeric code as "
  /// [EBT&lt;n&gt;]" and, when AMsg is not empty, a line break followed by AMsg. For example, a
  /// code with integer value 7 and AMsg "timeout" gives the code's text, " [EBT7]", a new line and
  /// "timeout". OK and Cancelled return only their localized text, with no number and no message.
  /// </summary>
  public static string ErrorText(BluetoothErrorCode AErrorCode, string AMsg)
  {
    var errorcode = (int)AErrorCode;
    var thetext = " [EBT" + errorcode + "]";
    if (AMsg != "")
      thetext += Environment.NewLine + AMsg;
    string result;
    switch (AErrorCode)
    {
      case BluetoothErrorCode.OK: result = Localization.Text(IDS.Ok); break;
      case BluetoothErrorCode.Error: result = Localization.Text(IDS.Fehlertitel) + thetext; break;
      case BluetoothErrorCode.Cancelled: result = Localization.Text(IDS.Abbruch_durch_Benutzer); break;
      case BluetoothErrorCode.NotSupported: result = Localization.Text(IDS.BtError_NotSupported) + thetext; break;
      case BluetoothErrorCode.NotActive: result = Localization.Text(IDS.Bluetooth_ist_nicht_aktiv) + thetext; break;
      case BluetoothErrorCode.LocationDenied: result = Localization.Text(IDS.BLE_Location_Hint) + thetext; break;
      case BluetoothErrorCode.NotAvailable: result = Localization.Text(IDS.BtError_NotReady) + thetext; break;
      case BluetoothErrorCode.Unreachable: result = Localization.Text(IDS.GeraetNichtErreichbar) + thetext; break;
      case BluetoothErrorCode.FailedToConnect: result = Localization.Text(IDS.VerbindungZumGerätFehlgeschlagen) + thetext; break;
      case BluetoothErrorCode.InvalidMacAddress: result = Localization.Text(IDS.UngueltigeMacAdresse) + thetext; break;
      case BluetoothErrorCode.ServiceNotFound: result = Localization.Text(IDS.BtError_ServiceNotFound) + thetext; break;
      case BluetoothErrorCode.AccessNotGranted: result = Localization.Text(IDS.BtError_AccessDenied) + thetext; break;
      case BluetoothErrorCode.CantReadCharacteristics: result = Localization.Text(IDS.BtError_ReadChar) + thetext; break;
      case BluetoothErrorCode.NoReadCharacteristic: result = Localization.Text(IDS.BtError_RxNotFound) + thetext; break;
      case BluetoothErrorCode.NoWriteCharacteristic: result = Localization.Text(IDS.BtError_TxNotFound) + thetext; break;
      case BluetoothErrorCode.RegisteringError: result = Localization.Text(IDS.BtError_Subscribe) + thetext; break;
      case BluetoothErrorCode.UnauthorizedAccess: result = Localization.Text(IDS.Zugriffsfehler) + thetext; break;
      case BluetoothErrorCode.MtuRequestFailed: result = Localization.Text(IDS.BtError_MtuRequestFailed) + thetext; break;
      case BluetoothErrorCode.DeniedByUser: result = Localization.Text(IDS.BtError_DeniedByUser) + thetext; break;
      case BluetoothErrorCode.PairingFailed: result = Localization.Text(IDS.BtError_PairingFailed) + thetext; break;
      case BluetoothErrorCode.ScanDenied: result = Localization.Text(IDS.BLE_Scan_Hint) + thetext; break;
      // Covers codes without their own case, including integers cast to the enum. When AMsg is set
      // it replaces the generic unknown-error text, and only the number suffix follows, so AMsg is
      // not repeated.
      default: result = (AMsg == "" ? Localization.Text(IDS.Unbekannter_Fehler) : AMsg) + " [EBT" + errorcode + "]"; break;
    }
    return result;
  }
}

/// <summary>
/// Gives boolean views of one state field. Each setter writes State, so On=false gives Off and
/// Off=false gives On, and Success and Failed are paired the same way.
/// </summary>
public class ServiceDiscovering
{
  public ServiceDiscoveringState State;
  public string Text;

  public ServiceDiscovering()
  {
    State = ServiceDiscoveringState.Off;
    Text = "";
  }
  public bool On { get => State == ServiceDiscoveringState.On; set => State = value ? ServiceDiscoveringState.On : ServiceDiscoveringState.Off; }
  public bool Off { get => State == ServiceDiscoveringState.Off; set => State = value ? ServiceDiscoveringState.Off : ServiceDiscoveringState.On; }
  public bool Success { get => State == ServiceDiscoveringState.Success; set => State = value ? ServiceDiscoveringState.Success : ServiceDiscoveringState.Failed; }
  public bool Failed { get => State == ServiceDiscoveringState.Failed; set => State = value ? ServiceDiscoveringState.Failed : ServiceDiscoveringState.Success; }

}
/// <summary>
/// Value type, so assigning it copies every field. Reset sets Dual type, empty strings, Internal
/// read mode, speed 19200 and no flags.
/// </summary>
public struct BluetoothDeviceInfoParameter
{
  public BluetoothType Type;
  public string Name;
  public string Identifier;
  public string CustomName;
  public BluetoothReadMode ReadMode;
  public int ReadSpeed;
  public BluetoothDeviceFlag Flags;

  public void Reset()
  {
    Type = BluetoothType.Dual;
    Name = "";
    Identifier = "";
    CustomName = "";
    ReadMode = BluetoothReadMode.Internal;
    ReadSpeed = 19200;
    Flags = BluetoothDeviceFlag.None;
  }
}

public class BluetoothDeviceInfo
{
  /// <summary>
  /// Because the parameter block is a struct, the properties below write straight into this field.
  /// Assigning Parameter from another device copies the values rather than sharing them, which
  /// UpdateCustomInfo relies on.
  /// </summary>
  public BluetoothDeviceInfoParameter Parameter;

  public BluetoothDeviceInfo()
  {
    // A new struct field has null strings, and Reset replaces them with empty ones before
    // MacAddress or Title read them.
    Parameter.Reset();
  }

  public BluetoothType Type { get => Parameter.Type; set => Parameter.Type = value; }
  public string Name { get => Parameter.Name; set => Parameter.Name = value; }
  public string Identifier { get => Parameter.Identifier; set => Parameter.Identifier = value; }
  public string CustomName { get => Parameter.CustomName; set => Parameter.CustomName = value; }
  public BluetoothReadMode ReadMode { get => Parameter.ReadMode; set => Parameter.ReadMode = value; }
  public int ReadSpeed { get => Parameter.ReadSpeed; set => Parameter.ReadSpeed = value; }

  public bool IsSameDevice(BluetoothDeviceInfo device)
  {
    // Two devices match when their types are equal and their identifiers are equal ignoring case.
    // A null argument never matches.
    return (device != null) && (device.Type == Type) && (String.Compare(device.Identifier, Identifier, true) == 0);
  }

  public string Title
  {
    get
    {
      // Falls back from the custom name to the reported name, then to the localized unknown-device
      // text.
      if (string.IsNullOrEmpty(CustomName))
      {
        if (!string.IsNullOrEmpty(Name))
          return Name;
        else
          return Localization.Text(IDS.Unbekanntes_Gerät);
      }
      else
        return CustomName;
    }
  }

  public string InfoText
  {
    get
    {
      // LE devices show the localized internal text whatever ReadMode says. Other types show BTA
      // or CL from ReadMode, and any MAC address found is added in parentheses.
      string mode = IsBLE ? Localization.Text(IDS.Internal) : (ReadMode == BluetoothReadMode.BTA ? "BTA" : "CL");
      var address = MacAddress;
      if (!string.IsNullOrEmpty(address))
        mode += " (" + address + ")";
      return mode;
    }
  }

  public string MacAddress
  {
    get
    {
      // An identifier containing a colon is taken to end in a 17-character MAC address. A longer
      // one is cut to that tail: a 25-character identifier yields its characters 8 to 24. A
      // shorter one is returned whole, and one without a colon gives an empty string.
      string result = Identifier;
      if (result.Contains(":"))
      {
        if (result.Length > 17)
          result = result.Substring(result.Length - 17, 17);
      }
      else
        result = "";
      return result;
    }
  }

  /// <summary>
  /// Same extraction as MacAddress for any string, but returns def instead of an empty string when
  /// there is no colon.
  /// </summary>
  public static string MacAddressFromIdentifier(string identifier, string def = "")
  {
    string result = identifier;
    if (result.Contains(":"))
    {
      if (result.Length > 17)
        result = result.Substring(result.Length - 17, 17);
    }
    else
      result = def;
    return result;
  }

  /// <summary>
  /// Setting either to false leaves Type unchanged; only true switches it.
  /// </summary>
  public bool IsClassic { get => Type == BluetoothType.Classic; set { if (value) Type = BluetoothType.Classic; } }
  public bool IsBLE { get => Type == BluetoothType.LE; set { if (value) Type = BluetoothType.LE; } }

  public static string TypeAsText(BluetoothType bttype, string def = "")
  {
    string result;
    switch (bttype)
    {
      case BluetoothType.Classic: result = Localization.Text(IDS.BT_Classic); break;
      case BluetoothType.LE: result = Localization.Text(IDS.BT_LowEnergy); break;
      // Dual appends " + LE" to the classic text instead of having its own localized string.
      case BluetoothType.Dual: result = Localization.Text(IDS.BT_Classic) + " + LE"; break;
      default: result = def; break;
    }
    return result;
  }
  public bool ShowAlways
  {
    get => (Parameter.Flags & BluetoothDeviceFlag.ShowAlways) > 0;
    // Sets or clears only the ShowAlways bit and leaves the other flags as they are.
    set { if (value) Parameter.Flags |= BluetoothDeviceFlag.ShowAlways; else Parameter.Flags &= ~BluetoothDeviceFlag.ShowAlways; }
  }

  /// <summary>
  /// Copies only user-chosen settings, never type, name or identifier. A null source leaves the
  /// device unchanged, which GetCustomerSettings relies on when no entry matches.
  /// </summary>
  public void CopyCustomerSettings(BluetoothDeviceInfo source)
  {
    if (source != null)
    {
      CustomName = source.CustomName;
      ReadMode = source.ReadMode;
      ReadSpeed = source.ReadSpeed;
      ShowAlways = source.ShowAlways;
    }
  }
}


/// <summary>
/// CopyFrom copies the delegate references, so the source and this instance then call the same
/// handlers. A null source clears both handlers.
/// </summary>
public class BluetoothEvents
{
  public Action<BluetoothState> OnNotifyState;
  public Action<BluetoothDeviceInfo> OnDeviceFound;

  public BluetoothEvents()
  {
    Reset();
  }
  public BluetoothEvents(BluetoothEvents ASource)
  {
    Reset();
    CopyFrom(ASource);
  }

  public void Reset()
  {
    OnNotifyState = null;
    OnDeviceFound = null;
  }
  public void CopyFrom(BluetoothEvents ASource)
  {
    if (ASource != null)
    {
      OnNotifyState = ASource.OnNotifyState;
      OnDeviceFound = ASource.OnDeviceFound;
    }
    else
      Reset();
  }

  public void NotifyState(BluetoothState AState)
  {
    // Exceptions from the state handler are swallowed, so a throwing listener does not interrupt
    // StartScan, StopScan or ContinueSearch. DeviceFound does not catch, so exceptions from it
    // reach the caller.
    try
    { OnNotifyState?.Invoke(AState); }
    catch
    { }
  }
  public void DeviceFound(BluetoothDeviceInfo ADevice)
  {
    OnDeviceFound?.Invoke(ADevice);
  }
}


public class BluetoothScanParams
{
  public BluetoothType Type;
  public bool Reset;
  public int Period;
  public bool Agressive;
  public BluetoothType Bonded;
  public BluetoothType Connected;
  public bool CheckService;

  /// <summary>
  /// Defaults to a Dual scan with Period 10000, aggressive mode on and no service check.
  /// </summary>
  public BluetoothScanParams()
  {
    Type = BluetoothType.Dual;
    Reset = false;
    Period = 10000;
    Agressive = true; //this is more efficient as LE scan is slow
    CheckService = false;
    Bonded = BluetoothType.Dual;
    Connected = BluetoothType.Dual;
  }
}

public class BluetoothManager : IDisposable
{
  /// <summary>
  /// User settings per device, matched by identifier. The lookups below differ in whether they
  /// ignore case and whether they also require a matching type.
  /// </summary>
  public List<BluetoothDeviceInfo> CustomInfos;

  private bool disposed = false;
  public BluetoothScanParams ScanParams;
  protected BluetoothType currentsearchtype;

  protected bool clScanning;
  protected bool leScanning;
  protected BluetoothEvents events; //events raised on the UI thread
  public int MTU = 243;

  public BluetoothManager()
  {
    events = new BluetoothEvents();
    ScanParams = new BluetoothScanParams();
    CustomInfos = new List<BluetoothDeviceInfo>();
  }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this); //Finalize method will not have to be called for this object
  }
  /// <summary>
  /// Only marks the object as disposed; later calls do nothing further.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (!disposed)
    {
      disposed = true;
    }
  }

  //virtual methodenImplementierung; einfacher zugriff ueber allgemeinen Type
  public BluetoothEvents Events //raised on the UI thread
  {
    get => events;
    // Assigning copies the handlers into the existing instance instead of replacing it, so a
    // reference obtained earlier from the getter stays current. Assigning null clears both
    // handlers.
    set => events.CopyFrom(value);
  }
  public virtual bool BluetoothEnabled()
  {
    return false;
  }
  public virtual bool LowEnergySupported()
  {
    return false;
  }
  public virtual async System.Threading.Tasks.Task<int> CheckBluetoothPermissions(bool request, BluetoothType bttype)
  {
    // Completes at once with 0 and requests nothing.
    return await System.Threading.Tasks.Task.FromResult(0);
  }

  /// <summary>
  /// Stops any running scan first, so listeners get SearchStopped before SearchStarted. Then it
  /// stores scanparams by reference. An LE scan runs only the LE pass. Classic and Dual scans start
  /// with the classic pass, and a Dual scan moves on to LE in ContinueSearch.
  /// </summary>
  public virtual void StartScan(BluetoothScanParams scanparams)
  {
    StopScan();
    events.NotifyState(BluetoothState.SearchStarted);

    ScanParams = scanparams;
    if (ScanParams.Type == BluetoothType.LE)
      StartScanLE();
    else
      StartScanClassic();
  }

  public bool IsScanning { get => clScanning || leScanning; }

  protected virtual void StartScanClassic()
  {
    currentsearchtype = BluetoothType.Classic;
    ContinueSearch();
  }

  protected virtual void StartScanLE()
  {
    currentsearchtype = BluetoothType.LE;
    ContinueSearch();
  }

  public virtual void StopScan()
  {
    clScanning = false;
    leScanning = false;
    events.NotifyState(BluetoothState.SearchStopped);
  }

  /// <summary>
  /// Called when a pass ends. After the classic pass of a Dual scan it starts the LE pass; in every
  /// other case it clears both flags and reports SearchCompleted. In this base class passes end at
  /// once, so a Dual scan runs StartScanClassic, ContinueSearch, StartScanLE, ContinueSearch and
  /// then SearchCompleted in one call chain.
  /// </summary>
  protected virtual void ContinueSearch()
  {
    if ((ScanParams.Type == BluetoothType.Dual) && (currentsearchtype == BluetoothType.Classic))
    {
      clScanning = false;
      StartScanLE();
    }
    else
    {
      clScanning = false;
      leScanning = false;
      events.NotifyState(BluetoothState.SearchCompleted);
    }
  }

  protected virtual void NotifyDeviceFound(BluetoothDeviceInfo ADeviceInfo)
  {
    events.OnDeviceFound?.Invoke(ADeviceInfo);
  }

  /// <summary>
  /// Returns a new device whose Params are copied from AParams.
  /// </summary>
  public virtual BluetoothDevice CreateDevice(CommDeviceParams AParams)
  {
    var result = new BluetoothDevice();
    result.Params.CopyFrom(AParams);
    return result;
  }

  /// <summary>
  /// The first entry whose identifier matches ignoring case, of any type, supplies the name, read
  /// mode and speed. ShowAlways is not copied. Returns whether a match was found.
  /// </summary>
  public bool GetCustomInfo(BluetoothDeviceInfo device)
  {
    for (int i = 0; i < CustomInfos.Count; i++)
    {
      var ci = CustomInfos[i];
      if (String.Compare(device.Identifier, ci.Identifier, true) == 0)
      {
        device.CustomName = ci.CustomName;
        device.ReadMode = ci.ReadMode;
        device.ReadSpeed = ci.ReadSpeed;

        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Unlike GetCustomInfo, this needs an equal type and a case-sensitive identifier match, and it
  /// also copies ShowAlways. With no match the device is left as it is.
  /// </summary>
  public void GetCustomerSettings(BluetoothDeviceInfo deviceinfo)
  {
    BluetoothDeviceInfo source = null;
    for (int i = 0; i < CustomInfos.Count; i++)
    {
      if (CustomInfos[i].Type == deviceinfo.Type && string.Compare(CustomInfos[i].Identifier, deviceinfo.Identifier) == 0)
      {
        source = CustomInfos[i];
        break;
      }
    }
    deviceinfo.CopyCustomerSettings(source);
  }
  public BluetoothDeviceInfo FindCustomInfo(string identifier)
  {
    // A blank or whitespace identifier returns null without searching. Otherwise it matches
    // ignoring case and ignores the type.
    if (string.IsNullOrWhiteSpace(identifier))
      return null;

    for (int i = 0; i < CustomInfos.Count; i++)
    {
      var ci = CustomInfos[i];
      if (string.Compare(identifier, ci.Identifier, true) == 0)
      {
        return ci;
      }
    }
    return null;
  }

  /// <summary>
  /// Matches case-sensitively on any type, and returns -1 when nothing matches.
  /// </summary>
  public int FindCustomInfoIndex(string identifier)
  {
    for (int i = 0; i < CustomInfos.Count; i++)
    {
      if (string.Compare(CustomInfos[i].Identifier, identifier) == 0)
      {
        return i;
      }
    }
    return -1;
  }

  public int FindCustomInfoIndex(BluetoothDeviceInfo deviceinfo)
  {
    for (int i = 0; i < CustomInfos.Count; i++)
    {
      if (CustomInfos[i].Type == deviceinfo.Type && string.Compare(CustomInfos[i].Identifier, deviceinfo.Identifier) == 0)
      {
        return i;
      }
    }
    return -1;
  }


  /// <summary>
  /// Matches case-sensitively; the returned Title applies its own name fallbacks.
  /// </summary>
  public string FindCustomInfoTitle(string identifier, string def = "")
  {
    for (int i = 0; i < CustomInfos.Count; i++)
    {
      if (string.Compare(CustomInfos[i].Identifier, identifier) == 0)
      {
        return CustomInfos[i].Title;
      }
    }
    return def;
  }

  /// <summary>
  /// Updates every entry whose identifier matches ignoring case, not only the first. It returns
  /// true only if the last match differed in custom name (compared case-sensitively), read mode or
  /// speed. Type and ShowAlways of existing entries stay as they are. With no match and add set, it
  /// appends a copy of the whole parameter block and returns true, and later changes to device do
  /// not reach that copy. With no match and add false it returns false.
  /// </summary>
  public bool UpdateCustomInfo(BluetoothDeviceInfo device, bool add = true)
  {
    if (device == null)
      return false;

    var result = false;
    BluetoothDeviceInfo ci;
    for (int i = 0; i < CustomInfos.Count; i++)
    {
      ci = CustomInfos[i];
      if (String.Compare(device.Identifier, ci.Identifier, true) == 0)
      {
        add = false;
        result = (String.Compare(ci.CustomName, device.CustomName) != 0) ||
          (ci.ReadMode != device.ReadMode) ||
          (ci.ReadSpeed != device.ReadSpeed);

        ci.CustomName = device.CustomName;
        ci.ReadMode = device.ReadMode;
        ci.ReadSpeed = device.ReadSpeed;
      }
    }
    if (add)
    {
      ci = new BluetoothDeviceInfo() { Parameter = device.Parameter };
      CustomInfos.Add(ci);
      result = true;
    }
    return result;
  }
}


/// <summary>
/// Bluetooth connection built on CommDevice. It remembers the target it is connected to, treats
/// classic links as RFC-capable and serves reads from a local byte buffer that DoDataReceive fills.
/// </summary>
public class BluetoothDevice : CommDevice
{
  protected string address;

  protected ByteBuffer inputbuffer;
  /// <summary>
  /// ConnectAsync compares this with Params.BT.Type, and a different configured type forces a
  /// reconnect.
  /// </summary>
  protected BluetoothType type = BluetoothType.LE;

  public BluetoothDevice()
  {
    inputbuffer = new ByteBuffer();
  }

  protected override bool RfcAble => Params.BT.Type == BluetoothType.Classic;
  public override bool LowEnergyMode => Params.BT.Type == BluetoothType.LE;
  public override bool BaudIsVariable => RfcEnabled;
  /// <summary>
  /// A search baud applies only when RFC is enabled; otherwise it is 0.
  /// </summary>
  public override int InitSearchBaud => RfcEnabled ? Params.InitSearchBaud : 0;

  protected override async System.Threading.Tasks.Task<bool> ConnectAsync(bool ANew, EventHandler<CommResultEventArgs> AOnFinished, System.Threading.CancellationToken AToken)
  {
    CommResultEventArgs res = new CommResultEventArgs(this);
    RfcState = 0;

    bool targetcheck = !string.IsNullOrEmpty(Params.Target);
    bool cannecked = !string.IsNullOrEmpty(address);
    // A new connection is needed when ANew is set, when the configured type differs, when no
    // address is remembered, or when the remembered address is not the current Target.
    bool bconnect = ANew || (Params.BT.Type != type) || !cannecked;
    if (targetcheck && cannecked)
      bconnect |= (Params.Target != address);

    // An open link is dropped when a new connection is needed or no Target is set. For example,
    // connected with an empty Target, it disconnects and then reports the invalid-MAC text.
    // Connected to the same Target with the same type, it neither disconnects nor connects and
    // reports OK.
    bool targetgs = bconnect || !targetcheck;
    bconnect |= !Connected;
    // Connecting also happens when there is no link, but never without a Target.
    bconnect &= targetcheck;

    BluetoothResult btres = new BluetoothResult();
    if (targetgs && Connected)
    {
      await DoDisconnectAsync(btres, AToken);
      await System.Threading.Tasks.Task.Delay(500);
    }
    if (bconnect)
    {
      Display.WriteStateMsg(Localization.Text(IDS.Anwaehlen) + ": " + Params.TargetName);
      Log.Write("Connect to " + Params.TargetName);
      await DoConnectAsync(Params.Target, btres, AToken);
      res.Success = btres.Success;
      res.Text = btres.ToString();

      // The target is remembered only on success. On failure it is cleared, so the next call
      // reconnects.
      address = res.Success ? Params.Target : "";
      if (res.Success && RfcEnabled)
        RfcInit();
    }
    else if (string.IsNullOrEmpty(Params.Target))
    {
      res.Success = false;
      res.Text = Localization.Text(IDS.UngueltigeMacAdresse);
    }
    else if (Connected)
    {
      res.Success = true;
      res.Text = Localization.Text(IDS.Ok);
    }
    else
    {
      res.Success = true;
      res.Text = Localization.Text(IDS.Verbindenfehler);
    }
    AOnFinished?.Invoke(this, res);
    return res.Success;
  }

  /// <summary>
  /// The base version does no radio work and returns false, leaving AResult at OK. ConnectAsync
  /// reads only AResult, not the returned bool.
  /// </summary>
  protected virtual async System.Threading.Tasks.Task<bool> DoConnectAsync(string ATarget, BluetoothResult AResult, System.Threading.CancellationToken AToken)
  {
    await System.Threading.Tasks.Task.Run(() => { });
    return false;
  }

  /// <summary>
  /// Always returns true and reports btres.Msg rather than the full ToString text.
  /// </summary>
  protected override async System.Threading.Tasks.Task<bool> DisconnectAsync(EventHandler<CommResultEventArgs> AOnFinished, System.Threading.CancellationToken AToken)
  {
    CommResultEventArgs result = new CommResultEventArgs(this);
    BluetoothResult btres = new BluetoothResult();
    await DoDisconnectAsync(btres, AToken);
    result.Success = btres.Success;
    result.Text = btres.Msg;
    AOnFinished?.Invoke(null, result);
    return true;
  }

  protected virtual async System.Threading.Tasks.Task<bool> DoDisconnectAsync(BluetoothResult AResult, System.Threading.CancellationToken AToken)
  {
    await System.Threading.Tasks.Task.Run(() => { });
    return false;
  }

  protected override void DoPurge(bool inbuf, bool outbuf)
  {
    // Waits briefly, then empties only the local input buffer.
    Sys.Core.Delay(100);
    inputbuffer.Purge();
  }

  protected override bool DoInputCheck()
  {
    // Calls DoDataReceive to fetch new data only when the buffer is empty, then reports whether
    // data is available.
    if (!inputbuffer.DataAvailable())
      DoDataReceive();
    return inputbuffer.DataAvailable();
  }

  protected virtual void DoDataReceive()
  { }

  protected override bool DoByteRead(ref byte data, int timeout)
  {
    // Reads from the buffer without waiting; timeout is not used here.
    return inputbuffer.GetByte(ref data);
  }

  protected override bool DoOutputCheck()
  {
    return true;
  }
}

/// <summary>
/// Title comes from the virtual ConTypeTitle. ImageID asks a static callback shared by all
/// instances, passing the unknown connection state, and is null while no callback is set.
/// </summary>
public class ConTypeInfo
{
  public ConType ConType;
  public ConTypeInfo(ConType contype)
  {
    ConType = contype;
  }
  public string Title { get => ConTypeTitle(ConType); }
  public virtual string ConTypeTitle(ConType contype)
  {
    string result;
    switch (contype)
    {
      case ConType.USB: result = Localization.Text(IDS.USB); break;
      case ConType.Serial: result = Localization.Text(IDS.Direktanschluss); break;
      case ConType.BT: result = Localization.Text(IDS.DrahtloseVerbindung); break;
      case ConType.INet: result = Localization.Text(IDS.Internet) + "/WLAN"; break;
      default: result = "?"; break;
    }
    return result;
  }

  static private Func<ConType, CommConnectionState, string> onGetImageID;
  static public Func<ConType, CommConnectionState, string> OnGetImageID
  {
    get { return onGetImageID; }
    set { onGetImageID = value; }
  }

  public string ImageID
  {
    get => OnGetImageID != null ? OnGetImageID(ConType, CommConnectionState.unknown) : null;
  }
}

/// <summary>
/// Lookups by type return the first match. Missing types and out-of-range indexes return -1 or the
/// given default.
/// </summary>
public class SupportedConTypes : List<ConTypeInfo>
{
  public void Add(ConType contype)
  {
    Add(new ConTypeInfo(contype));
  }
  public int IndexOf(ConType contype)
  {
    for (int i = 0; i < Count; i++)
      if (this[i].ConType == contype)
        return i;
    return -1;
  }
  public ConType ValueAt(int index, ConType def = ConType.None)
  {
    if (index < 0 || index >= Count)
      return def;
    return this[index].ConType;
  }

  public string TitleOf(ConType contype, string def = "")
  {
    for (int i = 0; i < Count; i++)
      if (this[i].ConType == contype)
        return this[i].Title;
    return def;
  }

  public string TitleAt(int index, string def = "")
  {
    if (index < 0 || index >= Count)
      return def;
    return this[index].Title;
  }
}

public class ConDeviceInfo
{
  public DeviceClass DevClass;
  public string Title;
  public ConDeviceInfo(DeviceClass devclass, string title)
  {
    DevClass = devclass;
    Title = title;
  }
}

public class CommModuleInfo
{
  public int ID = -1;
  public int Index = -1;
  public CommModuleOrigin Origin;
  public string Title = "";
}

}
