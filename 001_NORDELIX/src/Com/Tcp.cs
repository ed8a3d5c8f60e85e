/*
 * Implements the communication device over a TCP socket. TcpDevice records the host, port and RFC
 * mode of its last successful connection in TcpCurrentSettings, and ConnectAsync compares them
 * with Params.INet to decide whether to close and reopen the socket. DoConnectAsync builds a fresh
 * TcpClient for every attempt and blocks for up to the connect timeout. The read and write
 * overrides work on the NetworkStream, set timeouts per call, swallow exceptions and report
 * failure as false or 0. Baud values mean something only while RFC is enabled.
 */
using System;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;


namespace NORDELIX.Com
{
  public class TcpManager
  {
    public TcpDevice CreateDevice( CommDeviceParams parameter )
    {
      TcpDevice result = new TcpDevice();
      result.Params.CopyFrom( parameter );
      return result;
    }
  }

  /// <summary>
  /// These are the settings of the last successful connection. Reset marks them all invalid, which
  /// forces the next ConnectAsync to reconnect.
  /// </summary>
  class TcpCurrentSettings
  {
    public string Host;
    public int Port;
    public int RfcMode;

    public TcpCurrentSettings()
    { Reset(); }

    public void Reset()
    {
      Host = "";
      Port = -1;
      RfcMode = -1;
    }

    public bool HostIsValid { get { return !string.IsNullOrWhiteSpace( Host ); } }
    public bool PortIsValid { get { return Port > 0; } }
  }

  public class TcpDevice : CommDevice
  {
    private TcpClient tcpclient;
    private NetworkStream stream;
    private TcpCurrentSettings props;

    public TcpDevice()
    {
      tcpclient = new TcpClient();
      props = new TcpCurrentSettings();
      stream = null;
    }

    public override bool InternetMode
    { get { return true; } }

    protected override bool RfcAble
    { get { return true; } }

    public override bool BaudIsVariable
    {
      get { return RfcEnabled; }
    }

    public override Int32 InitSearchBaud
    {
      get
      {
        if (!RfcEnabled)
          return 0;
        return Params.InitSearchBaud;
      }
    }

    public override int CurrentBaud
    {
      get
      {
        if (!RfcEnabled)
          return 0;
        return RfcBaud;
      }
    }

    public override bool Connected
    {
      get { return tcpclient != null && tcpclient.Client != null && tcpclient.Client.Connected; }
    }

    protected override async Task<bool> ConnectAsync(bool ANew, EventHandler<CommResultEventArgs> AOnFinished, CancellationToken AToken)
    {
      CommResultEventArgs result = new CommResultEventArgs(this);
      CommResult res = new CommResult();
      RfcState = 0;
      var rfcm = RfcEnabled ? 1 : 0;
      // Each check runs only while no reconnect reason has been found yet. The host comparison
      // ignores case, so "Host" and "host" count as the same target. RfcMode is -1 after Reset,
      // and rfcm is 0 or 1, so the first connect after a reset always reconnects.
      var connect = ANew;
      if (!connect)
        connect = !(props.HostIsValid);
      if (!connect)
        connect = props.HostIsValid && (string.Compare(props.Host, Params.INet.Host, true) != 0);
      if (!connect)
        connect = !props.PortIsValid;
      if (!connect)
        connect = props.PortIsValid && (props.Port != Params.INet.Port);
      if (!connect)
        connect = props.RfcMode != rfcm;
      // The socket is also dropped when the target host is blank or the port is not positive, even
      // though no new connection follows.
      var disconnect = connect | string.IsNullOrWhiteSpace(Params.INet.Host) | Params.INet.Port <= 0;
      if (!connect)
        connect = !Connected;
      if (connect)
        connect = !string.IsNullOrWhiteSpace(Params.INet.Host);
      if (connect)
        connect = Params.INet.Port > 0;
      if (disconnect && Connected)
      {
        await DoDisconnectAsync(res, AToken);
        // The stored settings are cleared only when the close really took effect.
        if (!Connected)
          props.Reset();
      }
      if (connect)
      {
        Display.WriteStateMsg(Localization.Text(IDS.OeffneSchnittstelle) + ": " + Params.INet.Host + ":" + Params.INet.Port.ToString());
        await DoConnectAsync(Params.INet.Host, Params.INet.Port, Params.Timeout.Connect, res, AToken);
        if (res.Success)
        {
          result.Success = true;
          props.Host = Params.INet.Host;
          props.Port = Params.INet.Port;
          if (RfcEnabled)
            RfcInit();
          props.RfcMode = RfcState;
        }
        else
          result.Text = res.Text;
      }
      else if (!disconnect)
        result.Success = Connected;
      if (AOnFinished != null)
        AOnFinished(this, result);
      return result.Success;
    }

    /// <summary>
    /// Connect failures, timeouts and cancellation all land in result. A cancelled or failed wait
    /// throws and is caught, so its message becomes result.Text. A timed-out wait leaves Success at
    /// its reset value.
    /// </summary>
    private async Task<bool> DoConnectAsync(string host, int port, int timeout, CommResult result, CancellationToken AToken)
    {
      result.Reset();
      try
      {
        // A timeout of zero or less falls back to 5000 ms.
        if (timeout <= 0)
          timeout = 5000;
        tcpclient = new TcpClient();
        // Wait blocks the calling thread until the connect completes, the timeout passes or AToken
        // is cancelled.
        if (tcpclient.ConnectAsync(host, port).Wait(timeout, AToken))
        {
          stream = tcpclient.GetStream();
          await Task.Delay(10, AToken);
          result.Success = Connected;
        }
      }
      catch (Exception ex)
      {
        result.Text = ex.Message;
        stream?.Close();
        stream?.Dispose();
        stream = null;
      }
      return result.Success;
    }

    protected override async Task<bool> DisconnectAsync(EventHandler<CommResultEventArgs> AOnFinished, CancellationToken AToken)
    {
      CommResult res;
      res = new CommResult();
      await DoDisconnectAsync(res, AToken);
      CommResultEventArgs result = new CommResultEventArgs(this, res);
      if (res.Success)
        props.Reset();
      if (AOnFinished != null)
        AOnFinished(null, result);
      return true;
    }

    private async Task<bool> DoDisconnectAsync(CommResult result, CancellationToken AToken)
    {
      result.Reset();
      try
      {
        // The stream gets up to 10 ms to send pending data before it closes. Success is judged by
        // whether the socket still reports itself connected.
        stream?.Close(10);
        stream?.Dispose();
        tcpclient?.Close();
        result.Success = !Connected;
        // CancellationToken.None keeps the settling pause from being cut short by the caller's
        // token.
        await Task.Delay(50, CancellationToken.None);
      }
      catch (Exception ex)
      {
        result.Text = ex.Message;
      }
      return result.Success;
    }

    /// <summary>
    /// Incoming data is discarded by reading once up to the byte count the client reports as
    /// available. All errors are ignored, so purging never throws.
    /// </summary>
    protected override void DoPurge(bool inbuf, bool outbuf)
    {
      try
      {
        if (inbuf)
          if (stream.DataAvailable)
          {
            var data = new byte[tcpclient.Available];
            stream.Read(data, 0, data.Length);
          }
        if (outbuf)
          stream?.Flush();
      }
      catch
      { }
    }

    protected override bool DoInputCheck()
    {
      return tcpclient != null && tcpclient.Available > 0 && stream != null && stream.CanRead;
    }

    /// <summary>
    /// An explicit positive timeout takes priority, then a positive Params.Timeout.Read, and
    /// otherwise -1, which means reads wait without limit. The property is written only when its
    /// value changes.
    /// </summary>
    private void SetStreamReadTimeout(int timeout)
    {
      try
      {
        if (timeout > 0)
        {
          if (stream.ReadTimeout != timeout)
            stream.ReadTimeout = timeout;
        }
        else if(Params.Timeout.Read > 0)
        {
          if (stream.ReadTimeout != Params.Timeout.Read)
            stream.ReadTimeout = Params.Timeout.Read;
        }
        else
        {
          if (stream.ReadTimeout != -1)
            stream.ReadTimeout = -1;
        }
      }
      catch
      { }
    }

    protected override bool DoByteRead(ref byte data, int timeout)
    {
      SetStreamReadTimeout(timeout);
      try
      {
        // ReadByte returns -1 at end of stream. A read timeout throws and is caught, so both cases
        // return false.
        var x = stream.ReadByte();
        if (x >= 0)
        {
          data = (byte)x;
          return true;
        }
      }
      catch
      { }
      return false;
    }

    protected override int DoDataRead(ref byte[] data, int offset, int count, int timeout)
    {
      SetStreamReadTimeout(timeout);
      try
      {
        return stream.Read(data, offset, count);
      }
      catch
      { }
      return 0;
    }

    protected override bool DoOutputCheck()
    {
      return stream != null && stream.CanWrite;
    }

    protected override bool DoByteSend(byte data, int timeout)
    {
      try
      {
        // A negative timeout keeps whatever write timeout was set before.
        if (timeout >= 0)
        {
          if (stream.WriteTimeout != timeout)
            stream.WriteTimeout = timeout;
        }
        byte[] buffer = new byte[] { data };
        stream.Write(buffer, 0, 1);
        return true;
      }
      catch
      { }
      return false;
    }

    protected override int DoDataSend(byte[] data, int offset, int count, int timeout)
    {
      try
      {
        if (timeout >= 0)
        {
          if (stream.WriteTimeout != timeout)
            stream.WriteTimeout = timeout;
        }
        stream.Write(data, offset, count);
        // Write either sends all count bytes or throws, so success reports the full count.
        return count;
      }
      catch
      { }
      return 0;
    }
  }
}
