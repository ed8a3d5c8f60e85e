/*
 * Boot assistant for NX devices. It chooses a boot class from the logger's class and header,
 * checks that a device answers a header read, and sends firmware images. The standard upload sends
 * a hello command and waits for a zero reply byte. It then streams the image byte by byte in
 * 512-byte blocks, each followed by a checksum handshake. An XModem variant hands the whole
 * transfer to the device object. Progress and cancellation go through the device's Control; the
 * standard upload sets progress to 0 at the start and to 1 at the end.
 */
using NORDELIX.DL.Boot;
using NORDELIX.DL.Device;
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.NX.Boot
{
    public class Assistant : DL.Boot.Assistant
    {
        public Assistant(DL.Boot.Parameter parameter) : base(parameter) { }

        /// <summary>
        /// The order of the tests matters. An N6 class wins first, then header version 5, then
        /// firmware 2.3, and only then header versions 2 and 4. Example: header version 4 with
        /// firmware 2.3 yields N6, not N5_4_2.
        /// </summary>
        public static DL.Boot.DeviceBootClass DetermineBootClass(NX.Datalogger device)
        {
            if (device.DevClass == DeviceClass.N6)
                return DL.Boot.DeviceBootClass.N6_V2;

            Version vers = device.Header.Firmware;
            if (device.Header.Version == 5)
                return DL.Boot.DeviceBootClass.N6_F2418;
            else if(vers.Major == 2 && vers.Minor == 3)
                return DL.Boot.DeviceBootClass.N6;

            switch(device.Header.Version)
            {
                case 2:
                    return DL.Boot.DeviceBootClass.N5_4_1;
                case 4:
                    return DL.Boot.DeviceBootClass.N5_4_2;
                default:
                    return DL.Boot.DeviceBootClass.N5;
            }
        }

        public override ErrorCode SendUpdate(DL.Device.Datalogger device, byte addr, BootFileInfo file)
        {
            return SendUpdateStandard(device, addr, file.Data);
        }

        /// <summary>
        /// This is the number of bytes at the end of the image that are not sent. Derived classes
        /// can vary it by the image's version. Example: a 10240-byte image with the default 2048
        /// sends its first 8192 bytes.
        /// </summary>
        protected virtual long MonitorCodeLength(Version vers)
        {
            return 2048;
        }

        protected ErrorCode SendUpdateStandard(DL.Device.Datalogger device, byte addr, byte[] data)
        {
            ErrorCode error = ErrorCode.OK;
            device.Control.SetProgress(0);
            try
            {
                // The cast requires an NX.Datalogger. Any other type throws, and the catch turns
                // that into ErrorCode.Error.
                byte code = NORDELIX.DL.NX.Datalogger.SendConfirmation(((NX.Datalogger)device).Header.Firmware, false);
                DeviceCommand hello = new DeviceCommand(addr, 0x1E, code);
                if (!device.SendCommand(hello))
                    error = ErrorCode.NoAnswer;

                // After the hello, the device must answer with byte 0. Any other value is a send
                // error, and no byte at all is a receive error.
                byte b = 0xff;
                if(error == ErrorCode.OK)
                {
                    if (device.Control.ReadByte(ref b, 0))
                    {
                        if (b != 0)
                            error = ErrorCode.SendError;
                    }
                    else
                        error = ErrorCode.ReceiveError;
                }

                if(error == ErrorCode.OK)
                {
                    // The image's version is read from bytes 34 to 36. An image shorter than 37
                    // bytes throws here and ends as ErrorCode.Error.
                    Version vers = new Version(data[34], data[35], data[36]);
                    long codesize = MonitorCodeLength(vers);
                    long count = data.Length - codesize;

                    long index = 0;
                    // The checksum is a byte sum that wraps modulo 256. It is reset together with
                    // the block counter after each acknowledged block.
                    byte checksum = 0;
                    int bsz = 512;

                    // A count of zero or less skips the loop entirely, so no byte is sent and the
                    // result stays OK.
                    while (index < count && error == ErrorCode.OK)
                    {
                        b = data[index];
                        checksum += b;

                        if(device.Control.IsCancelled)
                        {
                            error = ErrorCode.Cancelled;
                            break;
                        }

                        // Only after SendHiLo succeeds do the index advance and the block counter
                        // drop.
                        if (device.Control.SendHiLo(b))
                        {
                            index++;
                            bsz--;
                            // A checksum handshake happens when the block counter reaches 0 or
                            // when the last byte has been sent, so every block, including a final
                            // partial one, is acknowledged.
                            if(bsz == 0 || index == count)
                            {
                                if (device.Control.IsCancelled)
                                {
                                    error = ErrorCode.Cancelled;
                                }
                                else if (device.Control.SendByte(checksum))
                                {
                                    b = 0xff;
                                    if (device.Control.ReadByte(ref b, 0))
                                    {
                                        // A reply of 0 accepts the block and starts a new one. Any
                                        // other reply aborts with TransferError.
                                        if (b == 0)
                                        {
                                            bsz = 512;
                                            checksum = 0;
                                        }
                                        else
                                            error = ErrorCode.TransferError;
                                    }
                                    else
                                        error = ErrorCode.ReceiveError;
                                }
                                else
                                    error = ErrorCode.SendError;
                            }

                            // Progress is the fraction of the count sent so far, updated after
                            // each byte. Example: 4096 of 8192 bytes gives 0.5.
                            device.Control.SetProgress((double)index / (double)count);
                        }
                        else
                            error = ErrorCode.SendError;
                    }
                }
            }
            catch 
            {
                error = ErrorCode.Error;
            }

            // The delay follows only a successful upload.
            if (error == ErrorCode.OK)
                Core.Delay(250);
            device.Control.SetProgress(1);
            return error;
        }

        protected ErrorCode SendUpdateXModem(DL.Device.Datalogger device, byte addr, byte[] data, int speed)
        {
            try
            {
                // Builds the XModem parameters: command bytes 0x1E and 0x58, mode 3, the given
                // speed and a cancel token from Control. DoSendViaXModem carries out the transfer
                // itself.
                XModemSendParams prm = new XModemSendParams()
                {
                    DevClass = this.DevClass,
                    Command = new DeviceCommand(addr, 0x1E, 0x58), // X - XModem-Bootmode
                    Mode = 3,
                    Speed = speed,
                    Token = device.Control.CreateCancelToken()
                };

                // A false result and an exception both map to TransferError.
                if (device.DoSendViaXModem(prm, data))
                    return ErrorCode.OK;
            }
            catch { }
            return ErrorCode.TransferError;
        }

        /// <summary>
        /// Readiness means a header read from the device's own address reports success. The header
        /// read is discarded. A non-NX device or any exception yields false.
        /// </summary>
        public override bool CheckReadiness(DL.Device.Datalogger device)
        {
            try
            {
                NX.Datalogger logger = (NX.Datalogger)device;
                DeviceHeader headmodule = new DeviceHeader();

                return logger.DoReadHeader(device.DevAddress, true, false, headmodule);
            }
            catch { }
            return false;
        }
    }
}
