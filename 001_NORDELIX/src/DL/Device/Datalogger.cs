/*
 * Gives every data logger a common base. Its virtual properties and hooks return neutral values
 * (empty strings, -1, unknown, false or deactivated intervals), and its non-virtual methods run
 * device workflows on top of them. These workflows identify a device class from its raw reply,
 * send and apply parameterisation with proportional progress, receive and send XModem blocks, send
 * HiLo bytes, read measurement data into storage, load cfg and kfg files, read online values and
 * fill export templates. Every exchange, progress update, message and baud change goes through the
 * shared Control object. The public wrappers add readiness checks, baud switching and exception
 * handling, mostly turning failures into false, null or an error result; online reads need
 * PrepareOnlineMode first.
 */
#region Using directives

using System;
using System.Collections.Generic;

#endregion

namespace NORDELIX.DL.Device {

  /// <summary>
  /// Subclasses override the protected Do hooks, the factory methods and the virtual properties,
  /// and the public methods here call them, so changing a base default changes what every workflow
  /// sees for a logger that does not override it.
  /// </summary>
  public class Datalogger {

    // ----------------------------------------------------

    public Control Control;
    /// <summary>
    /// Shared values: Connect clears DevTimeDifference, and ReadData and FillTemplate take
    /// MeasTimeOffset from here.
    /// </summary>
    public CommonVariables Common;
    /// <summary>
    /// Online-mode state; PrepareOnlineMode replaces it and ReadOnlineValues reads and updates it,
    /// so reads return records only after that preparation.
    /// </summary>
    public ReadData.OnlineParameters Online;

    /// <summary>
    /// Configurator made by the latest PrepareParameterisation, kept for subclasses; null until
    /// that method has run.
    /// </summary>
    protected Configurator Configurator;

    // ----------------------------------------------------

    public Datalogger(Control AControl) {
      // All device traffic, baud changes, progress and messages of this class go through this
      // Control instance.
      Control = AControl;
      Common = new CommonVariables();
      Online = new ReadData.OnlineParameters();
    }

    // ----------------------------------------------------

    public virtual void InitSimLogger(Storage.DataStorage storage) {}

    /// <summary>
    /// Base check accepts any address.
    /// </summary>
    public virtual bool IdentityCheck(byte addr) {
      return true;
    }

    /// <summary>
    /// Called by the cfg and kfg loaders when their options ask for a parameter reset.
    /// </summary>
    public virtual void ResetDeviceParameters() {}

    // ----------------------------------------------------

    public Configurator PrepareParameterisation() {

      if (Configurator != null) {
        Configurator = null;
      }

      // CreateConfigurator is the overridable factory, and Prepare must run on the new
      // configurator before the caller gets it.
      Configurator = CreateConfigurator();
      Configurator.Prepare();

      return Configurator;
    }

    // ----------------------------------------


    protected virtual Configurator CreateConfigurator() {
      return new Configurator(this);
    }

    /// <summary>
    /// Sends each entry through SendParameterisation and applies each successful one right after
    /// its send, giving every entry a part of the progress bar proportional to its Size.
    /// </summary>
    public bool SendAndApplyParameterisation(ref List<Parameterisation.Info> parameter) {

      Control.PrepareCancelableProcess();

      double start = 0.0;
      double complete = 0.0;

      // Sum of all sizes, the denominator for each entry's progress share.
      for (int n = 0; n < parameter.Count; n++) {
        complete += parameter[n].Size;
      }

      // Avoids dividing by zero when the list is empty or all sizes are zero; the ranges then have
      // zero width.
      if (complete <= 0) {
        complete = 1;
      }

      bool success = true;

      // Stops at the first failed send: earlier entries are already applied, later ones are
      // neither sent nor applied, and false is returned.
      for (int n = 0; success && n < parameter.Count; n++) {
        Parameterisation.Info info = parameter[n];

        // Sizes 10 and 30 give complete 40, so the first entry gets start 0 and width 0.25, the
        // second start 0.25 and width 0.75.
        Sys.ProgressRange range = new Sys.ProgressRange(start / complete, info.Size / complete);

        success = SendParameterisation(ref info, range);

        // An entry is applied only when the send succeeded and the entry itself was marked
        // successful.
        if (success && info.Success) {
          ApplyParameterisation(info);
        }

        start += info.Size;
      }

      return success;
    }

    public virtual bool SendParameterisation(ref Parameterisation.Info parameter, Sys.ProgressRange progressrange) {
      // The base sends nothing, so SendAndApplyParameterisation stops after its first entry and
      // returns false.
      parameter.Success = false;
      return false;
    }

    /// <summary>
    /// Applies the entries in list order without any device traffic.
    /// </summary>
    public void ApplyParameterisation(List<Parameterisation.Info> parameter) {
      for (int n = 0; n < parameter.Count; n++) {
        ApplyParameterisation(parameter[n]);
      }
    }

    public virtual void ApplyParameterisation(Parameterisation.Info parameter) {}

    // ----------------------------------------------------

    public virtual bool Restart(DateTime ACurrentTime, bool AApplyNew = false) {
      return true;
    }

    // ----------------------------------------------------

    public virtual Specialization.Specialization Specialization {
      get {
        // A new object is built on every read, using the current DevClass and no variation.
        return new Specialization.Specialization(DevClass, new DeviceStruct(256)) {
          Variation = DL.Specialization.Variation.None
        };
      }
    }

    // ----------------------------------------------------

    protected void SetStateMsg(string AMsg) {
      Control.Display.WriteStateMsg(AMsg);
    }

    // ----------------------------------------

    protected void SetProgress(double AProgress) {
      Control.SetProgress(AProgress);
    }

    protected void SetProgress(double progress, Sys.ProgressRange range) {
      Control.SetProgress(progress, range);
    }

    protected void SetProgress(double progress, double start, double width) {
      Control.SetProgress(progress, start, width);
    }

    // ----------------------------------------------------

    public virtual byte DevAddress {
      // The base address 0 is what Connect, DoPing, UpdateCommand and the command builders below
      // use unless a subclass overrides it.
      get {
        return 0;
      }
    }

    public virtual DeviceClass DevClass {
      get {
        // The base setter discards the value, so assigning DevClass has no effect unless a
        // subclass overrides it.
        return DeviceClass.unknown;
      } set {}
    }

    /// <summary>
    /// Probes the device at AAddress and infers its class from the layout of its reply; a failed
    /// read, an unmatched layout or a wrong name gives unknown. Exceptions are swallowed and the
    /// class reached so far is returned.
    /// </summary>
    public DeviceClass IdentifyDeviceClass(byte AAddress) {

      DeviceClass result = DeviceClass.unknown;

      Control.ReportActivity(ActivityID.IdentifyDevice);
      try {

        byte v = 0;
        // The first probe's reply decides between the two layouts handled below; if this command
        // cannot be sent, the second probe further down is tried.
        bool done = Control.SendCommand(new DeviceCommand(AAddress, 0, 0));

        if (done) {

          done = Control.ReadByte(ref v);

          if (done) {

            // A leading zero byte starts a variable-length reply: a mode byte, three fixed bytes
            // (five when mode is 1), a zero-terminated field, a zero-terminated name and one
            // trailing byte.
            if (v == 0) {
              byte mode = 0;
              bool n5 = false;
              done = done && Control.ReadByte(ref mode);
              // Modes other than 0 and 1 leave the result unknown.
              if (done && (mode == 0 || mode == 1)) {
                done = done && Control.ReadByte(ref v);
                done = done && Control.ReadByte(ref v);
                done = done && Control.ReadByte(ref v);
                if (mode == 1) {
                  done = done && Control.ReadByte(ref v);
                  done = done && Control.ReadByte(ref v);
                }
                // Skips the first zero-terminated field; its contents are not used.
                do {
                  done = done && Control.ReadByte(ref v);
                } while (done && v != 0);
                // name of device
                int i = 0;
                do {
                  done = done && Control.ReadByte(ref v);
                  // Only the first name character counts: 'P' gives N5, anything else N2.
                  if (done && i == 0) {
                    n5 = (char) v == 'P';
                    i++;
                  }
                } while (done && v != 0);
                // The byte after the name must also arrive before a class is reported.
                done = done && Control.ReadByte(ref v);
                if (done) {
                  result = n5 ? DeviceClass.N5 : DeviceClass.N2;
                }
              }

            } else {

              // A nonzero first byte is byte 0 of a fixed header of up to 64 bytes, whose length
              // is set by its byte 16.
              int info = 64;
              byte[] data = new byte[64];
              data[0] = v;
              for (int i = 1; done && i < info; i++) {
                done = done && Control.ReadByte(ref v);
                data[i] = v;
                // Once byte 16 is in, it shortens the loop: 'Q' reads bytes 0 to 25 (NQ), 'X' or
                // 'P' bytes 0 to 37 (N5), 'L' bytes 0 to 34 (ELS); any other value reads all 64
                // and leaves the class unknown.
                if (i == 16) {
                  switch ((char) data[16]) {
                    case 'Q':
                      info = 26;
                      result = DeviceClass.NQ;
                      break;
                    case 'X':
                    case 'P':
                      info = 38;
                      result = DeviceClass.N5;
                      break;
                    case 'L':
                      info = 35;
                      result = DeviceClass.ELS;
                      break;
                  }
                }
              }
              // One more byte follows the header; if it or any header byte failed, the result is
              // reset to unknown below.
              done = done && Control.ReadByte(ref v);

              if (done) {
                switch (result) {
                  case DeviceClass.N5: {
                    // The first 38 header bytes go into an NX device header, which decides whether
                    // an N5 reply is really an N6.
                    NX.DeviceHeader header = new NX.DeviceHeader();
                    Array.Copy(data, header.Data, 38);
                    if (header.IsN6()) {
                      result = DeviceClass.N6;
                    }
                    break;
                  }
                  case DeviceClass.ELS: {
                    // Bytes 15 to 17 must read ELS, so an 'L' at byte 16 alone is not accepted.
                    string name =
                      "" + ((char) data[15]).ToString() +
                      ((char) data[16]).ToString() +
                      ((char) data[17]).ToString();
                    if (name != "ELS") {
                      result = DeviceClass.unknown; // not a valid device
                    }
                    break;
                  }
                }
              } else {
                result = DeviceClass.unknown;
              }
            }
          }

        } else {

          // Fallback probe when the first command cannot be sent: 53 reply bytes are read, and
          // only a 'Q' at byte 16 identifies N1.
          done = Control.SendCommand(new DeviceCommand(AAddress, 2, 0));

          if (done) {
            char first = '?';
            for (int i = 0; i < 53; i++) {
              done = done && Control.ReadByte(ref v);
              if (i == 16) first = (char) v;
            }
            if (done && first == 'Q') {
              result = DeviceClass.N1;
            }
          }
        }

      } catch {}

      return result;
    }

    public virtual string DevLabel {
      get {
        return "";
      }
    }

    public virtual string DevName {
      get {
        return "";
      }
    }

    public virtual string SerialNumber {
      get {
        return "";
      }
    }

    public virtual Version Version {
      get {
        return new Version(0, 0, 0, 0);
      }
    }

    public virtual Version Firmware {
      get {
        return new Version(0, 0, 0, 0);
      }
    }

    public virtual DateTime ProdDate {
      get {
        return S104.BaseDateTime;
      }
    }

    /// <summary>
    /// A negative value means the size is unknown; FreeMemory and FillTemplate read it, and the
    /// base setter discards assignments.
    /// </summary>
    public virtual long DevMemory {
      get {
        return -1;
      }
      set {}
    }

    public virtual long UsedMemory {
      get {
        return -1;
      }
    }

    /// <summary>
    /// Free memory is DevMemory minus UsedMemory, e.g. 1000 and 250 give 750; if either is negative
    /// the result is -1.
    /// </summary>
    public virtual long FreeMemory {
      get {
        long mem = DevMemory;
        if (mem >= 0) {
          long used = UsedMemory;
          if (used >= 0) {
            return mem - used;
          }
        }
        return -1;
      }
    }

    public virtual string LongText {
      get {
        return "";
      }
      set {}
    }

    public virtual string ShortText {
      get {
        return "";
      }
      set {}
    }

    public virtual bool ExtensionAvailable {
      get {
        return false;
      }
      set {}
    }

    public virtual bool LinearisationAvailable {
      get {
        return false;
      }
      set {}
    }

    public virtual bool TestParameterAvailable {
      get {
        return false;
      }
    }

    public virtual S104 DevTime {
      get {
        return S104.BaseTime;
      } set {}
    }

    public virtual S104 MeasStart {
      get {
        return new S104(-1);
      } set {}
    }

    /// <summary>
    /// ReadData copies MeasDataFrom and MeasDataUntil into the requested time range, so whole-range
    /// and new-data reads depend on the overrides of these getters.
    /// </summary>
    public virtual S104 MeasDataFrom {
      get {
        return new S104(-1);
      }
    }

    public virtual S104 MeasDataUntil {
      get {
        return new S104(-1);
      }
    }

    public virtual bool MeasActive {
      get {
        return true;
      } set {}
    }

    /// <summary>
    /// Interval1 and Interval2 are passed to data reads and written into templates by FillTemplate.
    /// </summary>
    public virtual Interval Interval1 {
      get {
        return Intervals.Deactivated;
      } set {}
    }

    public virtual Interval Interval2 {
      get {
        return Intervals.Deactivated;
      } set {}
    }

    public virtual Interval Interval3 {
      get {
        return Intervals.Deactivated;
      } set {}
    }

    public virtual int BatState {
      get {
        return -1;
      }
    }

    public virtual DateTime BatDate {
      get {
        return new DateTime(0);
      }
    }

    public virtual BatteryMode BatMode {
      get {
        return BatteryMode.Standard;
      }
    }

    public virtual bool BatEmpty {
      get {
        return false;
      }
    }

    /// <summary>
    /// Snapshot of the four battery properties, each read once through its virtual getter.
    /// </summary>
    public BatteryInfo GetBatteryInfo() {
      return new BatteryInfo {
        State = BatState,
        Date = BatDate,
        Mode = BatMode,
        Empty = BatEmpty
      };
    }

    public virtual string Sensorlabel {
      get {
        return "";
      }
    }

    public virtual string StructureString {
      get {
        return "";
      }
    }

    public virtual MeasDataInfo MeasDataInfo {
      get {
        return new MeasDataInfo();
      }
    }

    /// <summary>
    /// True when the property exists, whether or not it is switched on.
    /// </summary>
    public bool Available(PropID id) {
      return GetPropState(id).Available;
    }

    /// <summary>
    /// A property counts as enabled only when it is also available.
    /// </summary>
    public bool Enabled(PropID id) {
      PropState state = GetPropState(id);
      return state.Available && state.Enabled;
    }

    /// <summary>
    /// In the base only Battery is available and enabled; every other id, Ping and TimeWithMSecs
    /// included, reports unavailable.
    /// </summary>
    public virtual PropState GetPropState(PropID id) {
      if (id == PropID.Battery) {
        return new PropState() {
          Available = true,
          Enabled = true
        };
      } else {
        return new PropState() {
          Available = false,
          Enabled = false
        };
      }
    }

    /// <summary>
    /// True only for a non-empty password that Core.PasswordIsValid accepts, so with the base empty
    /// Password it is false.
    /// </summary>
    public bool PasswordNeeded {
      get {
        string pw = Password;
        return pw != "" && Core.PasswordIsValid(pw);
      }
    }

    public virtual string Password {
      get {
        return "";
      }
    }

    public virtual void ApplyTemplate(ExtendedDeviceInfo data) {}

    /// <summary>
    /// Returns the given object unchanged, or a new one when null.
    /// </summary>
    public virtual ExtendedDeviceInfo FillTemplate(ExtendedDeviceInfo data) {
      return data ?? new ExtendedDeviceInfo();
    }

    // ----------------------------------------------------

    public bool SendCommand(DeviceCommand ACommand) {
      // Defaults: not read-only, all at once, purge.
      return SendCommand(ACommand, false, true, true);
    }

    public bool SendCommand(DeviceCommand ACommand, bool AReadOnly) {
      return SendCommand(ACommand, AReadOnly, true, true);
    }

    /// <summary>
    /// Sends only when the connection is ready, switching to the command baud first; a link that is
    /// not ready or any exception yields false.
    /// </summary>
    public bool SendCommand(DeviceCommand ACommand, bool AReadOnly, bool AAllAtOnce, bool APurge) {
      bool ok = false;
      try {
        if (Control.CommReady) {
          Control.ChangeBaud(Control.CommandBaud);
          ok = Control.SendCommand(ACommand, AReadOnly, AAllAtOnce, APurge);
        }
      } catch {
        ok = false;
      }
      return ok;
    }

    // ----------------------------------------------------

    public bool Ping(int timeout) {

      // Returns true without contacting the device when Ping is not available; DoPing repeats that
      // availability check.
      Control.ReportActivity(ActivityID.Ping);

      return
        Available(PropID.Ping) ? DoPing(timeout) : true;
    }

    /// <summary>
    /// Pings at the command baud; when there is no answer it writes an error and, if reconnect is
    /// set, returns the reconnect result instead. Any exception gives false.
    /// </summary>
    public bool Ping(bool reconnect = false, int timeout = 2000) {

      Control.ReportActivity(ActivityID.Ping);

      bool result = true;
      try {
        Control.ChangeToCommandBaud();
        result = DoPing(timeout);
        if (!result) {
          Control.Display.WriteErrorMsg(Localization.Text(IDS.GeraetAntwortetNicht));
          if (reconnect) {
            Control.Display.WriteStateMsg(Localization.Text(IDS.VerbindeNeu));
            result = Control.CommReconnect();
          }
        }
      }
      catch {
        result = false;
      }

      return result;
    }

    protected virtual bool DoPing(int timeout) {
      // A logger without Ping support counts as reachable; otherwise Control.SimplePing probes
      // DevAddress within the timeout.
      return Available(PropID.Ping) ? Control.SimplePing(DevAddress, timeout) : true;
    }

    // ----------------------------------------------------

    public bool Connect() {
      // Uses the overridable DevAddress.
      return Connect(DevAddress);
    }

    public bool Connect(byte address) {
      // The time difference is cleared before every connection attempt, whatever its outcome.
      Common.DevTimeDifference = 0;
      return DoConnect(address);
    }

    protected virtual bool DoConnect(byte address) {
      // The base reports the activity but cannot connect, so Connect returns false unless a
      // subclass overrides this.
      Control.ReportActivity(ActivityID.ConnectWithDevice);
      return false;
    }

    // ----------------------------------------------------

    public virtual bool ReadCurrentVariables() {
      return false;
    }

    // ----------------------------------------------------

    public bool DoReadViaXModem(XModemReadParams parameter, byte[] AData, int ADataSize = -1) {

      // Receives ADataSize bytes (the whole buffer when negative) as 128-byte XModem blocks into
      // AData, reporting progress within the given start and width; returns true only when every
      // expected block arrived.
      SetProgress(0.0, parameter.Progressstart, parameter.Progresswidth);

      // invite to send via XModem
      bool done = Control.SendByte(21); // SRX (to device)
      if (ADataSize < 0) {
        ADataSize = AData.Length;
      }
      // Block count rounded up: 300 bytes give 2 full blocks plus 1, so total 3.
      int total = ADataSize / 128;
      if (ADataSize % 128 != 0) {
        total++;
      }
      // An empty request fails at once, before any block is read.
      done = done && total > 0;
      if (!done) {
        return false;
      }

      // receive via XModem:
      bool aborted = false; // transmission aborted by device (at the end)
      int number = 1;
      int count = 0;
      int remain = ADataSize;
      byte data = 0;
      while (done && !aborted) {
        try {
          // wait for any data
          int trial = 0;
          bool ok;
          do {
            ok = Control.ReadByte(ref data);
            ok = ok && data == 1; // start of header
            aborted = aborted || data == 4; // end of transmission
            trial++;
          } while (trial < 5 && !ok && !aborted);
          if (ok) {
            // header
            XModemBlock block = new XModemBlock(0);
            ok = ok && Control.ReadByte(ref data);
            block.Number = data;
            ok = ok && Control.ReadByte(ref data);
            block.XOR = data;
            // data
            block.CRC = 0;
            for (trial = 0; trial < 128; trial++) {
              ok = ok && Control.ReadByte(ref data);
              block.Data[trial] = data;
              block.CRC += data;
            }
            // crc check
            ok = ok && Control.ReadByte(ref data);
            ok = ok && block.CRC == data;
            // check number
            ok = ok && block.Number == number;
            ok = ok && block.XOR == (number ^ 0xff);
            // copy data
            if (ok) {
              // Bytes past ADataSize are dropped: with 300 bytes the third block copies only 44
              // bytes, at offset 256.
              if (remain > 0) {
                trial = count * 128;
                int part = remain < 128 ? remain : 128;
                Array.Copy(block.Data, 0, AData, trial, part);
                remain -= part;
              }
              // next block is expected
              Control.SendByte(6); // ack
              number = (number + 1) % 256; // 255 + 1 = 256 or 0xff + 1 = 0x100, 8bit: 0x00
              count++;
              SetProgress((double) count / total, parameter.Progressstart, parameter.Progresswidth);;
            }
          } else if (aborted) { // 0x04 = transmission end
            Control.SendByte(6); // ack
          } else {
            done = false;
          }
          if (!done) {
            Control.SendByte(4); // end of read
          }
        } catch {
          done = false;
        }
      }

      // Done only when exactly the computed number of blocks was accepted, so an early end of
      // transmission returns false.
      done = done && count == total;

      return done;
    }

    /// <summary>
    /// Command that starts an XModem send; CreateXModemSendParams puts it into the send parameters.
    /// </summary>
    protected virtual DeviceCommand UpdateCommand {
      get {
        return new DeviceCommand(DevAddress, 30, 88);
      }
    }

    /// <summary>
    /// Speed is set to the command baud, so on a variable-baud link DoSendViaXModem switches to
    /// that rate after the start command.
    /// </summary>
    public XModemSendParams CreateXModemSendParams(ushort mode = 0) {
      return new XModemSendParams {
        DevClass = DevClass,
        Command = UpdateCommand,
        Mode = mode,
        Speed = Control.CommandBaud,
        Token = Control.CreateCancelToken()
      };
    }

    /// <summary>
    /// Sends AData, or its first size bytes, as XModem blocks. It handles the start command, an
    /// optional baud change, batched block sends with one reply per block, cancellation and the
    /// closing handshake, then restores the previous baud.
    /// </summary>
    public bool DoSendViaXModem(XModemSendParams parameter, byte[] AData, int size = -1) {

      Control.Display.WriteExtDebugMsg("Send via XModem: Mode = " + parameter.Mode.ToString());

      SetProgress(0.0, parameter.ProgressRange);

      byte value = 0;

      int prevbaud = Control.CurrentBaud;

      bool done;

      XModemBlocks blocks = new XModemBlocks(AData, size);

      try {

        int newbaud = 0;
        // The requested speed wins when given; otherwise the read-data baud is used unless it
        // equals the current one. 0 means keep the current rate, and a fixed-baud link never
        // changes.
        if (Control.BaudIsVariable) {
          if (parameter.Speed >= 0) {
            newbaud = parameter.Speed;
          } else {
            newbaud = Control.ReadDataBaud;
            if (newbaud == Control.CurrentBaud) {
              // no special baud needed
              newbaud = 0;
            }
          }
        }

        // The start command always goes out at the command baud on a purged line, with short
        // pauses around the purge.
        Control.ChangeBaud(Control.CommandBaud);
        Control.Delay(50);
        Control.Purge(true, true);
        Control.Delay(100);

        const int bauddefLen = 8;

        // The first eight bytes of its data carry the baud, mode and size to the device.
        XModemCommand command = new XModemCommand {
          Baud = newbaud,
          Mode = parameter.Mode,
          Size = (uint) (size >= 0 ? size : AData.Length)
        };

        // Startmode 1 sends an 11-byte frame (address with its high bit set, command, confirmation
        // with its high bit cleared, then the eight bytes) before a read-only command. Other
        // non-negative modes send the command and then the eight bytes, and a negative mode sends
        // nothing, assuming the device already waits.
        if (parameter.Startmode == 1) {
          byte[] data = new byte[11];
          data[0] = parameter.Command.Address;
          if (data[0] < 0x80) {
            data[0] |= 0x80;
          }
          data[1] = parameter.Command.Command;
          data[2] = (byte) (parameter.Command.Confirmation & 0x7f);
          Array.Copy(command.Data, 0, data, 3, bauddefLen);
          Control.SendDataEx(data, 11, 3000);
          done = Control.SendCommand(parameter.Command, true, true, true);
        } else if (parameter.Startmode >= 0) {
          done = Control.SendCommand(parameter.Command);
          done = done && Control.SendData(command.Data, bauddefLen) == bauddefLen;
        } else {
          done = true;
        }

        if (done) {

          // The baud changes only after the start command is out, after a pause.
          if (newbaud > 0) {
            Control.Delay(100);
            Control.ChangeBaud(newbaud);
          }

          bool hasdata;
          bool stop;
          // Discards bytes until the device sends its invitation byte 21; a read with no data ends
          // the wait and the send fails.
          do {
            value = 0;
            hasdata = Control.ReadByte(ref value);
            stop = !hasdata || value == 21; // invitation
          } while (!stop);

          done = hasdata && value == 21;

          byte[] replies = new byte[blocks.Total];

          if (done) {
            XModemBlock block;
            byte[] data = new byte[132];
            blocks.Fill();
            // Each round sends every pending block as a 132-byte frame (type, number, complement,
            // 128 data bytes, checksum) and then collects replies; Fill runs before the first
            // round and after each one.
            while (done && blocks.Count > 0 && !parameter.Token.IsCancellationRequested) {

              for (int i = 0; i < blocks.Count; i++) {
                block = blocks[i];
                block.Sent = false;
                data[0] = block.Type;
                data[1] = block.Number;
                data[2] = block.XOR;
                Array.Copy(block.Data, 0, data, 3, 128);
                data[131] = block.CRC;
                Control.SendDataEx(data, 132, 3000);
              }

              hasdata = true;
              // Replies are read in block order; once a block gets no reply or a reply other than
              // acknowledge, the rest of the round is not waited for and those blocks keep Sent
              // false.
              for (int i = 0; i < blocks.Count; i++) {
                block = blocks[i];
                if (hasdata && !parameter.Token.IsCancellationRequested) {

                  DateTime timemark = DateTime.Now;
                  value = 0;
                  // Each reply is awaited for up to 2500 ms; a timeout leaves done false, which
                  // also ends the round loop.
                  do {
                    done = Control.ReadByte(ref value);
                    TimeSpan diff = DateTime.Now - timemark;
                    stop = done || diff.TotalMilliseconds >= 2500 || parameter.Token.IsCancellationRequested;
                  } while (!stop);

                  if (done) {
                    replies[blocks.Sent] = value;
                    if (value == 24) { // cancel
                      // Marks the transfer as cancelled, then drains whatever the device still
                      // sends, reading with a 300 ms limit until nothing arrives.
                      parameter.Token = new System.Threading.CancellationToken(true);
                      do {
                        hasdata = Control.ReadByte(ref value, 0, 300);
                      } while (hasdata);
                    }
                    block.Sent = value == 6; // ack
                    if (block.Sent) {
                      blocks.Sent++;
                      // Progress follows acknowledged blocks, e.g. 3 of 12 gives 0.25 of the
                      // range.
                      SetProgress((double) blocks.Sent / blocks.Total, parameter.ProgressRange);
                      Control.Display.WriteExtDebugMsg("Block = " + blocks.Sent.ToString());
                    }
                    hasdata = block.Sent;
                  } else {
                    hasdata = false;
                  }
                }
              }

              blocks.Fill();
            }
          }

          // Success needs no cancellation and every block acknowledged.
          done = done && !parameter.Token.IsCancellationRequested && !(blocks.Sent < blocks.Total);

          value = 0;
          // End of transmission is repeated until the device answers 6 or 4 or stops answering;
          // this also runs after a failed block transfer.
          do {
            Control.SendByte(4); // end of transmission
            hasdata = Control.ReadByte(ref value);
            stop = !hasdata || value == 6 || value == 4;
          } while (!stop);

          Sys.Core.Delay(1500);
        }
      } catch {
        done = false;
      }

      // Restores the rate in use before the call, also after an exception.
      if (prevbaud > 0) {
        Control.ChangeBaud(prevbaud);
      }

      return done;
    }

    // ----------------------------------------

    public bool DoSendViaHiLoBuffered(DeviceCommand ACommand, DeviceStruct AData, bool ADownTo, Sys.ProgressRange AProgressRange, int AWaitAtEnd = 0) {
      // Default timeouts with only the final wait replaced.
      SendHiLoTimeouts toset = SendHiLoTimeouts.Default();
      toset.End = AWaitAtEnd;
      return DoSendViaHiLoBuffered(ACommand, AData, ADownTo, AProgressRange, toset);
    }

    /// <summary>
    /// Sends the command, then the whole buffer through Control.SendHiLoBuffered, which accumulates
    /// the checksum in chk; the device must then confirm that checksum within the given timeouts.
    /// Progress ends at 1.0 even on failure.
    /// </summary>
    public bool DoSendViaHiLoBuffered(DeviceCommand ACommand, DeviceStruct AData, bool ADownTo, Sys.ProgressRange AProgressRange, SendHiLoTimeouts ATimeOuts) {

      SetProgress(0.0, AProgressRange);

      bool done;

      try {

        done = SendCommand(ACommand, false);

        if (done) {
          ushort chk = 0;
          done = done && Control.SendHiLoBuffered(AData.Data, AData.Size, ADownTo, ref chk, AProgressRange);
          done = done && Control.CheckAndConfirm(chk, ATimeOuts);
          if (done && ATimeOuts.End > 0) {
            Sys.Core.Delay(ATimeOuts.End);
          }
        }
      } catch {
        done = false;
      }

      SetProgress(1.0, AProgressRange);

      return done;
    }

    /// <summary>
    /// Sends the buffer one byte at a time from its last byte to its first, pausing ASendWait ms
    /// after each, then has the device confirm the 16-bit sum of the bytes.
    /// </summary>
    public bool DoSendViaHiLoDelayed(DeviceCommand ACommand, DeviceStruct AData, Sys.ProgressRange AProgressRange, int ASendWait = 10, int ADelayWait = 10) {

      SetProgress(0.0, AProgressRange);

      bool done;

      try {

        done = SendCommand(ACommand, false);

        if (done) {
          ushort chk = 0;
          byte act = 0;
          for (int i = AData.Size - 1; i >= 0; i--) {
            act = AData.Data[i];
            // chk is a ushort, so the sum wraps modulo 65536.
            chk += act;
            done = done && Control.SendHiLo(act);
            if (ASendWait > 0) {
              Sys.Core.Delay(ASendWait);
            }
            // Sending fills the first half of the range: 0.5/Size after the first byte and 0.5
            // after the last.
            SetProgress(0.5 * (AData.Size - i) / AData.Size, AProgressRange);
          }

          done = done && Control.CheckAndConfirm(chk);

          if (done) {
            // The second half is a timed wait of about 100 steps of 0.005, each ADelayWait ms
            // long, roughly one second with the default 10.
            for (double progress = 0.5; progress < 1.0; progress += 0.005) {
              SetProgress(progress, AProgressRange);
              Sys.Core.Delay(ADelayWait);
            }
          }
        }
      } catch {
        done = false;
      }

      SetProgress(1.0, AProgressRange);

      return done;
    }

    // ----------------------------------------------------

    public virtual int ChannelCount {
      get {
        return 0;
      }
    }

    /// <summary>
    /// Record length used for data reads, online mode and measurement build infos; 0 in the base.
    /// </summary>
    public virtual int RecordDataLength {
      get {
        return 0;
      }
    }

    public virtual int RecordLength {
      get {
        return 0;
      }
    }

    /// <summary>
    /// The base ignores the memory source and always returns the same command.
    /// </summary>
    protected virtual DeviceCommand ReadDataCommand(ReadData.MemorySource memory) {
      return new DeviceCommand(DevAddress, 0x0a, 0x52);
    }

    protected virtual bool ReadDataWithPositions(ReadData.MemorySource memory) {
      return false;
    }

    protected virtual bool ReadDataCompressed(ReadData.MemorySource memory) {
      return false;
    }

    /// <summary>
    /// Completes the time range, builds the read parameters from the options, this logger and
    /// Control, then reads through DoDataRead into a build-and-store assistant that is finished
    /// afterwards.
    /// </summary>
    public ReadData.Result ReadData(ReadData.Options options, Storage.DataStorage AStorage) {

      // All reads the device's whole range. New continues one millisecond after the last stored record,
      // unless nothing is stored or a reset is asked for.
      switch (options.TimeRange.Kind) {
        case TimeRangeKind.All:
          options.TimeRange.From = MeasDataFrom;
          options.TimeRange.Until = MeasDataUntil;
          break;
        case TimeRangeKind.New: {
            MeasDataInfo info = new MeasDataInfo();
            // Without storage there is nothing to continue from, so the info is reset and the
            // range starts at the device's first data.
            if (AStorage == null) {
              info.Reset();
            } else {
              info = AStorage.MeasData.PrgInfo;
            }
            if (AStorage == null || !info.Available || options.ResetData) {
              options.TimeRange.From = MeasDataFrom;
            } else {
              options.TimeRange.From = info.Until;
              // One millisecond (the logger's time step, 10 ticks) past the stored end, so the last
              // stored record is not read twice.
              options.TimeRange.From.Ticks += 10;
            }
            options.TimeRange.Until = MeasDataUntil;
            break;
          }
      }

      // A positive baud in the options replaces the link's read-data baud.
      ReadData.Parameter parameter = new ReadData.Parameter {
        TimeRange = options.TimeRange,
        Command = ReadDataCommand(options.Memory),
        TimeOffset = Common.MeasTimeOffset,
        Baud = options.Baud > 0 ? options.Baud : Control.ReadDataBaud,
        Position = ReadDataWithPositions(options.Memory),
        Compressed = ReadDataCompressed(options.Memory),
        PreConf = Control.ReadDataPreConfirmation,
        RequestMode = Control.ReadDataRequestMode,
        DataLength = RecordDataLength,
        Interval1 = Interval1,
        Interval2 = Interval2
      };

      // One log flag switches on both the value log and the block log, each writing to its own
      // file.
      parameter.ValueLog.Active = options.ReadDataLog;
      parameter.ValueLog.File = options.ValueLogFile;
      parameter.BlockLog.Active = options.ReadDataLog;
      parameter.BlockLog.File = options.BlockLogFile;

      MeasData.BuildAndStoreAssistant buildstore = CreateMeasDataBuildAndStoreAssistant(AStorage, options.ResetData);

      ReadData.Result result = DoDataRead(parameter, buildstore);

      // DoDataRead turns exceptions into an error result, so Finish is reached after a failed read
      // too.
      buildstore.Finish();

      return result;
    }

    protected virtual ReadData.Result DoDataRead(ReadData.Parameter parameter, MeasData.BuildAndStoreAssistant store) {
      try {
        ReadData.Assistant assistant = new ReadData.Assistant(Control, store);
        assistant.ReadMeasData(parameter);
        return assistant.Result;
      } catch {
        return new ReadData.Result() {
          ErrorCode = DL.ReadData.ErrorCode.Error
        };
      }
    }

    /// <summary>
    /// Returns false and leaves storage untouched when the device gives no phase list; otherwise
    /// the phases are inserted between PrepareInsert and FinishInsert.
    /// </summary>
    public bool ReadTestPhases(Storage.DataStorage storage) {

      List<TestPhase> phases = DoReadTestPhases();
      if (phases == null) {
        return false;
      }

      storage.TestPhases.PrepareInsert(false);
      storage.TestPhases.Insert(phases);
      storage.TestPhases.FinishInsert();

      return true;
    }

    protected virtual List<TestPhase> DoReadTestPhases() {
      return null; // no test phases implemented
    }

    public virtual MeasData.BuildInfos CreateMeasDataBuildInfos() {
      return new MeasData.BuildInfos(RecordDataLength);
    }

    /// <summary>
    /// The assistant is prepared before it is returned, with AResetData passed to Prepare.
    /// </summary>
    public MeasData.BuildAndStoreAssistant CreateMeasDataBuildAndStoreAssistant(Storage.DataStorage AStorage, bool AResetData = false) {
      MeasData.BuildAndStoreAssistant result = new MeasData.BuildAndStoreAssistant(CreateMeasDataBuildInfos(), AStorage);
      result.Prepare(AResetData);
      return result;
    }

    public virtual List<ChannelInfo> CreateChannelInfos() {
      return new List<ChannelInfo>();
    }

    // ----------------------------------------------------

    public virtual bool IsMmcFile(IOUtils.FileVersion version) {
      return false;
    }

    public virtual IOUtils.Result LoadFromMmcFile(IOUtils.File file, IOUtils.LoadOptions options, Storage.DataStorage storage, ref MeasData.BuildAndStoreAssistant measdata) {
      return new IOUtils.Result() {
        ErrorCode = IOUtils.ErrorCode.WrongType
      };
    }

    public virtual IOUtils.Result SaveAsMmcFile(IOUtils.File AFile, IOUtils.SaveOptions AOptions, Storage.DataStorage AStorage) {
      return new IOUtils.Result() {
        ErrorCode = IOUtils.ErrorCode.WrongType
      };
    }

    /// <summary>
    /// The result starts as Error, so an exception before parsing still reports it; the exception
    /// message is kept in ErrorMsg.
    /// </summary>
    public IOUtils.Result LoadFromCfgFile(IOUtils.File file, IOUtils.LoadOptions options, Storage.DataStorage storage, ref MeasData.BuildAndStoreAssistant measdata) {
      IOUtils.Result result = new IOUtils.Result {
        ErrorCode = IOUtils.ErrorCode.Error
      };

      Control.SetProgress(0.0);

      try {
        if (options.ResetParams) {
          ResetDeviceParameters();
        }
        if (options.ResetData) {
          // measdata may be null, and then no data reset happens.
          measdata?.ResetData();
        }
        // Parsing always starts from the beginning of the file.
        file.SeekStart();
        result = DoLoadFromCfgFile(file);
      } catch (Exception e) {
        result.ErrorCode = IOUtils.ErrorCode.Error;
        result.ErrorMsg = e.Message;
      }

      Control.SetProgress(1.0);

      return result;
    }

    protected virtual IOUtils.Result DoLoadFromCfgFile(IOUtils.File file) {
      return new IOUtils.Result() {
        ErrorCode = IOUtils.ErrorCode.WrongType
      };
    }

    public virtual IOUtils.Result SaveAsCfgFile(IOUtils.File file, IOUtils.SaveOptions options, Storage.DataStorage storage) {
      Control.SetProgress(0.0);
      IOUtils.Result result = DoSaveAsCfgFile(file);
      Control.SetProgress(1.0);
      return result;
    }

    protected virtual IOUtils.Result DoSaveAsCfgFile(IOUtils.File file) {
      return new IOUtils.Result() {
        ErrorCode = IOUtils.ErrorCode.WrongType
      };
    }

    public virtual IOUtils.Result SaveAsEepFile(IOUtils.File AFile, IOUtils.SaveOptions AOptions, Storage.DataStorage AStorage) {
      return new IOUtils.Result() {
        ErrorCode = IOUtils.ErrorCode.WrongType
      };
    }

    public IOUtils.Result LoadFromKfgFile(IOUtils.File file, IOUtils.LoadOptions options, Storage.DataStorage storage, ref MeasData.BuildAndStoreAssistant measdata) {
      IOUtils.Result result = new IOUtils.Result {
        ErrorCode = IOUtils.ErrorCode.Error
      };

      Control.SetProgress(0.0);

      try {
        if (options.ResetParams) {
          ResetDeviceParameters();
        }
        if (options.ResetData) {
          measdata?.ResetData();
        }
        KfgFile kfgfile = new KfgFile();
        if (kfgfile.ReadFile(file)) {
          // The file's selected index is clamped to the field range; it must then be non-negative
          // and the file's device class must equal this logger's, otherwise WrongDevClass is
          // returned.
          kfgfile.SelectedIndex = Sys.Core.RangeInt(file.Version.SelectedIndex, 0, kfgfile.Fields.Count - 1);
          if (kfgfile.SelectedIndex >= 0 && kfgfile.Params.DevClass == DevClass) {
            result = DoLoadFromKfgFile(kfgfile);
          } else {
            result.ErrorCode = IOUtils.ErrorCode.WrongDevClass;
          }
        } else {
          result = new IOUtils.Result {
            ErrorCode = IOUtils.ErrorCode.ReadError
          };
        }
      } catch (Exception e) {
        result.ErrorCode = IOUtils.ErrorCode.Error;
        result.ErrorMsg = e.Message;
      }

      Control.SetProgress(1.0);

      return result;
    }

    protected virtual IOUtils.Result DoLoadFromKfgFile(KfgFile kfgfile) {
      return new IOUtils.Result() {
        ErrorCode = IOUtils.ErrorCode.WrongType
      };
    }

    // ----------------------------------------------------

    public bool PrepareOnlineMode(bool AMillisecondmode = false) {
      // Replaces the whole online state, dropping earlier records; online mode is active only if
      // the connection is ready at this moment.
      Online = new ReadData.OnlineParameters {
        Active = Control.CommReady,
        BuildInfos = CreateMeasDataBuildInfos(),
        DataLength = RecordDataLength,
        Millisecondmode = AMillisecondmode
      };
      Control.PrepareCancelableProcess();
      return Online.Active;
    }

    public MeasRecord ReadOnlineValues() {
      return ReadOnlineValues(DateTime.Now);
    }

    /// <summary>
    /// Returns null when online mode is inactive or the read fails; otherwise the record is stamped
    /// with ATime, not device time, and the previous current record moves to LastRecord.
    /// </summary>
    public MeasRecord ReadOnlineValues(DateTime ATime) {
      if (Online.Active) {
        DataRecord datarec = DoReadCurrentValues(Online.DataLength, Online.Millisecondmode);
        if (datarec != null) {
          datarec.Time.DateTime = ATime;
          Online.LastRecord = Online.CurrentRecord;
          Online.CurrentRecord = Online.BuildInfos.CreateMeasRecord(datarec);
          return Online.CurrentRecord;
        }
      }
      return null;
    }

    public DataRecord ReadCurrentValues() {
      try {
        // The time is taken before the read, so the record carries the moment of the request.
        DateTime time = DateTime.Now;
        if (Control.CommReady) {
          DataRecord result = DoReadCurrentValues(RecordDataLength);
          if (result != null) {
            result.Time.DateTime = time;
            return result;
          }
        }
      } catch { }
      return null;
    }

    /// <summary>
    /// The base reads nothing, so both online and current-value reads return null.
    /// </summary>
    protected virtual DataRecord DoReadCurrentValues(int len, bool purge = true) {
      return null;
    }

    public bool SendCurrentValues(DataRecord datarec) {
      try {
        if (Control.CommReady) {
          return DoSendCurrentValues(datarec);
        }
      } catch { }
      return false;
    }

    protected virtual bool DoSendCurrentValues(DataRecord datarec) {
      return false;
    }

    public bool ReadCurrentSingleAdu(int index, ref uint adu) {
      try {
        if (Control.CommReady) {
          return DoReadCurrentSingleAdu(index, ref adu);
        }
      } catch { }
      return false;
    }

    /// <summary>
    /// Sends a 4-byte frame (address with its high bit set, command 8, confirmation 69, channel
    /// index) and a read-only command, then expects 5 reply bytes within 1000 ms.
    /// </summary>
    protected virtual bool DoReadCurrentSingleAdu(int index, ref uint adu) {
      DeviceCommand command = new DeviceCommand(DevAddress, 8, 69); // "E"
      try {
        if (Control.CommReady) {
          Control.ChangeBaud(Control.CommandBaud);
          byte[] data = new byte[4];
          data[0] = command.Address;
          data[0] |= 0x80;
          data[1] = command.Command;
          data[2] = command.Confirmation;
          data[3] = (byte) index;
          bool done = Control.SendData(data, data.Length) == data.Length;
          done = done && Control.SendCommand(command, true, true, true);
          if (done) {
            byte[] resp = new byte[5];
            done = Control.ReadData(ref resp, resp.Length, 1000) == resp.Length;
            if (done) {
              // The low byte of the sum of the first four bytes must equal the fifth, e.g. 01 02
              // 00 00 03 passes.
              done = (byte) (resp[0] + resp[1] + resp[2] + resp[3]) == resp[4];
            }
            if (done) {
              // BitConverter uses the host byte order; on a little-endian host 01 02 00 00 gives
              // 513.
              adu = BitConverter.ToUInt32(resp, 0);
              return true;
            }
          }
        }
      } catch { }
      return false;
    }

    public bool ChangeSetToZeroState(bool state) {
      try {
        DeviceCommand command = new DeviceCommand {
          Address = DevAddress,
          Command = 8,
          Confirmation = (byte) (state ? 48 : 49) // "0" = NULLEN AEIN, "1" = NULLEN AUS
        };
        return Control.SendCommand(command, false, true, true);
      } catch { }
      return false;
    }

    public bool SetChannelToZero(int channelnumber) {
      try {
        DeviceCommand command = new DeviceCommand {
          Address = DevAddress,
          Command = 8,
          Confirmation = (byte) 'Z'
        };
        // The channel number is cut to its low byte, so 256 would address channel 0.
        byte value = (byte) channelnumber;
        byte[] data = new byte[] {
          (byte) (0x80 | command.Address),
          command.Command,
          command.Confirmation,
          value
        };
        byte reply = 0;
        // Success needs the whole frame sent within 5000 ms, the command sent, and a reply byte of
        // 1 within 500 ms.
        return
          Control.SendDataEx(data, data.Length, 5000) == data.Length &&
          Control.SendCommand(command, true, true, true) &&
          Control.ReadByte(ref reply, 0, 500) && reply == 1;
      } catch { }
      return false;
    }

    public bool SynchronizeChannelOffset(int channelnumber, int offset) {
      try {
        DeviceCommand command = new DeviceCommand {
          Address = DevAddress,
          Command = 8,
          Confirmation = (byte) 'O'
        };
        // Eight bytes: address with its high bit set, command, 'O', channel byte, then the offset
        // as a 32-bit value at byte 4.
        Sys.DataStruct data = new Sys.DataStruct(8);
        data.Data[0] = (byte) (0x80 | command.Address);
        data.Data[1] = command.Command;
        data.Data[2] = command.Confirmation;
        data.Data[3] = (byte) channelnumber;
        data.SetInt32(4, offset);
        byte reply = 0;
        return
          Control.SendDataEx(data.Data, 8, 5000) == 8 &&
          Control.SendCommand(command, true, true, true) &&
          Control.ReadByte(ref reply, 0, 500) && reply == 1;
      } catch { }
      return false;
    }

    // ----------------------------------------------------

    public virtual string Language {
      get {
        return "DE";
      }
    }

    // ----------------------------------------------------

    public virtual bool CheckReadinessAfterUpdate() {
      return true;
    }

    // ----------------------------------------------------

    public virtual Logbook.Assistant CreateLogBookAssistant(Storage.DataStorage storage) {
      // Logbook times carry milliseconds only when TimeWithMSecs is enabled, which the base
      // GetPropState never reports.
      return new Logbook.Assistant(DevClass, Control, storage) {
        TimeWithMilliseconds = Enabled(PropID.TimeWithMSecs)
      };
    }

    // ----------------------------------------------------

    public virtual void ApplyTemplate(NORDELIX3.LoggerData data) {}

    /// <summary>
    /// Fills a template from this logger's properties and puts neutral values into everything the
    /// base does not know; a null template is replaced by a new one.
    /// </summary>
    public virtual NORDELIX3.LoggerData FillTemplate(NORDELIX3.LoggerData data) {

      if (data == null) {
        data = new NORDELIX3.LoggerData();
      }

      // Header, variables and configuration are each copied out, edited and assigned back; if they
      // are value types, editing them in place would not reach data.
      NORDELIX3.LoggerDataHeader header = data.Header;

      header.DevClass = DevClass;
      header.BootClass = Boot.DeviceBootClass.unknown;
      header.Version = Version.Major;
      header.SubVersion = Version.Minor;
      header.Variant = 0;
      header.Firmware = Firmware;
      header.ProdDate = ProdDate;
      header.Polynomial = 0;
      header.Preset = 0;
      // With the base DevMemory this stores -1.
      header.Memory = (int) DevMemory;
      header.SetOption(NORDELIX3.LoggerDataHeaderFlag.Extension, false);
      header.SetOption(NORDELIX3.LoggerDataHeaderFlag.ValidExtension, false);
      header.SetOption(NORDELIX3.LoggerDataHeaderFlag.Milliseconds, false);
      header.SetOption(NORDELIX3.LoggerDataHeaderFlag.Events, false);
      header.SetOption(NORDELIX3.LoggerDataHeaderFlag.SCR, false);
      header.SetOption(NORDELIX3.LoggerDataHeaderFlag.XModem, false);
      header.SetOption(NORDELIX3.LoggerDataHeaderFlag.iParams, false);
      header.SetOption(NORDELIX3.LoggerDataHeaderFlag.SysCfgLoaded, false);
      header.BootSubVersion = 0;

      data.Header = header;

      NORDELIX3.LoggerDataVariables variables = data.Variables;

      variables.MeasTimeOffset = Common.MeasTimeOffset;
      variables.DeviceTimeDifference = 0;

      data.Variables = variables;

      NORDELIX3.LoggerDataConfiguration conf = data.Configuration;

      conf.DevAddress = DevAddress;
      conf.LongText = LongText;
      conf.ShortText = ShortText;
      conf.Passwort = Password;

      conf.Iv1Type = 2; // =Plus because EXTENSION = 0
      conf.Iv2Type = 2; // =Plus because EXTENSION = 0
      conf.Iv3Type = 0;
      conf.Interval1 = Interval1.Ticks;
      conf.Interval2 = Interval2.Ticks;
      conf.Interval3 = 0;
      conf.ImpulseWidth = 0.0;

      conf.LcdFlags = NORDELIX3.LcdFlag.None;
      conf.LcdContrast = 128;
      conf.LcdInfoLine = 0;
      conf.LcdOnTime = 0;

      conf.Available = NORDELIX3.PropertyFlag.None;
      conf.Enabled = NORDELIX3.PropertyFlag.None;
      conf.Available2 = NORDELIX3.PropertyFlag.None;

      conf.MainDevice = new LoggerID {
        Source = LoggerSource.unknown,
        ID = -1
      };

      conf.ImaxStandby = 0;
      conf.ImaxRS232 = 0;
      conf.ImaxLCD = 0;
      conf.ImaxAnalog = 0;
      conf.ImaxDigital = 0;
      conf.ImaxImpulse = 0;

      conf.BatteryDate = BatDate;
      conf.BatteryCapacity = 0;
      conf.BatteryLimit = 0;

      data.Configuration = conf;

      return data;
    }

    public virtual void ApplyTemplate(DeviceDataTemplate data) {}

    public virtual DeviceDataTemplate FillTemplate(DeviceDataTemplate data) {
      return data ?? new DeviceDataTemplate();
    }

    public virtual NORDELIX3.ChannelParameterData FillTemplate(ChannelInfo info, NORDELIX3.ChannelParameterData data) {

      // A given template is reset first, so no earlier channel values survive.
      if (data == null) {
        data = new NORDELIX3.ChannelParameterData();
      } else {
        data.Reset();
      }

      // Positions are 1-based: index 0 becomes 1; the device index is also shifted by one and
      // passed through RangeShort.
      data.Position = info.Index + 1;
      data.NummerImGeraet = Sys.Core.RangeShort(info.DevIndex + 1);
      data.OffsetImGeraet = -1;

      return data;
    }

    public virtual void ApplyChannels(List<NORDELIX3.Channel> nordelix3channels) {}
  }
  
}
