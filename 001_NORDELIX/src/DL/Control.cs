/*
 * Wraps an optional CommDevice with the helpers a device driver needs: cancellation, progress and
 * activity reporting, blocking connect, disconnect and reconnect, baud changes, raw byte I/O,
 * addressed command handshakes, nibble-split bulk uploads with a running checksum, and device
 * searches by class. Connect, disconnect and reconnect turn the device's callback-based calls into
 * blocking ones. Each sets a busy flag, routes the device's display callbacks to this object's
 * Display, and polls until the completion callback clears the flag. Most methods first check that
 * comm is set and return false, 0 or a default when it is not. Cancellation is shared through
 * CancelSource and CancelToken, which PrepareCancelableProcess creates. Read-behaviour properties
 * combine the global Settings with the current connection type.
 */
using System;
using System.Threading;
using NORDELIX.Sys;
using NORDELIX.Com;
using static NORDELIX.Localization;
using static System.Math;
using static NORDELIX.Sys.Core;


namespace NORDELIX.DL
{
    /// <summary>
    /// The busy flags and results used by the blocking connect, disconnect and reconnect calls are
    /// instance fields, shared by every caller of the same instance.
    /// </summary>
    public class Control
    {
        /// <summary>
        /// Null until CommDevice is assigned; the I/O helpers check it and fall back to a false,
        /// zero or default result while it is null.
        /// </summary>
        protected CommDevice comm;
        public DisplayMessages Display;
        /// <summary>
        /// CancelToken is copied from CancelSource when PrepareCancelableProcess runs; until then
        /// it is the default token, which never reports cancellation.
        /// </summary>
        public CancellationTokenSource CancelSource;
        public CancellationToken CancelToken;
        /// <summary>
        /// Reading reports whether the current token was cancelled. Assigning the property cancels
        /// the device operation first and then the token source; either one is skipped when null.
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                return CancelToken.IsCancellationRequested;
            }
            set 
            {
                CommDevice?.Cancel();
                CancelSource?.Cancel();
            }
        }

        /// <summary>
        /// Run this before a cancellable process so Delay and IsCancelled see a fresh source; a
        /// source cancelled earlier is replaced, not reset.
        /// </summary>
        public void PrepareCancelableProcess()
        {
            CancelSource = new CancellationTokenSource();
            CancelToken = CancelSource.Token;
        }
        /// <summary>
        /// Gives the token of the current source, or CancellationToken.None when
        /// PrepareCancelableProcess has not run yet, so callers always get a usable token.
        /// </summary>
        public CancellationToken CreateCancelToken()
        {
            return CancelSource != null ? CancelSource.Token : CancellationToken.None;
        }

        public DeviceCommandOption CommandOptions;


        /// <summary>
        /// Pause in milliseconds between the disconnect and the new connect in CommReconnect; zero
        /// or below skips the pause.
        /// </summary>
        private int reconnectwaittime = -1;
        /// <summary>
        /// Result and busy-flag pairs. Each blocking call clears its result and sets its flag. It
        /// then polls until the matching completion callback stores e.Success and clears the flag.
        /// </summary>
        private bool reconnectresult = false;
        private bool reconnecting = false;
        private bool connectresult = false;
        private bool connecting = false;
        private bool disconnectresult = false;
        private bool disconnecting = false;
        /// <summary>
        /// Rate used by ChangeToCommandBaud. On serial connections BaudIsVariable treats any value
        /// other than 115200 as variable.
        /// </summary>
        public int CommandBaud = 9600;

        public Control()
        {
            comm = null;
            Display = new DisplayMessages();
            CommandOptions = DeviceCommandOption.None;
        }

        /// <summary>
        /// Passes the instance token so Core.Delay can see a cancellation requested through
        /// IsCancelled.
        /// </summary>
        public void Delay(int AMilliseconds)
        {
            NORDELIX.Sys.Core.Delay (AMilliseconds, CancelToken);
        }

        /// <summary>
        /// Waits only for the rest of AMilliseconds counted from AStart. With AMilliseconds 500 and
        /// 180 ms elapsed, it waits 320 ms. If 500 ms or more have passed, diff is zero or negative
        /// and it returns at once.
        /// </summary>
        public void Delay(int AMilliseconds, DateTime AStart)
        {
            TimeSpan span = DateTime.Now - AStart;
            int diff = AMilliseconds - (int)Round(span.TotalMilliseconds);
            if (diff > 0)
            {
                NORDELIX.Sys.Core.Delay(diff, CancelToken);
            }
        }


        /// <summary>
        /// Local time from DateTime.Now, not UTC.
        /// </summary>
        public DateTime Now
        {
            get
            {
                return DateTime.Now;
            }
        }


        /// <summary>
        /// Reports progress with NullTime as the timestamp.
        /// </summary>
        public void SetProgress(double progress)
        {
            Display.WriteProgress(progress, NullTime);
        }

        /// <summary>
        /// Uses the DateTime of the S104 value as the timestamp shown with the progress.
        /// </summary>
        public void SetProgress(double progress, S104 time)
        {
            Display.WriteProgress(progress, time.DateTime);
        }

        /// <summary>
        /// Maps the progress of a sub-step onto the overall scale. With start 0.4 and width 0.2,
        /// progress 0.5 becomes 0.5*0.2+0.4 = 0.5. Exceptions from the display are swallowed, so
        /// reporting cannot abort the caller.
        /// </summary>
        public void SetProgress(double progress, double start, double width)
        {
            try
            {
                double pros = progress * width + start;
                Display.WriteProgress(pros, NullTime);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same mapping as the start/width overload, with both values taken from the range. An
        /// exception from a null range is caught, so nothing is reported.
        /// </summary>
        public void SetProgress(double progress, ProgressRange range)
        {
            try
            {
                double pros = progress * range.Width + range.Start;
                Display.WriteProgress(pros, NullTime);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Range-mapped progress with an S104 timestamp; any exception from the range or the
        /// display drops the report silently.
        /// </summary>
        public void SetProgress(double progress, ProgressRange range, S104 time)
        {
            try
            {
                double pros = progress * range.Width + range.Start;
                Display.WriteProgress(pros, time.DateTime);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Passes the activity as its integer value; display errors are swallowed.
        /// </summary>
        public void ReportActivity(ActivityID AActivityID)
        {
            try
            {
                Display.WriteActivity((int)AActivityID);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The setter only replaces the reference; it does not disconnect or otherwise touch the
        /// previous device.
        /// </summary>
        public CommDevice CommDevice
        {
            get
            {
                return comm;
            }
            set
            {
                comm = value;
            }
        }

        /// <summary>
        /// True whenever a device is assigned, whether or not it is connected; CommConnected gives
        /// the link state.
        /// </summary>
        public bool CommReady 
        { 
            get
            {
                return comm != null;
            }
        }

        public bool CommConnected
        {
            get
            {
                if (comm != null)
                    return comm.Connected;
                else
                    return false;
            }
        }


        /// <summary>
        /// Blocks until a full disconnect-then-connect cycle has finished and returns whether the
        /// final connect succeeded. The disconnect callback waits waittime ms if it is positive,
        /// then starts the connect. The connect callback clears reconnecting. Without a device, the
        /// result stays false.
        /// </summary>
        public bool CommReconnect(int waittime = -1)
        {
            // Cleared first so that a missing device or an exception reports failure.
            reconnectresult = false;
            reconnectwaittime = waittime;
            try
            {
                if (comm != null)
                {
                    reconnecting = true;
                    // The device's message handlers are saved and pointed at this object's
                    // Display, so state, error and extra messages raised during the cycle reach
                    // the same receivers. Restore puts the saved handlers back afterwards.
                    comm.Display.Backup();
                    comm.Display.OnStateMsg = Display.OnStateMsg;
                    comm.Display.OnErrorMsg = Display.OnErrorMsg;
                    comm.Display.OnExtMsg = Display.OnExtMsg;
                    comm.Disconnect(this.ReDisconnectionFinished);

                    // Polls every 10 ms and ends only once ReConnectionEstablished clears
                    // reconnecting.
                    while (reconnecting)
                    {
                        NORDELIX.Sys.Core.Delay(10);
                    }

                    comm.Display.Restore();
                    
                }
            }
            catch
            {
            }
            return reconnectresult;
        }

        /// <summary>
        /// The disconnect's own success value is not looked at; the connect is started in every
        /// case, after the optional wait.
        /// </summary>
        private void ReDisconnectionFinished(object sender, CommResultEventArgs e)
        {
            if (reconnectwaittime > 0)
                NORDELIX.Sys.Core.Delay(reconnectwaittime);
            comm.Connect(true, this.ReConnectionEstablished);
        }

        /// <summary>
        /// Last step of the reconnect chain. Clearing reconnecting releases the polling loop in
        /// CommReconnect, which then returns the stored success.
        /// </summary>
        private void ReConnectionEstablished(object sender, CommResultEventArgs e)
        {
            reconnectresult = e.Success;
            reconnecting = false;
        }

        /// <summary>
        /// Blocking wrapper around comm.Connect with the same backup, redirect, poll and restore
        /// sequence as CommReconnect; returns false without a device.
        /// </summary>
        public bool CommConnect()
        {
            connectresult = false;
            try
            {
                if (comm != null)
                {
                    connecting = true;
                    comm.Display.Backup();
                    comm.Display.OnStateMsg = Display.OnStateMsg;
                    comm.Display.OnErrorMsg = Display.OnErrorMsg;
                    comm.Display.OnExtMsg = Display.OnExtMsg;
                    comm.Connect(true, this.ConnectionEstablished);

                    while (connecting)
                    {
                        NORDELIX.Sys.Core.Delay(10);
                    }

                    comm.Display.Restore();
                }
            }
            catch
            {
            }
            return connectresult;
        }

        /// <summary>
        /// The result is stored before the flag is cleared, so the waiting loop in CommConnect
        /// reads the final value.
        /// </summary>
        private void ConnectionEstablished(object sender, CommResultEventArgs e)
        {
            connectresult = e.Success;
            connecting = false;
        }

        /// <summary>
        /// Blocking wrapper around comm.Disconnect. Returns the disconnect's success, or false
        /// without a device or when an exception occurs.
        /// </summary>
        public bool CommDisconnect()
        {
            disconnectresult = false;
            try
            {
                
                if (comm != null)
                {
                    disconnecting = true;
                    comm.Display.Backup();
                    comm.Display.OnStateMsg = Display.OnStateMsg;
                    comm.Display.OnErrorMsg = Display.OnErrorMsg;
                    comm.Display.OnExtMsg = Display.OnExtMsg;

                    comm.Disconnect(this.DisconnectionFinished);
                    
                    while (disconnecting)
                    {
                        NORDELIX.Sys.Core.Delay(10);
                    }

                    comm.Display.Restore();
                    
                }
            }
            catch
            {
            }
            return disconnectresult;
            
        }

        /// <summary>
        /// Result stored before disconnecting is cleared, for the same reason as in
        /// ConnectionEstablished.
        /// </summary>
        private void DisconnectionFinished(object sender, CommResultEventArgs e)
        {
            disconnectresult = e.Success;
            disconnecting = false;
        }

        /// <summary>
        /// Clears the selected device buffers. Unlike Purge, any exception from the device is
        /// swallowed here.
        /// </summary>
        public void PurgeComm(bool AIn = true, bool AOut = true)
        {
            try
            {
                if (comm != null)
                    comm.Purge(AIn, AOut);
            }
            catch
            {
            }
        }

        /// <summary>
        /// False without a device; otherwise the device's own result for the change.
        /// </summary>
        public bool ChangeBaud(int baud)
        {
            if (comm == null)
                return false;
            return comm.ChangeBaud(baud);
        }

        /// <summary>
        /// Switches to CommandBaud, which starts at 9600.
        /// </summary>
        public bool ChangeToCommandBaud()
        {
            if (comm == null)
                return false;
            return comm.ChangeBaud(CommandBaud);
        }

        /// <summary>
        /// Reads 0 when no device is assigned. The setter discards the result of ChangeBaud, so a
        /// failed change gives no error to the caller.
        /// </summary>
        public int CurrentBaud
        {
            get
            {
                if (comm == null)
                    return 0;
                else
                    return comm.CurrentBaud;
            }
            set
            {
                ChangeBaud(value);
            }

        }

        /// <summary>
        /// On serial links the answer depends only on CommandBaud: the rate counts as variable
        /// unless CommandBaud is 115200. Other connection types ask the device. With no device, or
        /// on an exception, the answer is false.
        /// </summary>
        public bool BaudIsVariable
        {
            get
            {
                try
                {
                    bool result = false;
                    if (comm != null)
                    {
                        if (comm.ConType == ConType.Serial)
                            result = CommandBaud != 115200;
                        else
                            result = comm.BaudIsVariable;
                    }
                    return result;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike PurgeComm, exceptions from the device reach the caller.
        /// </summary>
        public void Purge(bool AIn = true, bool AOut = true)
        {
            if (comm != null)
            {
                comm.Purge(AIn, AOut);
            }
        }

        /// <summary>
        /// Without a device, AData is set to ADef and false is returned. With a device, the read
        /// uses the device's default timeout and ADef is not used.
        /// </summary>
        public bool ReadByte(ref byte AData, byte ADef = 0)
        {
            if (comm != null)
            {
                return comm.ReadByte(ref AData);
            }
            else
            {
                AData = ADef;
                return false;
            }
        }

        /// <summary>
        /// A negative ATimeOut selects the device's default read; zero or more is passed on as an
        /// explicit timeout.
        /// </summary>
        public bool ReadByte(ref byte AData, byte ADef, int ATimeOut)
        {
            if (comm != null)
            {
                if (ATimeOut < 0)
                    return comm.ReadByte(ref AData);
                else
                    return comm.ReadByte(ref AData, ATimeOut);
            }
            else
            {
                AData = ADef;
                return false;
            }
        }


        /// <summary>
        /// Returns the number of bytes read, or 0 without a device. A negative timeout uses
        /// ReadData; otherwise ReadDataEx is called with that timeout.
        /// </summary>
        public int ReadData(ref byte[] AData, int ADataSize, int ATimeOut = -1)
        {
            if (comm != null)
            {
                if (ATimeOut < 0)
                    return comm.ReadData(ref AData, ADataSize);
                else
                    return comm.ReadDataEx(ref AData, ADataSize, ATimeOut);
            }
            else
                return 0;
        }


        public bool SendByte(byte AData)
        {
            if (comm == null)
                return false;
            else
                return comm.SendByte(AData);
        }

        public int SendData(byte[] AData, int ADataSize)
        {
            if (comm == null)
                return 0;
            else
                return comm.SendData(AData, ADataSize);
        }

        public int SendDataEx(byte[] AData, int ADataSize, int ATimeOut)
        {
            if (comm == null)
                return 0;
            else
                return comm.SendDataEx(AData, ADataSize, ATimeOut);
        }

        /// <summary>
        /// Sends one byte as two bytes, high nibble first: 0xA7 goes out as 0x0A, then 0x07. If the
        /// first send fails, the short-circuit &amp;&amp; skips the second.
        /// </summary>
        public bool SendHiLo(byte AData)
        {
            bool result = false;
            if (comm != null)
            {
                result = comm.SendByte((byte)(AData >> 4)) && comm.SendByte((byte)(AData & 0xF));
            }
            return result;
        }


        /// <summary>
        /// Uses the full 0 to 1 progress scale.
        /// </summary>
        public bool SendHiLoBuffered(byte[] AData, int ADataSize, bool ADownTo, ref ushort ACRC)
        {
            return SendHiLoBuffered(AData, ADataSize, ADownTo, ref ACRC, new ProgressRange(0, 1));
        }

        /// <summary>
        /// Uploads ADataSize bytes from AData as nibble pairs, in chunks sized for the connection
        /// type, and adds each original byte to ACRC. With ADownTo the bytes are read from the last
        /// index down to the first. An ADataSize of zero or less sends nothing and returns whether
        /// a device is assigned.
        /// </summary>
        public bool SendHiLoBuffered(byte[] AData, int ADataSize, bool ADownTo, ref ushort ACRC, NORDELIX.Sys.ProgressRange range)
        {
            bool result = (comm != null);

            if (result && ADataSize > 0)
            {
                try
                {
                    // Buffer length in output bytes. Each data byte becomes two output bytes, so
                    // 64, 32 and 128 carry 32, 16 and 64 data bytes per chunk.
                    int buflen;
                    switch (comm.ConType)
                    {
                        case ConType.BT:
                            buflen = (64); break;
                        case ConType.INet:
                            buflen = (32); break;
                        default:
                            buflen = (128); break;
                    }

                    byte[] buf = new byte[buflen];
                    // buflast is the index of the next source byte. It starts at the last element
                    // for ADownTo and at 0 otherwise, and moves by one on each pass.
                    int buflast = (ADownTo) ? ADataSize - 1 : 0;
                    int bufin = 0;
                    for (int i = (1); i <= (ADataSize); ++i)
                    {
                        byte b = AData[buflast];
                        // The checksum is a plain 16-bit sum of the original bytes that wraps on
                        // overflow; bytes 0xFF and 0x02 add 0x0101. The sum continues from the
                        // value the caller passes in.
                        ACRC += b;
                        buf[bufin] = (byte)(b >> 4); ++bufin;
                        buf[bufin] = (byte)(b & 0xF); ++bufin;

                        // A chunk is flushed when the buffer is full or holds the last byte.
                        // Because buflen is even and two bytes are added per step, bufin reaches
                        // buflen exactly. Example: 100 bytes over INet flush after bytes 16, 32,
                        // 48, 64, 80 and 96, then send a final 8 output bytes after byte 100.
                        if (bufin >= buflen || i == ADataSize)
                        {
                            // After a short send, result is false and the && skips SendData for
                            // later chunks. The loop still finishes the checksum, progress and
                            // delays.
                            result = result && (SendData(buf, bufin) == bufin);
                            bufin = 0;

                            SetProgress((double)i / (double)ADataSize, range.Start, range.Width);
                            // A fixed 50 ms pause follows each chunk; no token is passed to this
                            // delay.
                            NORDELIX.Sys.Core.Delay (50);
                        }

                        if (ADownTo)
                            --buflast;
                        else
                            ++buflast;
                    }

                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }


        /// <summary>
        /// Reads up to maxtrials bytes, each with a 1000 ms timeout, until one equals expected.
        /// Bytes that do not match are consumed and discarded.
        /// </summary>
        private bool CheckIncoming(byte expected, int maxtrials)
        {
            int trial = 0;
            byte data;
            data = 255;
            bool result;
            do
            {
                result = comm.ReadByte(ref data, 1000);
                result = (result && data == expected);
                trial++;
            } while (!result && trial < maxtrials);
            return result;
        }


        /// <summary>
        /// Full write: not read-only, sent all at once, buffers purged first.
        /// </summary>
        public bool SendCommand(DeviceCommand ACommand)
        {
            return SendCommand(ACommand, false, true, true);
        }

        /// <summary>
        /// Sends an address, command and confirmation sequence and checks that the device echoes
        /// each part. With AReadOnly nothing is sent and only the echoes are checked. Internet
        /// connections always take the all-at-once path, whatever AAllAtOnce says.
        /// </summary>
        public bool SendCommand(DeviceCommand ACommand, bool AReadOnly, bool AAllAtOnce = true, bool APurge = true)
        {
            if (comm != null)
            {
                bool result = true;
                bool tryAllAtOnce = AAllAtOnce || (comm.ConType == ConType.INet);
                byte devaddr = ACommand.Address;
                // Addresses below 128 get bit 7 added for the wire, but the echo is compared with
                // the plain address: address 5 goes out as 133 and 5 is expected back.
                byte nativeaddr = (byte)((devaddr < 128) ? (128 + devaddr) : devaddr);
                byte command = ACommand.Command;
                // The top bit is masked off for sending. When it is set in ACommand.Confirmation,
                // the byte-by-byte path does not send the confirmation and no confirmation echo is
                // awaited.
                byte confirmation = (byte)(ACommand.Confirmation & 0x7F);
                
                if (!AReadOnly)
                {
                    if (APurge) comm.Purge(true, true);
                    // All-at-once packs the parts into one write, leaving out a zero confirmation.
                    // The exception is wire address 255: then command and confirmation are sent as
                    // two bytes and no address is sent.
                    if (tryAllAtOnce)
                    {
                        // Adressierung mit 255 zugelassen
                        if (nativeaddr == 255)
                        {
                            var buf = new byte[] { command, confirmation };
                                result = comm.SendData(buf, 2) == 2;
                        }
                        else if (confirmation > 0)
                        { var buf = new byte[] { nativeaddr, command, confirmation };
                            result = comm.SendData(buf, 3) == 3;
                        }
                        else
                        { var buf = new byte[] { nativeaddr, command };
                                result = comm.SendData(buf, 2) == 2;
                        }
                    }
                    else
                    {
                        // Byte-by-byte mode sends only the address here; with wire address 255 it
                        // sets result to false, so the command returns false after the purge.
                        if (nativeaddr != 255)
                            result = comm.SendByte(nativeaddr);
                        else
                            result = false;
                    }
                }


                // Waits for the address echo with up to 5 reads; skipped for wire address 255.
                result = result && ((nativeaddr == 255) || CheckIncoming(devaddr, 5));
                if (!result)
                    return result;

                // In byte-by-byte mode each later part is sent only after the previous echo was
                // seen, with a 6 ms pause first.
                if (!tryAllAtOnce && !AReadOnly)
                {
                    NORDELIX.Sys.Core.Delay(6);
                    result = comm.SendByte(command);
                }

                // The command echo gets up to 2 reads of 1000 ms each.
                result = result && CheckIncoming(command, 2);
                if (!result)
                    return result;

                if (confirmation > 0 && (ACommand.Confirmation & 0x80) == 0)
                {

                    if (!tryAllAtOnce && !AReadOnly)
                    {
                        NORDELIX.Sys.Core.Delay (6);
                        result = comm.SendByte (confirmation);
                    }
                    result = result && CheckIncoming(confirmation, 2);
                }

                return result;
            }
            else
                return false;

        }
        /// <summary>
        /// Bearbeitet eine abschließende Bestätigung bei Empfang von SendHiLoBuffered
        /// verwendet automatisch SendHiLoTimouts.Default()
        /// </summary>
        /// <param name="ACRC">Erwarteter Wert vom Gerät</param>
        /// <returns>TRUE: Bestätigung erfolgt</returns>
        public bool CheckAndConfirm(ushort ACRC)
        {
            return CheckAndConfirm(ACRC, SendHiLoTimeouts.Default());
        }


        /// <summary>
        /// Bearbeitet eine abschließende Bestätigung bei Empfang von SendHiLoBuffered
        /// </summary>
        /// <param name="ACRC">Erwarteter Wert vom Gerät</param>
        /// <param name="ATimeOuts">Letzte bekannte gemessene Wartetieme im Millisekunden (von Aufrufer abgefragt)
        /// Im Nachhinein wird empfohlen als Timeout die 2-fache gemessene Zeit zu verwenden.</param>
        /// <returns>TRUE: Bestätigung erfolgt</returns>
        public bool CheckAndConfirm(ushort ACRC, SendHiLoTimeouts ATimeOuts)
        {
            try
            {
                // Reads the device's 16-bit checksum in BitConverter's machine byte order and
                // compares it with ACRC. On a match it sends 1, waits WaitConf ms if that is
                // positive, and needs 1 back within ReadConf. A short read or a mismatch sends 0
                // instead. Every failure path, including exceptions, ends at return false.
                byte[] ba = new byte[2];
                if (ReadData(ref ba, 2, ATimeOuts.ReadCRC) == 2 &&
                    ACRC == BitConverter.ToUInt16(ba, 0))
                {
                    if (SendByte(1))
                    {
                        if (ATimeOuts.WaitConf > 0)
                        { NORDELIX.Sys.Core.Delay(ATimeOuts.WaitConf); }
                        byte bResult = 0;
                        if (ReadByte(ref bResult, 0, ATimeOuts.ReadConf) &&
                            bResult == 1)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    SendByte(0);
                }
            }
            catch
            { ;}

            return false;
        }

        //###########################################################
        //
        // SEARCH
        //
        //###########################################################      

        private bool SearchIsAborted
        {
            // True when cancellation was requested or the link dropped; each search checks it
            // between steps and stops.
            get
            {
                return (IsCancelled || !CommConnected);
            }
        }


        /// <summary>
        /// Dispatches on the device type of prm.DeviceClass; other types get an empty result.
        /// </summary>
        public DeviceSearchResult Search(DeviceSearchParams prm)
        {
            switch (NORDELIX.DL.Core.DevType(prm.DeviceClass))
            {
                case DeviceType.Datalogger:
                    return SearchDataloggers(prm);
                case DeviceType.iModem:
                    return SearchiModems(prm);
                case DeviceType.iSens:
                    return SearchiSens(prm);
                default:
                    return new DeviceSearchResult();
            }
        }

        /// <summary>
        /// Probes with addressed requests at one or more baud rates until bytes come back, then
        /// turns the reply bytes into addresses. Without a fixed prm.Baud it tries 9600 and then
        /// 115200, stopping after the second attempt or as soon as any byte arrives. The reported
        /// baud is the one that produced the reply.
        /// </summary>
        public DeviceSearchResult SearchDataloggers(DeviceSearchParams prm)
        {
            DeviceSearchResult result = new(){DeviceClass = prm.DeviceClass};

            if (CommConnected)
            {
                int trial = 0;
                int baud = 0;
                int n = 0;
                int trialrun = 0;
                var buf = new byte[1] { 0xFF };
                do
                {
                    trial++;
                    trialrun++;
                    if (SearchIsAborted)
                        break;
                    comm.Purge (true, true);
                    // The DCU class sets trial to 4. That value selects the DCU message, the
                    // DeviceCommand(0, 6, 0) probe and the count-style reply below, and the loop
                    // condition trial < 4 ends the loop after this pass.
                    if (prm.DeviceClass == DeviceClass.DCU)
                    {
                        trial = 4;  // nur dieser Versuch
                        baud = 19200;
                    }
                    else
                    {
                        if (prm.Baud >= 0)
                        {
                            // A trial of 100 fails the loop condition, so this is the only pass.
                            trial = 100; // nur dieser Versuch
                            baud = prm.Baud;
                        }
                        else
                        {
                            switch (trial)
                            {
                                case 1: baud = 9600; break;
                                case 2: baud = 115200; break;
                                case 3: baud = 8192; break;
                                case 4: baud = 19200; break; // für DCU1000 bzw.DCU2000
                                default: baud = 9600; break;
                            }
                        }
                    }

                    string sMsg;
                    if (trial == 4) // für DCU1000 bzw.DCU2000
                        sMsg = Localization.Text(IDS.Suche, true) + " DCU";
                    else
                    {
                        if (prm.DevAddress >= 0)
                            sMsg = Localization.Text(IDS.SucheGeraet, true);
                        else
                            sMsg = Localization.Text(IDS.SucheGeraete, true);

                        // The message shows the baud rate when the device can change it, otherwise
                        // the attempt number.
                        if (comm.BaudIsVariable && baud > 0)
                            sMsg += " (" + baud.ToString() + " Bd)";
                        else
                            sMsg += " (" + trialrun.ToString() + ")";
                    }

                    if (prm.InfoText)
                        comm.Display.WriteStateMsg(sMsg);

                    if (SearchIsAborted)
                        break;
                    comm.ChangeBaud(baud);
                    if (SearchIsAborted)
                        break;
                    comm.Log.Write("send command");
                    if (trial == 4) // für DCU1000 bzw.DCU2000
                        SendCommand(new DeviceCommand(0, 6, 0));
                    else
                    {
                        if (prm.DevAddress >= 0)
                        {
                            // Single-address probe: the address plus 128, followed by byte 126.
                            byte addr = (byte)(128 + prm.DevAddress);
                            var buf2 = new byte[2] { addr, 126 };
                            comm.SendDataEx(buf2, 2, 2000);
                        }
                        else
                        {
                            // Broadcast probe: 33 pairs for addresses 0 to 32, each address plus
                            // 128 followed by 126, giving 66 bytes in one write.
                            int len = 66;
                            var buf2 = new byte[len];
                            for (int i = 0; i <= 32; ++i)
                            {
                                buf2[2 * i] = (byte)(128 + i);
                                buf2[2 * i + 1] = 126;
                            }
                            comm.SendDataEx(buf2, len, 2000);
                        }
                    }
                    if (SearchIsAborted)
                        break;
                    // A single-address probe waits for one byte with the default timeout. A
                    // broadcast collects up to 4096 bytes within 2000 ms, and the count read
                    // becomes n.
                    if (prm.DevAddress >= 0)
                    {
                        byte b = 0xFF;
                        buf = new byte [1];
                        if(comm.ReadByte (ref b))
                        {
                            n = 1;
                            buf [0] = b;
                        }
                        else
                            buf [0] = 0;                        
                    }
                    else
                    {
                        buf = new byte[4096];
                        n = comm.ReadDataEx(ref buf, 4096, 2000);
                    }
                    if (n > 0)
                    {
                        result.Baud = baud;
                        // For a DCU the first byte is taken as a count c and replaced by the list
                        // 0 to c-1: a reply of 3 gives addresses 0, 1 and 2. A count of 0 leaves n
                        // at 0, so nothing is added.
                        if (trial == 4) // für DCU1000 bzw.DCU2000
                        {   // DCU1000 bzw.DCU2000 antwortet mit Anzahl aller vorhandenen Messstellen
                            n = buf[0];
                            if (n > 0)
                            {
                                buf = new byte[n];
                                for (int i = 0; i < n; ++i)
                                    buf[i] = (byte)(i);
                            }
                        }

                    }

                    // An abort also ends the loop by setting trial to 100.
                    if (SearchIsAborted)
                        trial = 100;

                    //  9600 wird auf jeden Fall geprüft
                    if (trial == 2) 
                        trial = 100;
                    
                } while ((trial < 4) && (n <= 0));

                // Only reply bytes from 0 to 32 count as addresses, at most 128 are kept, and
                // duplicates stay. The DCU list passes through the same filter, so a count of 40
                // yields only 0 to 32.
                for (int i = 0; i < n; ++i)
                {
                    if ((buf[i] >= 0) && (buf[i] <= 32))
                    {
                        if(result.Addresses.Count < 128)
                            result.Addresses.Add(buf[i]);
                    }
                }
            }

            return result;
        }



        // Suche iModems
        public DeviceSearchResult SearchiModems(DeviceSearchParams prm)
        {
            // Probes for I3 and LoRa modems by sending 192, 0 and classifying the reply byte.
            // Without a fixed baud it tries 9600 and then 115200. Setting n to 1 on a recognised
            // reply ends all loops.
            DeviceSearchResult result = new();

            var buf = new byte[] { 192, 0 };
            if (CommConnected)
            {
                int trial = 0;
                int n = 0;
                int trialrun = 0;
                while (n == 0 && trial < 2 && !SearchIsAborted)
                {
                    ++trialrun;
                    ++trial;
                    if (SearchIsAborted)
                        break;
                    comm.Purge (true, true);
                    int baud;
                    if (prm.Baud >= 0)
                    {
                        trial = 100; // nur dieser Versuch
                        baud = prm.Baud;
                    }
                    else
                        baud = (trial == 2) ? 115200 : 9600;

                    string sMsg = Localization.Text(IDS.Suche, true) + " " + Localization.Text(IDS.iModem, false);
                    if (comm.BaudIsVariable && baud > 0)
                        sMsg += " (" + baud.ToString() + " Bd)";
                    else
                        sMsg += " (" + trialrun.ToString() + ")";

                    if (prm.InfoText)
                        comm.Display.WriteStateMsg(sMsg);

                    if (SearchIsAborted)
                        break;
                    comm.ChangeBaud(baud);
                    if (SearchIsAborted)
                        break;


                    // Up to three sends per baud rate, 100 ms apart after the first.
                    int locTrial = 0;
                    int maxTrial = 3;
                    while (n == 0 && locTrial < maxTrial && !SearchIsAborted)
                    {
                        ++locTrial;
                        if (locTrial>1)
                            NORDELIX.Sys.Core.Delay (100);
                        if (SearchIsAborted)
                            break;

                        comm.Log.Write("send command");
                        comm.SendDataEx(buf, 2, 2000);
                        if (SearchIsAborted)
                            break;

                        int tr = 0;
                        byte data = 0xFF;
                        bool okCheck = false;
                        // Up to five reads of 1000 ms each. Which reply byte counts depends on the
                        // searched class: I3 accepts 192, LoRa accepts 82, and other classes
                        // accept either.
                        while (!okCheck && tr < 5 && !SearchIsAborted)
                        {
                            ++tr;
                            okCheck = comm.ReadByte(ref data, 1000);
                            // bei NORDELIX wurde überall 192 erwartet!
                            switch (prm.DeviceClass)
                            {
                                case DeviceClass.I3:
                                    okCheck = okCheck && data == 192;
                                    break;
                                case DeviceClass.LoRa:
                                    okCheck = okCheck && data == 82;
                                    break;
                                default:
                                    okCheck = okCheck && (data == 192 || data == 82);
                                    break;
                            }
                        }

                        if (okCheck && !SearchIsAborted)
                        {

                            // Reply 82 is recorded as LoRa at address 192 only when searching for
                            // iModem or LoRa. Then Size - 1 header bytes are read within 3000 ms
                            // into a local header, which removes them from the input.
                            if (data == 82)
                            {
                                if (prm.DeviceClass == DeviceClass.iModem || prm.DeviceClass == DeviceClass.LoRa)
                                {
                                    n = 1;
                                    result.DeviceClass = DeviceClass.LoRa;
                                    result.Addresses.Add(192);
                                    result.Baud = baud;
                                    var hd = new NORDELIX.DL.LoRaWan.DeviceHeader();
                                    comm.ReadDataEx(ref hd.Data, hd.Size - 1, 3000);
                                }
                            }
                            else
                            if (data == 192)
                            {
                                // Reply 192 counts as I3 only when searching for iModem or I3 and
                                // the next byte, read within 1000 ms, is 0. Then Size header bytes
                                // are read within 3000 ms into a local header.
                                if ((prm.DeviceClass == DeviceClass.iModem || prm.DeviceClass == DeviceClass.I3) &&
                                    comm.ReadByte(ref data, 1000) && data == 0)
                                {
                                    n = 1;
                                    result.DeviceClass = DeviceClass.I3;
                                    result.Addresses.Add(192);
                                    result.Baud = baud;
                                    var hd = new NORDELIX.DL.iModem.DeviceHeader();
                                    comm.ReadDataEx (ref hd.Data, hd.Size, 3000);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sends one 4-byte iSens command frame per baud rate, 9600 up to 921600 (or only
        /// prm.Baud), until bytes arrive, then splits the reply into 9-byte frames. Address 250 is
        /// used when no DevAddress is given; frames from any address are then accepted.
        /// </summary>
        public DeviceSearchResult SearchiSens(DeviceSearchParams prm)
        {
            DeviceSearchResult result = new DeviceSearchResult();

            if (CommConnected)
            {
                DL.iSens.CommandoFrame cmd = new DL.iSens.CommandoFrame (0){ 
                    Address = (prm.DevAddress >= 0) ? Core.RangeByte (prm.DevAddress) : (byte)250,
                    Commando = 1
                };
                // The CRC is computed after the initializer has set Address and Commando.
                cmd.CRC = cmd.CalculateCRC();

                int trial = 0;

                int baud;
                int n = 0;
                // Receive capacity when every address is probed; a single-address probe asks for
                // 13 bytes.
                int totalbytes = 4608;
                var data = new byte[totalbytes];
                var rec = new byte[totalbytes];
                do
                {
                    ++trial;

                    if (SearchIsAborted)
                        break;

                    comm.Purge(true, true);

                    if (prm.Baud >= 0)
                    {
                        trial = 100; // nur dieser Versuch
                        baud = prm.Baud;
                    }
                    else
                    {
                        switch (trial)
                        {
                            case 1: baud = 9600; break;
                            case 2: baud = 19200; break;
                            case 3: baud = 38400; break;
                            case 4: baud = 57600; break;
                            case 5: baud = 115200; break;
                            case 6: baud = 230400; break;
                            case 7: baud = 460800; break;
                            case 8: baud = 921600; break;
                            default: baud = 9600; break;
                        }
                    }

                    string sMsg = Localization.Text(IDS.Suche, true) + " " + ((prm.DevAddress >= 0) ? Localization.Text(IDS.Geraet_AdrSuch, true) : Localization.Text(IDS.Geraete_AdrSuch, true));
                    if (baud > 0)
                        sMsg += " (" + baud.ToString() + " Bd)";

                    if (prm.InfoText)
                        comm.Display.WriteStateMsg(sMsg);

                    if (SearchIsAborted)
                        break;

                    comm.ChangeBaud (baud);

                    if (SearchIsAborted)
                        break;

                    comm.SendData(cmd.Data, 4);

                    n = 0; // Antwort-Bytes accumulated
                    int maxbytes_toget = (prm.DevAddress >= 0) ? 13 : totalbytes;  // minimum frame length
                    int n1;
                    do		     // empfangene Zeichen in einem Puffer zwischenspeichern
                    {
                        // Each read waits up to 100 ms. The inner loop also requires n == 0, so it
                        // leaves after the first read that returns data. Example: a single-address
                        // probe asks for 13; a first read of 9 sets n to 9 and ends both loops.
                        n1 = comm.ReadDataEx(ref data, maxbytes_toget, 100);   // wait for each single byte up to max 100ms
                        if (n1 > 0)
                        {
                            // Bytes are appended at offset n of rec; data is only a scratch buffer
                            // for each read.
                            System.Array.Copy(data, 0, rec, n, n1);
                            n += n1;
                            maxbytes_toget -= n1;
                        }

                    } while (   (n1 > 0)                                    // continue reading until nothing read for 100ms
                                && (maxbytes_toget > 0)                     // or until expected number of bytes read
                                && (n == 0));                               // Implementation V3: abort outer loop once first received data arrived

                } while ((trial < 8) && (n == 0) && !SearchIsAborted);

                int pos = 0;
                var resp = new DL.iSens.CommandoFrame(5);
                // Parses rec as 9-byte response frames. With prm.Echo, each frame is taken to be
                // preceded by the 4-byte echo of the sent frame, which is skipped. A remainder
                // shorter than 9 bytes ends parsing. Example: n = 13 with Echo skips 4 bytes,
                // parses bytes 4 to 12, then stops.
                while (pos < n && !SearchIsAborted)
                {
                    if(prm.Echo)
                        pos += 4; // CommandoFrame is always 4 Bytes
                    if (pos + 9 <= n)
                    {
                        System.Array.Copy(rec, pos, resp.Data, 0, 9);
                        pos += 9;
                        // A response is kept when its command matches and its address equals the
                        // probed one, or has any value for the 250 broadcast.
                        if (
                            (resp.Address == cmd.Address || cmd.Address == 250) && 
                            (resp.Commando == cmd.Commando) 
                           )
                        {
                            result.Addresses.Add(resp.Address);
                        }
                    }
                    else
                    { 
                        pos = n;
                    }
                }

            }

            return result;
        }


        /// <summary>
        /// Repeats the address probe until the device echoes its address or timeout ms have passed.
        /// At least one attempt is always made, and each retry waits 500 ms first. Exceptions count
        /// as failed attempts.
        /// </summary>
        public bool SimplePing(byte devaddr, int timeout)
        {
            if (comm == null)
                return false;
            else
            {
                bool result = true;
                byte[] ba = new byte[] { ((byte)(devaddr | 128)), (byte)126 };

                byte data = 0xFF;
                DateTime start = DateTime.Now;
                TimeSpan need;
                do
                {
                    try
                    {
                        if (!result)
                            NORDELIX.Sys.Core.Delay (500);
                        comm.Purge (true, true);
                        comm.SendDataEx (ba, 2, 2000);
                        // The echo is compared with devaddr, not with the sent byte: devaddr 5 is
                        // sent as 133 and 5 is expected. The following loop drains leftover input
                        // with 100 ms reads until one fails.
                        result = (comm.ReadByte(ref data) && data == devaddr);
                        bool flag = true;
                        byte purge = 0;
                        while (flag)
                            flag = comm.ReadByte(ref purge, 100);
                    }
                    catch
                    {
                        result = false;
                    }
                    need = System.DateTime.Now - start;
                }
                while (!result && need.TotalMilliseconds <= timeout);
                return result;

            }
        }


        /// <summary>
        /// Passes through the global setting.
        /// </summary>
        public bool TimeSynchronization
        {
            get
            {
                return Settings.TimeSynchronization;
            }
        }

        // Read/write behavior

        public bool PingBeforeReadData
        {
            // True only for serial, Bluetooth and USB connections; no device or any other type
            // gives false.
            get
            {
                return comm != null && (
                    comm.ConType == NORDELIX.Com.ConType.Serial ||
                    comm.ConType == NORDELIX.Com.ConType.BT ||
                    comm.ConType == NORDELIX.Com.ConType.USB);
            }
        }


	    /// <summary>
	    /// Settings values of zero or below become 1, so at least one trial is made.
	    /// </summary>
	    public int ReadDataMaxTrial 
	    {
		    get
		    {
			    if (Settings.ReadDataMaxErrors <= 0)
				    return 1;
			    else
				    return Settings.ReadDataMaxErrors;
		    }
	    }


        /// <summary>
        /// Allowed when the setting permits it; otherwise only while the device is in internet or
        /// low-energy mode.
        /// </summary>
        public bool ReadDataTrialResetAllowed
        { 
            get	
		    {
			    if (Settings.ReadDataErrorResetAllowed)
				    return true;
			    else
				    return comm != null && (comm.InternetMode || comm.LowEnergyMode);
		    }
        }


	    /// <summary>
	    /// Same floor of 1 as ReadDataMaxTrial.
	    /// </summary>
	    public int ReadDataMaxRequest 
	    {
		    get
		    {
			    if (Settings.ReadDataMaxRequest <= 0)
				    return 1;
			    else
				    return Settings.ReadDataMaxRequest;
		    }
	    }



	    public bool ReadDataWithLog
	    { 
		    get	
		    { 
			    return Settings.ReadDataLog; 
		    }
	    }


	    /// <summary>
	    /// Open-ended reads apply only in internet mode; false without a device.
	    /// </summary>
	    public bool ReadDataOpenEnd
	    {
		    get
		    {
			    return comm != null && comm.InternetMode;
		    }
	    }


        /// <summary>
        /// Returns 0 when the baud cannot vary, no device is set, or the stored value is 0 or
        /// below.
        /// </summary>
        public int ReadDataBaud
        {
            get
            {
                if (BaudIsVariable && comm != null)
                {
                    if (comm.Params.ReadDataBaud <= 0)
                        return 0;
                    else
                        return comm.Params.ReadDataBaud;
                }
                else 
                    return 0;
            }
            // Stores the value even when BaudIsVariable is false, so the getter may report 0
            // anyway; without a device the value is dropped.
            set
            {
                if (comm != null)
                    comm.Params.ReadDataBaud = value;
            }
        }


        public int ReadDataRequestMode
        {
            get
            {
                return Settings.ReadDataRequestMode;
            }
        }


        /// <summary>
        /// Chooses the pre-confirmation scheme by connection type. Serial and unlisted types
        /// replace a Default setting with Cyclic, Count 2, From 1. Bluetooth takes the setting
        /// unchanged. Internet in RFC mode forces None; otherwise it uses the setting. Without a
        /// device the result is None with Count 1.
        /// </summary>
        public PreConfirmation ReadDataPreConfirmation
        {
            get
            {
                PreConfirmation result = new PreConfirmation();
                if (comm != null)
                {
                    switch (comm.ConType)
                    {
                        case ConType.Serial:
                            if (Settings.ReadDataPreConfirmation.Type == PreConfirmationType.Default)
                            {
                                result.Type = PreConfirmationType.Cyclic;
                                result.Count = 2;
                                result.From = 1;
                            }
                            else
                                result = Settings.ReadDataPreConfirmation;
                            break;
                        case ConType.BT:
                            result = Settings.ReadDataPreConfirmation;
                            break;
                        case ConType.INet:
                            if (comm.Params.RfcMode)
                            {
                                result.Type = PreConfirmationType.None;
                                result.Count = 2;
                                result.From = 1;
                            }
                            else
                                result = Settings.ReadDataPreConfirmation;
                            break;
                        default:
                            if (Settings.ReadDataPreConfirmation.Type == PreConfirmationType.Default)
                            {
                                result.Type = PreConfirmationType.Cyclic;
                                result.Count = 2;
                                result.From = 1;
                            }
                            else
                                result = Settings.ReadDataPreConfirmation;
                            break;
                    }
                }
                else
                {
                    result.Type = PreConfirmationType.None;
                    result.Count = 1;
                    result.From = 1;
                }
                // Count and From are raised to at least 1 here for every branch.
                result.Count = Math.Max(result.Count, 1);
                result.From = Math.Max(result.From, 1);
                return result;
            }
        }



        /// <summary>
        /// Sends ACount bytes of value 1 in one write with a 2000 ms timeout. A count of zero or
        /// less, or no device, sends nothing; exceptions are ignored.
        /// </summary>
        public void SendPreConfirmations(int ACount)
        {
            if (comm != null && ACount > 0)
            {
                try
                {
                    byte[] cnt = new byte[ACount];
                    for (int i = 0; i < ACount; ++i) cnt[i] = (byte)1;
                    comm.SendDataEx(cnt, ACount, 2000);
                }
                catch
                {
                    ;
                }
            }
        }



	    /// <summary>
	    /// False without a device.
	    /// </summary>
	    public bool LowEnergyMode
	    {
		    get
		    {
			    return comm != null && comm.LowEnergyMode;
		    }
	    }


    }
}
