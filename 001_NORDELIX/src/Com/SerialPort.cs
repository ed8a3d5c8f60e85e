/*
 * Sets up serial-port communication: a result object that holds an error code and message and
 * renders them as localized text, a port descriptor that builds a display title, a manager that
 * creates devices from a parameter set, and a device that decides whether to drop and reopen its
 * port. SerialPortDevice.ConnectAsync compares the configured port with the port it last used,
 * disconnects first when needed and waits 500 ms, then calls the virtual DoConnectAsync. The base
 * DoConnectAsync and DoDisconnectAsync only return false. Outcomes reach the caller through the
 * returned bool and the optional AOnFinished callback.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using System.Threading.Tasks;

namespace NORDELIX.Com
{
  public class SerialPortResult
  {
    public SerialPortErrorCode Code;
    public string Msg = "";

    public SerialPortResult()
    { }
    
    public void Reset()
    {
      Code = SerialPortErrorCode.OK;
      Msg = "";
    }

    public bool Success
    { 
      get { return Code == SerialPortErrorCode.OK; }
      set { Code = SerialPortErrorCode.OK; }
    }

    public override string ToString()
    { return ErrorText( Code, Msg ); }

    /// <summary>
    /// Only the Error case and unlisted codes add the numeric code; Error also adds the message on
    /// a new line. For example, an unlisted code with value 7 and an empty message yields the
    /// unknown-error text followed by " [ESP7]".
    /// </summary>
    public static string ErrorText( SerialPortErrorCode errorcode, string msg )
    {
      int ival = (int) errorcode;
      string ss = " [ESP" + ival.ToString() + "]";
      if (msg != "")
        ss += Environment.NewLine + msg;
      switch (errorcode)
      {
        case SerialPortErrorCode.OK: return Localization.Text(IDS.Ok);
        case SerialPortErrorCode.Error: return Localization.Text(IDS.Fehlertitel) + ss;
        case SerialPortErrorCode.Cancelled: return Localization.Text(IDS.Abbruch_durch_Benutzer);
        case SerialPortErrorCode.NotSupported: return Localization.Text(IDS.SerialError_NotSupported);
        case SerialPortErrorCode.FailedToOpen: return Localization.Text(IDS.SerialError_FailedToOpen);
        default: return (msg == ""? Localization.Text(IDS.Unbekannter_Fehler): msg) + " [ESP" + ival.ToString() + "]";
      }
    }
  }

  public class SerialPortInfo
  {
    public int Port;
    public bool USB;
    public bool Available;

    public SerialPortInfo( int port )
    {
      Port = port;
    }

    public string Title
    {
      get
      {
        // A negative port stands for automatic selection. Otherwise an unavailable port is shown
        // in lower case, e.g. Port 3, USB true, Available false gives "com3 (USB)".
        if (Port >= 0)
        {
          string ss = Available ? "COM" : "com";
          ss += Port.ToString();
          if (USB)
            ss += " (USB)";
          return ss;
        }
        return Localization.Text( IDS.Automatisch );
      }
    }
  }

  public class SerialPortManager
  {
    public SerialPortManager()
    { }

    /// <summary>
    /// The new device gets its own copy of the parameters, so later changes to the source set do
    /// not reach it.
    /// </summary>
    public virtual SerialPortDevice CreateDevice( CommDeviceParams parameter )
    {
      SerialPortDevice result = new SerialPortDevice();
      result.Params.CopyFrom( parameter );
      return result;
    }

    public virtual List<int> AvailableComPorts()
    { return new List<int>(); }
  }

  public class SerialPortDevice : CommDevice
  {
    protected int comnumber;
    protected int combaud;
    protected SerialPortState state;

    public SerialPortDevice()
    {
      comnumber = -1;
      combaud = 0;
      ConType = ConType.Serial;
      state = SerialPortState.Disconnected;
    }

    /// <summary>
    /// This is constant false, so RfcAble is false, BaudIsVariable is true and InitSearchBaud
    /// passes Params.InitSearchBaud through.
    /// </summary>
    bool bluetooth { get { return false; } }

    protected override bool RfcAble
    { get { return bluetooth; } }

    public override bool BaudIsVariable
    {
      get
      {
        if (!bluetooth)
          return true;
        return RfcEnabled;
      }
    }

    public override Int32 InitSearchBaud
    {
      get
      {
        if (!BaudIsVariable)
          return 9600;
        return Params.InitSearchBaud;
      }
    }

    public override int CurrentBaud
    {
      get
      {
        if (!RfcEnabled)
          return combaud;
        return RfcBaud;
      }
    }

    public override bool Connected
    { get { return state == SerialPortState.Connected; } }

    protected override async Task<bool> ConnectAsync(bool ANew, EventHandler<CommResultEventArgs> AOnFinished, CancellationToken AToken)
    {
      CommResultEventArgs result = new CommResultEventArgs(this);
      RfcState = 0;
      // A reconnect is wanted for a forced new connection, when no port has been used yet, or when
      // the configured port differs from comnumber. Example: comnumber 3, Params.Serial.Port 4,
      // currently connected gives connect and disconnect both true, so COM3 is closed, 500 ms
      // pass, then COM4 is opened.
      var connect = ANew;
      if (!connect)
        connect = comnumber <= 0;
      if (!connect)
        connect = Params.Serial.Port != comnumber;
      // A configured port of zero or less also forces a disconnect, even though no new connection
      // follows.
      bool disconnect = connect | Params.Serial.Port <= 0;
      if (!connect)
        connect = !Connected;
      // Whatever the earlier checks decided, no connection is attempted without a positive port
      // number.
      if (connect)
        connect = Params.Serial.Port > 0;

      // The port opens at 115200 baud when RFC is enabled and at 9600 otherwise.
      int initbaud = RfcEnabled ? 115200 : 9600;

      SerialPortResult res = new SerialPortResult();
      if (disconnect && Connected)
      {
        await DoDisconnectAsync(res, AToken);
        // The pause gives the old port time to close before it is reopened.
        await Task.Delay(500);
      }
      if (connect)
      {
        Display.WriteStateMsg(Localization.Text(IDS.OeffneSchnittstelle) + ": COM" + Params.Serial.Port.ToString());
        await DoConnectAsync(Params.Serial.Port, initbaud, res, AToken);
        result.Success = res.Success;
        result.Text = res.ToString();
        if (result.Success && RfcEnabled)
          RfcInit();
      }
      else
      {
        if (Params.Serial.Port <= 0)
        {
          result.Success = false;
          result.Text = Localization.Text(IDS.UngueltigePortnummer);
        }
        else if (Connected)
        {
          result.Success = true;
          result.Text = Localization.Text(IDS.Ok);
        }
        else
        {
          result.Success = true;
          result.Text = Localization.Text(IDS.Verbindenfehler);
        }
      }
      if (AOnFinished != null)
        AOnFinished(this, result);
      return result.Success;
    }

    protected virtual async Task<bool> DoConnectAsync(int port, int baud, SerialPortResult result, CancellationToken AToken)
    {
      await Task.Run(() =>
      {
      });
      return false;
    }

    /// <summary>
    /// This always returns true. The callback receives a null sender and only the raw message, not
    /// the formatted error text.
    /// </summary>
    protected override async Task<bool> DisconnectAsync(EventHandler<CommResultEventArgs> AOnFinished, CancellationToken AToken)
    {
      CommResultEventArgs result = new CommResultEventArgs(this);
      SerialPortResult res = new SerialPortResult();
      await DoDisconnectAsync(res, AToken);
      result.Success = res.Success;
      result.Text = res.Msg;
      if (AOnFinished != null)
        AOnFinished(null, result);
      return true;
    }

    protected virtual async Task<bool> DoDisconnectAsync(SerialPortResult result, CancellationToken AToken)
    {
      await Task.Run(() =>
      {
        return;
      });
      return false;
    }

  }

}
