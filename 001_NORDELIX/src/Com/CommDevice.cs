/*
 * Base class for a byte link whose transport comes from subclasses through the virtual Do* hooks,
 * ConnectAsync and DisconnectAsync; the base hooks send and receive nothing. Connect and
 * Disconnect cancel pending work, reopen or close the log, start the async operation on the thread
 * pool and return at once, so the result comes through callbacks or through polling with
 * WaitForConnected and WaitForDisconnected. Public reads, sends and baud changes branch on
 * RfcState: at 0, bytes pass straight to the hooks, and at 1 they are framed with the Telnet
 * command bytes from RFC, with IAC doubled on send and command sequences removed on receive.
 * Reading needs Prepare, which Connect runs, to have created the read cancellation source first.
 */
using NORDELIX.Sys;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NORDELIX.Com
{
    public class CommDevice
    {
        /// <summary>
        /// Settings this device reads on each call, such as Params.Timeout.Read and
        /// Params.Timeout.Write, the default waits of ReadByte, ReadData, SendByte and SendData.
        /// </summary>
        public CommDeviceParams Params = new CommDeviceParams();
        public DisplayMessages Display = new DisplayMessages();
        public CommLog Log = new CommLog();

        /// <summary>
        /// Each operation has its own cancellation source. Cancel trips every source that exists,
        /// and Connect, Disconnect and Prepare cancel and dispose the old source before making a
        /// new one.
        /// </summary>
        private CancellationTokenSource cancelConnect = null;
        /// <summary>
        /// Stored by Connect and invoked by evConnected with this device as sender.
        /// </summary>
        private EventHandler<CommResultEventArgs> onConnected = null;

        private CancellationTokenSource cancelDisconnect = null;
        /// <summary>
        /// Stored by Disconnect and called by InternalDisconnected only after AfterDisconnect has
        /// reset the RFC state and finished the log.
        /// </summary>
        private EventHandler<CommResultEventArgs> onDisconnected = null;

        private CancellationTokenSource cancelRead = null;
        private CancellationTokenSource cancelSend = null;

        public CommDevice()
        {
            // RfcState 0 selects plain transfer until ValidateRfcState runs. RfcBaud -1 marks no
            // negotiated baud, so the first RfcChangeBaud always sends its request.
            RfcState = 0;
            RfcBaud = -1;
        }

        public int ID
        {
            get
            {
                return Params.ID;
            }
        }

        public virtual ConType ConType
        {
            get
            {
                return Params.ConType;
            }
            set
            {
                Params.ConType = value;
            }
        }

        /// <summary>
        /// LowEnergyMode, InternetMode and BaudIsVariable are false in the base class and change
        /// only through overrides. BaudIsVariable gates InitSearchBaud.
        /// </summary>
        public virtual bool LowEnergyMode
        {
            get
            {
                return false;
            }
        }

        public virtual bool InternetMode
        {
            get
            {
                return false;
            }
        }

        public virtual bool BaudIsVariable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if the task finished, faulted or was cancelled within timeout ms. A late
        /// task keeps running, since nothing here cancels it.
        /// </summary>
        protected async Task<bool> WaitForTaskWithTimeout(Task task, int timeout)
        {
            await Task.WhenAny(task, Task.Delay(timeout));
            return task.IsCompleted;
        }
        /// <summary>
        /// ValidateRfcState runs first so that RfcState matches the current settings before fresh
        /// read and send cancellation sources replace the old ones.
        /// </summary>
        public void Prepare()
        {
            ValidateRfcState();
            PrepareReading();
            PrepareSending();
        }

        /// <summary>
        /// Trips each existing source without disposing or nulling it, so a loop polling the source
        /// sees the request. An exception from any call ends the sequence silently.
        /// </summary>
        public void Cancel()
        {
            try
            {
                if (cancelConnect != null)
                {
                    cancelConnect.Cancel();
                }
                if (cancelDisconnect != null)
                {
                    cancelDisconnect.Cancel();
                }
                if (cancelSend != null)
                {
                    cancelSend.Cancel();
                }
                if (cancelRead != null)
                {
                    cancelRead.Cancel();
                }
            }
            catch { }
        }

        /// <summary>
        /// Baud hook for plain mode. The base returns true without changing anything.
        /// </summary>
        protected virtual bool DoBaudChange(int baud)
        {
            return true;
        }

        /// <summary>
        /// A baud of 0 or less is ignored and reports success. Otherwise plain mode hands the value
        /// to DoBaudChange, and RFC mode negotiates it over the link.
        /// </summary>
        public bool ChangeBaud(int baud)
        {
            if (baud > 0)
            {
                Log.Write("Change baud to " + baud.ToString());
                if (RfcState == 0)
                {
                    return DoBaudChange(baud);
                }
                else
                {
                    return RfcChangeBaud(baud);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads 0 when RFC is not enabled, and otherwise the last negotiated RFC baud, which is -1
        /// until a change succeeds. Setting it calls ChangeBaud and drops the result.
        /// </summary>
        public virtual int CurrentBaud
        {
            get
            {
                if (!RfcEnabled)
                {
                    return 0;
                }
                return RfcBaud;
            }
            set
            {
                ChangeBaud(value);
            }
        }

        /// <summary>
        /// Returns -1 unless a subclass makes the baud variable; then it returns
        /// Params.InitSearchBaud, which is itself -1 by default.
        /// </summary>
        public virtual int InitSearchBaud
        {
            get
            {
                if (!BaudIsVariable)
                {
                    return -1;
                }
                return Params.InitSearchBaud;
            }
        }

        protected virtual void DoPurge(bool inbuf, bool outbuf)
        {
        }

        /// <summary>
        /// Only the log message depends on the flags. DoPurge is called even when both flags are
        /// false, and the base version does nothing.
        /// </summary>
        public void Purge(bool AIn, bool AOut)
        {
            if (AIn && AOut)
            {
                Log.Write("Purge");
            }
            else if (AIn)
            {
                Log.WriteIn("Purge in");
            }
            else if (AOut)
            {
                Log.WriteOut("Purge out");
            }

            DoPurge(AIn, AOut);
        }

        protected void WriteExtDebugMsg(string text)
        {
            Display.WriteExtDebugMsg(text);
            Log.Write(text);
        }

        /// <summary>
        /// Cancels leftover work, reopens the log under Params.InfoTitle, then rebuilds the RFC
        /// state and the read and send sources.
        /// </summary>
        private void BeforeConnect()
        {
            Cancel();
            Log.Prepare(Params.InfoTitle);
            Prepare();
        }

        /// <summary>
        /// Returns true at once, whatever the outcome. ANew and AOnFinished go to ConnectAsync,
        /// which reports completion; AOnFinished is also kept in onConnected for evConnected.
        /// </summary>
        public bool Connect(bool ANew, EventHandler<CommResultEventArgs> AOnFinished = null)
        {
            BeforeConnect();
            Log.Write("Connecting");

            onConnected = AOnFinished;

            // Replaced after BeforeConnect so the new attempt gets a token that Cancel has not
            // already tripped.
            if (cancelConnect != null)
            {
                cancelConnect.Cancel();
                cancelConnect.Dispose();
            }
            cancelConnect = new CancellationTokenSource();
            var cancelToken = cancelConnect.Token;
            // The task is not awaited, so the caller never sees exceptions from ConnectAsync.
            var t = Task.Run(async () => await ConnectAsync(ANew, AOnFinished, cancelToken));
            return true;
        }

        /// <summary>
        /// Transport hook. The base returns false and never calls AOnFinished, so a caller waiting
        /// on the callback hears nothing unless an override calls it.
        /// </summary>
        protected virtual async Task<bool> ConnectAsync(bool ANew, EventHandler<CommResultEventArgs> AOnFinished, CancellationToken AToken)
        {
            await Task.Run(() => { });
            return false;
        }

        /// <summary>
        /// Logs the outcome and its text, then forwards the event to the callback saved by Connect.
        /// </summary>
        private void evConnected(object sender, CommResultEventArgs e)
        {
            Log.Write("Connected=" + e.Success.ToString() + " " + e.Text);
            onConnected?.Invoke(this, e);
        }

        public virtual bool Connected
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Produces only two states, both derived from the virtual Connected flag.
        /// </summary>
        public CommConnectionState ConnectionState
        {
            get
            {
                if (!Connected)
                {
                    return CommConnectionState.Disconnected;
                }
                return CommConnectionState.Connected;
            }
        }

        /// <summary>
        /// Polls Connected about every 10 ms until it is true, timeout ms have passed or the
        /// connect token is cancelled. It then reads Connected again as the result.
        /// </summary>
        public bool WaitForConnected(int timeout)
        {
            CancellationToken ct;
            if (cancelConnect == null)
            {
                // Before any Connect there is no source, so a token that can never be cancelled is
                // used and only the timeout ends the wait.
                ct = new CancellationToken(false);
            }
            else
            {
                ct = cancelConnect.Token;
            }
            var start = System.DateTime.Now;
            TimeSpan d = System.DateTime.Now - start;

            while (!Connected && (d.TotalMilliseconds <= timeout) && !ct.IsCancellationRequested)
            {
                Core.Delay(10);
                d = System.DateTime.Now - start;
            }
            return Connected;
        }

        protected void BeforeDisconnect()
        {
            Cancel();
        }

        /// <summary>
        /// Like Connect, returns true at once. DisconnectAsync reports to InternalDisconnected,
        /// which logs, tidies up and then calls AOnFinished.
        /// </summary>
        public bool Disconnect(EventHandler<CommResultEventArgs> AOnFinished = null)
        {
            Log.Write("Disconnecting");
            // BeforeDisconnect cancels the read source first, so read loops polling ReadCancelled
            // stop early.
            BeforeDisconnect();
            if (cancelDisconnect != null)
            {
                cancelDisconnect.Cancel();
                cancelDisconnect.Dispose();
            }
            cancelDisconnect = new CancellationTokenSource();
            var cancelToken = cancelDisconnect.Token;
            onDisconnected = AOnFinished;
            var t = Task.Run(async () => await DisconnectAsync(InternalDisconnected, cancelToken));
            return true;
        }

        /// <summary>
        /// Mirrors WaitForConnected: polls until Connected turns false, the time runs out or the
        /// disconnect token is cancelled, and returns !Connected.
        /// </summary>
        public bool WaitForDisconnected(int timeout)
        {
            CancellationToken ct;
            if (cancelDisconnect == null)
            {
                ct = new CancellationToken(false);
            }
            else
            {
                ct = cancelDisconnect.Token;
            }
            var start = System.DateTime.Now;
            TimeSpan d = System.DateTime.Now - start;

            while (Connected && (d.TotalMilliseconds <= timeout) && !ct.IsCancellationRequested)
            {
                Core.Delay(10);
                d = System.DateTime.Now - start;
            }
            return !Connected;
        }

        /// <summary>
        /// Base transport hook that reports success. If AToken is already cancelled, the awaited
        /// Task.Run throws and AOnFinished is not called.
        /// </summary>
        protected virtual async Task<bool> DisconnectAsync(EventHandler<CommResultEventArgs> AOnFinished, CancellationToken AToken)
        {
            var result = new CommResultEventArgs(this) { Success = true };
            await Task.Run(() => { }, AToken);
            AOnFinished?.Invoke(null, result);
            return true;
        }

        /// <summary>
        /// Runs AfterDisconnect before the user callback, so that callback sees RfcState 0, RfcBaud
        /// -1 and a finished log.
        /// </summary>
        private void InternalDisconnected(object sender, CommResultEventArgs e)
        {
            Log.Write("Disconnected=" + e.Success.ToString() + " " + e.Text);
            AfterDisconnect();
            onDisconnected?.Invoke(this, e);
        }

        /// <summary>
        /// Drops the connect and disconnect sources, so a later Wait call falls back to a token
        /// that is never cancelled. The read and send sources stay until the next Prepare.
        /// </summary>
        protected void AfterDisconnect()
        {
            if (cancelConnect != null)
            {
                cancelConnect.Cancel();
                cancelConnect.Dispose();
                cancelConnect = null;
            }
            if (cancelDisconnect != null)
            {
                cancelDisconnect.Cancel();
                cancelDisconnect.Dispose();
                cancelDisconnect = null;
            }
            RfcState = 0;
            RfcBaud = -1;
            Log.Finish();
        }

        /// <summary>
        /// Pausing is off in the base class, and Pause and Resume do nothing unless overridden.
        /// </summary>
        public virtual bool CanPause
        {
            get
            {
                return false;
            }
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        // Read Functional

        private void PrepareReading()
        {
            // The old source is cancelled and disposed, and every later ReadCancelled check looks
            // at the new one.
            if (cancelRead != null)
            {
                cancelRead.Cancel();
                cancelRead.Dispose();
            }
            cancelRead = new CancellationTokenSource();
        }

        /// <summary>
        /// Read loops poll this. cancelRead is null until PrepareReading has run, so reading before
        /// Prepare throws.
        /// </summary>
        private bool ReadCancelled
        {
            get
            {
                return cancelRead.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Asks the transport whether input is waiting. The base answer is false.
        /// </summary>
        public bool CheckInput()
        {
            return DoInputCheck();
        }

        protected virtual bool DoInputCheck()
        {
            return false;
        }

        /// <summary>
        /// Transport hook that reads one byte within timeout ms. The base sets data to 0 and fails.
        /// </summary>
        protected virtual bool DoByteRead(ref byte data, int timeout)
        {
            data = 0;
            return false;
        }

        /// <summary>
        /// Fills data from offset one byte at a time through ReadByte and stops at the first byte
        /// that does not arrive within timeout. Returns how many bytes were stored. Because it goes
        /// through ReadByte, the base version follows RfcState.
        /// </summary>
        protected virtual int DoDataRead(ref byte[] data, int offset, int count, int timeout)
        {
            int done = 0;
            int i = offset;
            byte b = 0;
            while (done < count)
            {
                if (!ReadByte(ref b, timeout))
                {
                    break;
                }
                data[i] = b;
                i++;
                done++;
            }
            return done;
        }

        public bool ReadByte(ref byte data)
        {
            return ReadByte(ref data, Params.Timeout.Read);
        }

        /// <summary>
        /// Dispatches on RfcState, so callers need not know whether RFC framing is active.
        /// </summary>
        public bool ReadByte(ref byte data, int timeout)
        {
            if (RfcState == 0)
            {
                return SingleReadByte(ref data, timeout);
            }
            return RfcReadByte(ref data, timeout);
        }

        /// <summary>
        /// Retries DoByteRead until it succeeds, timeout ms pass or reading is cancelled. Each
        /// received byte is logged as input.
        /// </summary>
        private bool SingleReadByte(ref byte data, int timeout)
        {
            var ts = System.DateTime.Now;
            var ok = false;
            bool stop;
            do
            {
                // The result is ignored here; only DoByteRead decides success.
                DoInputCheck();
                if (DoByteRead(ref data, timeout))
                {
                    Log.WriteIn(data);
                    ok = true;
                }
                else
                {
                    NORDELIX.Sys.Core.Delay(10);
                }
                var d = System.DateTime.Now - ts;
                // With a DoByteRead that fails at once and a timeout of 5000, this makes about 500
                // attempts 10 ms apart.
                stop = ok || d.TotalMilliseconds >= timeout || ReadCancelled;
            } while (!stop);
            return ok;
        }

        public int ReadData(ref byte[] AData, int ADataSize)
        {
            return ReadDataEx(ref AData, ADataSize, Params.Timeout.Read);
        }

        /// <summary>
        /// Reads up to ADataSize bytes into AData from index 0 and returns how many arrived.
        /// ATimeOut, in ms, bounds the whole loop.
        /// </summary>
        public int ReadDataEx(ref byte[] AData, int ADataSize, int ATimeOut)
        {
            if (RfcState == 0)
            {
                return SingleReadDataEx(ref AData, ADataSize, ATimeOut);
            }
            return RfcReadDataEx(ref AData, ADataSize, ATimeOut);
        }

        private int SingleReadDataEx(ref byte[] data, int count, int timeout)
        {
            var done = 0;
            TimeSpan d = new TimeSpan(0);
            var ts = System.DateTime.Now;
            // The check uses <=, and DoDataRead may wait up to timeout for each byte, so a call
            // can run longer than timeout.
            while (done < count && d.TotalMilliseconds <= timeout)
            {
                if (!DoInputCheck())
                {
                    NORDELIX.Sys.Core.Delay(10);
                }
                // Each pass writes from index done, continuing where the previous pass stopped.
                var p = DoDataRead(ref data, done, count - done, timeout);
                done += p;
                d = System.DateTime.Now - ts;
            }
            // Only the first done bytes are logged, after the loop ends.
            Log.WriteIn(data, done);
            return done;
        }

        /// <summary>
        /// Replaced the same way as in PrepareReading. The send loops in this class do not check
        /// cancelSend; only Cancel trips it.
        /// </summary>
        private void PrepareSending()
        {
            if (cancelSend != null)
            {
                cancelSend.Cancel();
                cancelSend.Dispose();
            }
            cancelSend = new CancellationTokenSource();
        }

        /// <summary>
        /// Gate for sending. The base returns false, so base sends stop before any byte goes out.
        /// </summary>
        protected virtual bool DoOutputCheck()
        {
            return false;
        }

        protected virtual bool DoByteSend(byte data, int timeout)
        {
            return false;
        }

        /// <summary>
        /// Sends data[offset] through data[offset+count-1] with DoByteSend and stops at the first
        /// failed byte. An exception, such as an out-of-range index, ends the loop and returns the
        /// count so far.
        /// </summary>
        protected virtual int DoDataSend(byte[] data, int offset, int count, int timeout)
        {
            var done = 0;
            int i = offset;
            try
            {
                while (done < count)
                {
                    if (!DoByteSend(data[i], timeout))
                    {
                        break;
                    }
                    done++;
                    i++;
                }
            }
            catch
            {

            }
            return done;
        }

        /// <summary>
        /// Waits up to Params.Timeout.Write. In RFC mode, a byte equal to IAC goes out doubled.
        /// </summary>
        public bool SendByte(byte data)
        {
            if (RfcState == 0)
            {
                return SingleSendByte(data, Params.Timeout.Write);
            }
            return RfcSendByte(data, Params.Timeout.Write);
        }

        /// <summary>
        /// Sends only when DoOutputCheck allows it and logs the byte on success. Exceptions turn
        /// into false.
        /// </summary>
        private bool SingleSendByte(byte data, int timeout)
        {
            try
            {
                if (!DoOutputCheck())
                {
                    return false;
                }
                if (DoByteSend(data, timeout))
                {
                    Log.WriteOut(data);
                    return true;
                }
                return false;
            }
            catch { }
            return false;
        }


        public int SendData(byte[] AData, int ADataSize)
        {
            return SendDataEx(AData, ADataSize, Params.Timeout.Write);
        }

        /// <summary>
        /// Returns how many of the first ADataSize bytes of AData were delivered, counted in source
        /// bytes even when RFC mode doubles IAC.
        /// </summary>
        public int SendDataEx(byte[] AData, int ADataSize, int ATimeOut)
        {
            if (RfcState == 0)
            {
                return SingleSendDataEx(AData, ADataSize, ATimeOut);
            }
            return RfcSendDataEx(AData, ADataSize, ATimeOut);
        }

        /// <summary>
        /// Keeps calling DoDataSend on the unsent tail until all count bytes are out or more than
        /// timeout ms have passed.
        /// </summary>
        private int SingleSendDataEx(byte[] data, int count, int timeout)
        {
            var ts = System.DateTime.Now;
            TimeSpan d = System.DateTime.Now - ts;
            var done = 0;
            while (done < count && d.TotalMilliseconds <= timeout)
            {
                // There is no pause between passes, so a DoDataSend that keeps returning 0 repeats
                // without rest until the timeout.
                done += DoDataSend(data, done, count - done, timeout);
                d = System.DateTime.Now - ts;
            }
            Log.WriteOut(data, done);
            return done;
        }

        /// <summary>
        /// Subclasses that support RFC framing return true here. RfcEnabled also requires
        /// Params.RfcMode.
        /// </summary>
        protected virtual bool RfcAble
        {
            get
            {
                return false;
            }
        }

        protected bool RfcEnabled
        {
            get
            {
                return RfcAble && Params.RfcMode;
            }
        }

        protected int RfcState { get; set; }

        /// <summary>
        /// Sets RfcState to 1 only when RFC is both possible and requested. Prepare calls this on
        /// every connect.
        /// </summary>
        public void ValidateRfcState()
        {
            RfcState = (RfcEnabled ? 1 : 0);
        }

        protected int RfcBaud { get; set; }

        /// <summary>
        /// Sends RFC.InitCommando and waits for a 6-byte reply, allowing 5000 ms for each step,
        /// then forgets any negotiated baud. Returns true only if every byte went out and six came
        /// back.
        /// </summary>
        protected bool RfcInit()
        {
            Display.WriteStateMsg("Initialize RFC");
            Log.Write("Initialize RFC");
            // Sent through the plain path so the IAC bytes in the commands are not doubled.
            bool ok = SingleSendDataEx(RFC.InitCommando, RFC.InitCommando.Length, 5000) == RFC.InitCommando.Length;
            byte[] tBuffer = new byte[6];
            // Only the length of the reply is checked, not its content, and && skips the read if
            // the send fell short.
            ok = ok && SingleReadDataEx(ref tBuffer, 6, 5000) == 6;
            RfcBaud = -1;
            return ok;
        }

        /// <summary>
        /// Asks the far end to change baud and waits for its confirmation, resending the request
        /// until it is confirmed, a read fails or 20 s pass. On success RfcBaud stores the value,
        /// so a repeat request for the same baud is skipped.
        /// </summary>
        protected bool RfcChangeBaud(int baud)
        {
            if (baud == RfcBaud)
            {
                return true;
            }
            // The baud goes out most significant byte first. On a little-endian machine, 9600
            // (0x00002580) gives pBytes 80 25 00 00, which are placed as 00 00 25 80.
            var pBytes = BitConverter.GetBytes(baud);
            byte[] tBuffer = new byte[]
            {
                RFC.IAC, RFC.SB, 44, 1, pBytes[3], pBytes[2], pBytes[1], pBytes[0], RFC.IAC, RFC.SE
            };
            var zeit1 = System.DateTime.Now;
            TimeSpan zeit1DELTA;
            bool stop;
            bool ok;
            var tBuffer2 = new byte[10];
            do
            {
                // The send count is not checked; only the reply decides success.
                SingleSendDataEx(tBuffer, tBuffer.Length, 5000);
                NORDELIX.Sys.Core.Delay(200);
                int p = 0;
                bool check;
                var zeit2 = System.DateTime.Now;
                TimeSpan zeit2DELTA;
                byte b = 0;
                // tBuffer2[0..3] holds the last four bytes read. Once four are present, each new
                // byte shifts the window left by one.
                do
                {
                    ok = SingleReadByte(ref b, 5000);
                    if (ok)
                    {
                        if (p > 3)
                        {
                            p = 3;
                            tBuffer2[0] = tBuffer2[1];
                            tBuffer2[1] = tBuffer2[2];
                            tBuffer2[2] = tBuffer2[3];
                            tBuffer2[3] = b;
                        }
                        else
                        {
                            tBuffer2[p] = b;
                        }
                        p++;
                    }
                    else
                    {
                        p = -1;
                    }
                    zeit2DELTA = System.DateTime.Now - zeit2;
                    // A confirmation is IAC, SB, 44, then the request's fourth byte plus 100,
                    // which here is 1 + 100 = 101.
                    check = tBuffer2[0] == tBuffer[0] && tBuffer2[1] == tBuffer[1] && tBuffer2[2] == tBuffer[2] &&
                             tBuffer2[3] == tBuffer[3] + 100;
                    // & binds tighter than ||, so this stops on a failed read, on a full matching
                    // window, or after 10 s.
                    stop = p < 0 || p > 3 & check || zeit2DELTA.TotalMilliseconds > 10000.0;
                } while (!stop);
                // After a failed read p is -1, which makes ok false and also ends the outer loop.
                ok = p >= 0 & check;
                var j = 0;
                // After the four-byte header, six more bytes are read and discarded. If one of
                // them is missing, ok turns false and the request is sent again unless 20 s have
                // passed.
                while (ok && j < 6)
                {
                    ok = SingleReadByte(ref b, 5000);
                    if (ok)
                    {
                        j++;
                    }
                }
                zeit1DELTA = System.DateTime.Now - zeit1;
                stop = ok || p < 0 || zeit1DELTA.TotalMilliseconds > 20000.0;
            } while (!stop);
            if (ok)
            {
                RfcBaud = baud;
            }
            return ok;
        }

        /// <summary>
        /// Skips subnegotiation bytes until the pair IAC SE has been read or a read fails. b1 holds
        /// the byte read before b2.
        /// </summary>
        private void RfcReadParams(int timeout)
        {
            byte b1 = 0;
            byte b2 = 0;
            bool ok;
            do
            {
                if (SingleReadByte(ref b2, timeout))
                {
                    ok = b1 == RFC.IAC && b2 == RFC.SE;
                    b1 = b2;
                }
                else
                {
                    ok = true;
                }
            } while (!ok);
        }

        /// <summary>
        /// Returns the next data byte and consumes Telnet commands on the way: IAC IAC gives one
        /// 255 byte, IAC SB skips to IAC SE, and IAC followed by WILL, WONT, DO or DONT skips one
        /// more byte.
        /// </summary>
        private bool RfcReadByte(ref byte data, int timeout)
        {
            var ts = System.DateTime.Now;
            TimeSpan d;
            var ok = false;
            try
            {
                bool stop;
                byte b = 0;
                int state = 0;
                do
                {
                    DoInputCheck();
                    if (state == 0)
                    {
                        if (SingleReadByte(ref b, timeout))
                        {
                            if (b == RFC.IAC)
                            {
                                state = 1;
                                // The timer restarts after each command byte, so command traffic
                                // does not use up the wait for data.
                                ts = System.DateTime.Now;
                            }
                            else
                            {
                                data = b;
                                ok = true;
                            }
                        }
                    }
                    else
                    {
                        b = 0;
                        if (SingleReadByte(ref b, timeout))
                        {
                            switch (b)
                            {
                                case RFC.IAC:
                                    data = RFC.IAC;
                                    ok = true;
                                    state = 0;
                                    break;
                                case RFC.SB:
                                    RfcReadParams(timeout);
                                    ts = System.DateTime.Now;
                                    state = 0;
                                    break;
                                case RFC.WILL:
                                case RFC.WONT:
                                case RFC.DO:
                                case RFC.DONT:
                                    // The option byte after the verb is read and dropped, and the
                                    // result of this read is ignored.
                                    SingleReadByte(ref b, timeout);
                                    ts = System.DateTime.Now;
                                    state = 0;
                                    break;
                                default:
                                    // Any other byte after IAC is dropped, and reading resumes in
                                    // plain state.
                                    state = 0;
                                    break;
                            }
                        }
                    }
                    d = System.DateTime.Now - ts;
                    stop = ok || d.TotalMilliseconds >= timeout || ReadCancelled;
                } while (!stop);
            }
            catch { }
            return ok;
        }

        /// <summary>
        /// Collects data bytes through RfcReadByte into data from index 0. data must hold count
        /// bytes, and timeout applies both to each byte and to the whole loop.
        /// </summary>
        private int RfcReadDataEx(ref byte[] data, int count, int timeout)
        {
            var ts = System.DateTime.Now;
            TimeSpan d;
            int done = 0;
            try
            {
                bool stop;
                byte b = 0;
                do
                {
                    if (RfcReadByte(ref b, timeout))
                    {
                        data[done] = b;
                        done++;
                    }
                    d = System.DateTime.Now - ts;
                    stop = done >= count || d.TotalMilliseconds >= timeout || ReadCancelled;
                } while (!stop);
            }
            catch { }
            return done;
        }

        /// <summary>
        /// Unlike SingleSendByte, this writes nothing to Log.
        /// </summary>
        private bool RfcSendByte(byte data, int timeout)
        {
            try
            {
                if (!DoOutputCheck())
                {
                    return false;
                }
                // A data byte equal to IAC goes out as IAC IAC so the far end does not read it as
                // a command.
                if (data == RFC.IAC)
                {
                    byte[] tData = new byte[2];
                    tData[0] = RFC.IAC;
                    tData[1] = RFC.IAC;
                    return DoDataSend(tData, 0, 2, timeout) == 2;
                }
                return DoByteSend(data, timeout);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Escapes IAC by doubling it in a staging buffer and sends the buffer in chunks. Returns
        /// how many source bytes were delivered.
        /// </summary>
        private int RfcSendDataEx(byte[] data, int count, int timeout)
        {
            int done = 0;
            try
            {
                var ts = System.DateTime.Now;
                TimeSpan d = System.DateTime.Now - ts;
                int j;
                int i;
                int write = 0;
                // Twice count lets a chunk hold count bytes even if all of them are IAC, capped at
                // 32768. Count 3 gives 6; count 20000 gives 32768, and the rest goes out in later
                // passes.
                int vl = Math.Min(32768, count * 2);
                var tData = new byte[vl];
                while (done < count && d.TotalMilliseconds <= timeout)
                {
                    j = 0;
                    i = 0;
                    for (var pos = done; pos < count; pos++)
                    {
                        if (data[pos] == RFC.IAC)
                        {
                            // An IAC needs two free slots, so if only one is left the chunk ends
                            // before it.
                            if (j + 2 > vl)
                            {
                                break;
                            }
                            tData[j] = RFC.IAC;
                            j++;
                            tData[j] = RFC.IAC;
                            j++;
                            i++;
                        }
                        else
                        {
                            if (j + 1 > vl)
                            {
                                break;
                            }
                            tData[j] = data[pos];
                            j++;
                        }
                    }
                    write = DoDataSend(tData, 0, j, timeout);
                    // A short send leaves the whole chunk uncounted and ends the loop.
                    if (write != j)
                    {
                        break;
                    }
                    // i counts the doubled IACs, so source bytes sent = write - i. For {1, 255, 2}
                    // the chunk is 1 255 255 2, write is 4 and i is 1, so done grows by 3.
                    done += write - i;
                    d = System.DateTime.Now - ts;
                }
            }
            catch { }
            return done;
        }

        /// <summary>
        /// Stores the MTU in Params.BT in place, which works because BT is a field. The base
        /// accepts any value and ignores force.
        /// </summary>
        public virtual bool ApplyMTU(int mtu, bool force = false)
        {
            Params.BT.MTU = mtu;
            return true;
        }
    }
}
