/*
 * Converts between raw data records and decoded measurement records, and passes the decoded
 * records on to storage. Each BuildInfo describes one channel: where its raw value sits in the
 * record bytes (Startindex, ByteLen), where the value comes from, and how to check it against
 * limits. BuildInfos holds the channels in record order. It extracts each raw value for decoding,
 * and it encodes values back into a byte record of fixed length. BuildAndStoreAssistant wraps a
 * DataStorage: Prepare sets up inserting for the channel count, records are decoded and inserted,
 * and Finish ends the insert.
 */
using System;
using System.Collections.Generic;
using NORDELIX.Sys;
using NORDELIX.DL.Storage;

namespace NORDELIX.DL.MeasData
{
    /// <summary>
    /// Settings for one channel. Conversion is done by AduToMeasVal and MeasValToAdu, which derived
    /// classes can override. The base versions give an Empty value and 0.
    /// </summary>
    public class BuildInfo
    {
        #region Public

        public MeasValSource Source = MeasValSource.Device;
        /// <summary>
        /// -1 marks a channel with no raw position. Active is false until both a start index of 0
        /// or more and a positive byte length are set.
        /// </summary>
        public int Startindex = -1;
        public MeasValType Type = MeasValType.Physical;
        public int ByteLen = 0;
        public double ImpsPerSecond = 0.0;
        public MeasRange MeasRange = new MeasRange() { Start = 0.0, End = 0.0, Digits = 0 };
        public double DigitPower = 1;
        public double Resolution = 1.0;
        public double FlowFactor = 1.0;
        public bool LowFrequency;
        public MeasLimit LowerLimit = new MeasLimit() { Active = false };
        public MeasLimit UpperLimit = new MeasLimit() { Active = false };

        public Boolean Active
        {
            get
            {
                return ((Startindex >= 0) && (ByteLen > 0));
            }
        }

        #endregion Public

        #region Limits

        /// <summary>
        /// Flags are combined onto Valid: a value below an active lower limit adds Alarm, and a
        /// value above an active upper limit adds Alarm and Limit. An invalid value, or a limit
        /// whose own value is invalid, adds nothing.
        /// </summary>
        public MeasValState CheckLimits(double val)
        {
            MeasValState result = MeasValState.Valid;
            if (Core.IsValid(val))
            {
                if (LowerLimit.Active && Core.IsValid(LowerLimit.Val))
                {
                    if (val < LowerLimit.Val)
                        result |= MeasValState.Alarm;
                }
                if (UpperLimit.Active && Core.IsValid(UpperLimit.Val))
                {
                    if (val > UpperLimit.Val)
                        result |= (MeasValState.Alarm | MeasValState.Limit);
                }
            }
            return result;
        }

        #endregion Limits

        #region Adu Conversion

        public virtual MeasVal AduToMeasVal(UInt32 adu)
        {
            var mv = new MeasVal();
            mv.State = MeasValState.Empty;
            mv.Val = 0.0;
            return mv;
        }

        public virtual UInt32 MeasValToAdu(MeasVal measval)
        {
            return 0;
        }

        #endregion Adu Conversion
    }

    /// <summary>
    /// Channel list whose order matches the value slots of a MeasRecord. RecordDataLength sets the
    /// byte size of each DataRecord this list creates.
    /// </summary>
    public class BuildInfos : List<BuildInfo>
    {
        #region Public

        public int RecordDataLength;

        public BuildInfos(int recdatalen) : base()
        {
            this.RecordDataLength = recdatalen;
        }

        /// <summary>
        /// Every slot is first set to 0.0. Device channels are then decoded, and other sources are
        /// marked Undefined. An exception in one channel leaves that slot at 0.0 and the loop goes
        /// on with the next channel.
        /// </summary>
        public MeasRecord CreateMeasRecord(DataRecord datarec)
        {
            MeasRecord result = new MeasRecord(this.Count);

            result.Time = datarec.Time;
            result.RecState = datarec.RecState;

            for (int i = 0; i < this.Count; i++)
            {
                try
                {
                    result.SetVal(i, 0.0);
                    if (this[i].Source == MeasValSource.Device)
                        result.Values[i] = this.BuildMeasVal(datarec, this[i]);
                    else
                        result.SetValState(i, MeasValState.Undefined);
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Reads 1 to 4 bytes at Startindex in BitConverter's byte order and hands the unsigned
        /// value to the channel's AduToMeasVal. An inactive channel gives Empty. Any exception,
        /// such as a start index beyond the data, gives Faulty.
        /// </summary>
        public MeasVal BuildMeasVal(DataRecord datarec, BuildInfo AParams)
        {
            try
            {
                if (AParams.Active)
                {
                    UInt32 adu;

                    switch (AParams.ByteLen)
                    {
                        case 1: adu = datarec.Data[AParams.Startindex]; break;
                        case 2: adu = BitConverter.ToUInt16(datarec.Data, AParams.Startindex); break;
                        // Three bytes are widened with a zero fourth byte, so on a little-endian
                        // machine the bytes 34 12 01 read as 0x011234.
                        case 3: adu = BitConverter.ToUInt32(new byte[] { datarec.Data[AParams.Startindex], datarec.Data[AParams.Startindex + 1], datarec.Data[AParams.Startindex + 2], 0 }, 0); break;
                        case 4: adu = BitConverter.ToUInt32(datarec.Data, AParams.Startindex); break;
                        // A byte length above 4 still counts as active and passes 0 to the
                        // conversion.
                        default: adu = 0; break;
                    }
                    return AParams.AduToMeasVal(adu);
                }

                var mv = new MeasVal();
                mv.State = MeasValState.Empty;
                mv.Val = 0.0;
                return mv;
            }
            catch
            {
                var mv = new MeasVal();
                mv.State = MeasValState.Faulty;
                mv.Val = 0.0;
                return mv;
            }
        }

        public DataRecord CreateDataRecord(MeasRecord measrec)
        {
            DataRecord result = new DataRecord(this.RecordDataLength);
            result.Time = measrec.Time;
            result.RecState = measrec.RecState;
            this.FillDataRecord(measrec, result);
            return result;
        }

        /// <summary>
        /// Writes each active device channel's encoded value back at its own position. Channels
        /// that are inactive or come from other sources leave their bytes as they were.
        /// </summary>
        public void FillDataRecord(MeasRecord AMeasRec, DataRecord ADataRecord)
        {
            UInt32 adu;
            for (int i = 0; i < this.Count; i++)
            {
                try
                {
                    BuildInfo actparams = this[i];
                    if ((actparams.Source == MeasValSource.Device) && (actparams.Active) && (actparams.ByteLen > 0))
                    {
                        adu = actparams.MeasValToAdu(AMeasRec.Values[i]);
                        switch (actparams.ByteLen)
                        {
                            case 1:
                                ADataRecord.Data[actparams.Startindex] = (byte)adu;
                                break;
                            case 2:
                                Array.Copy(BitConverter.GetBytes(adu), 0, ADataRecord.Data, actparams.Startindex, 2);
                                break;
                            case 3:
                                // Only the low three bytes of the encoded value are written, so
                                // any value above 0xFFFFFF loses its top byte.
                                ADataRecord.Data[actparams.Startindex] = (byte)adu;
                                byte[] h = BitConverter.GetBytes(adu);
                                ADataRecord.Data[actparams.Startindex] = h[0];
                                ADataRecord.Data[actparams.Startindex + 1] = h[1];
                                ADataRecord.Data[actparams.Startindex + 2] = h[2];
                                break;
                            case 4:
                                Array.Copy(BitConverter.GetBytes(adu), 0, ADataRecord.Data, actparams.Startindex, 4);
                                break;
                        }
                    }
                    // Runs for every channel that raises no exception, including skipped ones, so
                    // a record with at least one channel is marked non-empty.
                    ADataRecord.DataIsEmpty = false;
                }
                catch
                {
                }
            }
        }
        #endregion Public
    }

    public class BuildAndStoreAssistant
    {
        #region Public

        public BuildInfos BuildInfos;
        
        public DataStorage Storage;

        public BuildAndStoreAssistant(BuildInfos ABuildInfos, DataStorage AStorage)
        {
            this.BuildInfos = ABuildInfos;
            this.Storage = AStorage;
        }

        /// <summary>
        /// Passes the channel count, so storage can size its value columns for the records that
        /// follow. reset is passed through to PrepareInsertMeasData.
        /// </summary>
        public void Prepare(Boolean reset)
        {
            this.Storage?.PrepareInsertMeasData(reset, this.BuildInfos.Count);
        }

        public void ResetData()
        {
            this.Storage?.ResetMeasData();
        }

        public void Finish()
        {
            this.Storage?.FinishInsert();
        }

        /// <summary>
        /// BuildInfos is checked for null, but Storage is dereferenced directly. Callers must have
        /// a storage set before calling this.
        /// </summary>
        public void InsertDataRecord(DataRecord ADataRecord)
        {
            MeasRecord measrec = this.BuildInfos?.CreateMeasRecord(ADataRecord);
            this.Storage.MeasData.Insert(measrec);
        }

        /// <summary>
        /// The queue is emptied only when the queue, the storage and the channel list all exist.
        /// Otherwise the records stay queued.
        /// </summary>
        public void InsertDataRecords(Queue<DataRecord> ADataRecords)
        {
            if ((ADataRecords != null) && (this.Storage != null) && (this.BuildInfos != null))
            {
                while (ADataRecords.Count > 0)
                {
                    DataRecord dr = ADataRecords.Dequeue();
                    this.InsertDataRecord(dr);
                }
            }
        }

        /// <summary>
        /// With no storage the GPS list is ignored.
        /// </summary>
        public void InsertGpsData(List<GlobalPosition> AGPS)
        {
            this.Storage?.GPS.Insert(AGPS);
        }

        public void InsertStampData(List<Stamp> AStamps)
        {
            this.Storage?.Stamps.Insert(AStamps);
        }

        #endregion Public
    }
}
