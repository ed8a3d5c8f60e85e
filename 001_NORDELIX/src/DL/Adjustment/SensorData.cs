/*
 * Maps a sensor channel's setup onto a fixed 640-byte record: every property reads or writes its
 * own byte offset in the Data buffer inherited from DataStruct, so the object is its bytes. The
 * parameterless constructor writes defaults. The copy constructor takes raw bytes from another
 * DataStruct. Init fills the record from a Channel and a calibration block. ValueToAdu turns a
 * range value into an ADU count, and Init uses it to store the display range bounds.
 */
using System;
using SkiaSharp;

using NORDELIX.Sys;
using NORDELIX.DL.Device;
using NORDELIX.DL.Parameterisation;

namespace NORDELIX.DL.Adjustment {
    /// <summary>
    /// Offsets are fixed positions in Data; moving or resizing one changes the layout that the byte
    /// copy in the DataStruct constructor relies on, and properties must not overlap.
    /// </summary>
    public class SensorData : DataStruct {
        /// <summary>
        /// NaN ranges and -1 points mark values that are not yet set until Init copies them from a
        /// channel; UserOptions, names and serial number keep whatever the base buffer holds.
        /// </summary>
        public SensorData() : base(640) 
        {
            Index = -1;
            DataVersion = 2;
            SaveDate = DateTime.Now;
            DevClass = DeviceClass.unknown;
            SensorType = SensorType.unknown;
            ActualValOffset = 0.0;

            OriginalRangeStart = Double.NaN;
            OriginalRangeEnd = Double.NaN;
            OriginalRangeDigits = 0;
            MeasRangeStart = Double.NaN;
            MeasRangeEnd = Double.NaN;
            MeasRangeDigits = 0;
            DisplayRangeStart = Double.NaN;
            DisplayRangeEnd = Double.NaN;
            DisplayRangeDigits = 0;

            ChannelCalibrationAvailable = false;
            ChannelCalibrationEnabled = false;
            SimCalibrationEnabled = false;
            MeasPointsCount = 0;
            ActualValOffset = 0.0;
            CalculationStartPoint = -1;
            CalculationEndPoint = -1;
            ShowOriginalValues = false;
            ShowActualValOffset = false;
            ShowAbsoluteDelta = false;
        }

        /// <summary>
        /// Copies Math.Min(source.Size, Size) bytes, so a larger source is cut at 640 and a smaller
        /// one leaves the tail as the base constructor left it; a null source skips the copy and
        /// none of the parameterless defaults are applied.
        /// </summary>
        public SensorData(DataStruct source) : base(640) {
            if (source != null) 
                CopyFrom(source.Data, 0, 0, Math.Min(source.Size, Size));
        }

        /// <summary>
        /// channel and lin are dereferenced, so neither may be null. Both the original and the
        /// measurement range start as the channel's MeasRange. UserOptions, DataVersion,
        /// DevSerialNumber and SensorChar are not touched and keep their previous bytes.
        /// </summary>
        public virtual void Init(int index, Channel channel, DeviceChannelCalibration lin) {
            Index = index;
            DevClass = channel.DevClass;
            ChannelNumber = channel.Number;
            SaveDate = DateTime.Now;

            ChannelName = channel.Text.Name;
            ChannelUnit = channel.Text.Unit1;

            SensorType = channel.SensorType;
            AduResolution = channel.AduResolution;
            ByteLength = channel.ByteLength;
            RecOffset = channel.Startindex;
            SetToZeroAllowed = channel.SetToZeroAllowed;

            var mr = channel.MeasRange;
            OriginalRangeStart = mr.Start;
            OriginalRangeEnd   = mr.End;
            OriginalRangeDigits= mr.Digits;

            MeasRangeStart = mr.Start;
            MeasRangeEnd   = mr.End;
            MeasRangeDigits= mr.Digits;
            // Scales by 10^Digits to an integer, e.g. Start -2.5 with Digits 2 gives -250; an
            // invalid bound stores 0.
            MeasRangeStartInt = mr.Start.IsValid() ? (int)Math.Round(mr.Start * Math.Pow(10, mr.Digits)) : 0;
            MeasRangeEndInt   = mr.End.IsValid()   ? (int)Math.Round(mr.End * Math.Pow(10, mr.Digits))   : 0;

            var dr = channel.DisplayRange;
            DisplayRangeStart = dr.Start;
            DisplayRangeEnd   = dr.End;
            DisplayRangeDigits= dr.Digits;

            // Stores ADU positions, e.g. a range of 0 to 100 with resolution 1000 gives 0 and
            // 1000; an invalid bound or zero width falls back to 0 for the start and 0xffff for
            // the end.
            DisplayRangeStartInt = (ushort)ValueToAdu(dr.Start, dr, AduResolution, 0);
            DisplayRangeEndInt   = (ushort)ValueToAdu(dr.End,   dr, AduResolution, 0xffff);

            ChannelCalibrationAvailable = channel.CalibrationAvailable;
            ChannelCalibrationEnabled = channel.CalibrationEnabled;
            ChannelCalibrationIndex = channel.CalibrationIndex;
            // The 32 calibration bytes go to offsets 592 to 623, ending just before
            // ChannelCalibrationIndex at 624; lin.Data must hold at least 32 bytes or Array.Copy
            // throws.
            Array.Copy(lin.Data, 0, Data, 592, 32);

            MeasPointsCount = 0;
            ActualValOffset = 0.0;
            CalculationStartPoint = -1;
            CalculationEndPoint = -1;
            ShowOriginalValues = false;
            ShowActualValOffset = false;
            ShowAbsoluteDelta = false;
        }

        public int Index {
            get { return GetInt32(0); }
            set { SetInt32(0, value); }
        }

        public int ChannelNumber {
            get { return GetInt32(4); }
            set { SetInt32(4, value); }
        }

        /// <summary>
        /// Bit flags stored as one Int32 at offset 8; the Draw properties below each read or change
        /// one bit of it.
        /// </summary>
        public SensorUserOptions UserOptions {
            get { return (SensorUserOptions)GetInt32(8); }
            set { SetInt32(8, (int)value); }
        }
        /// <summary>
        /// Setting ORs the flag in and clearing ANDs with its complement, so the other bits stay as
        /// they are.
        /// </summary>
        void SetUserOption(SensorUserOptions flag, bool value) {
            if (value) 
                UserOptions |= flag;
            else 
                UserOptions &= ~flag;
        }
        public bool DrawTargetValue {
            get { return UserOptions.HasFlag(SensorUserOptions.DrawTargetValue); }
            set { SetUserOption(SensorUserOptions.DrawTargetValue, value); }
        }
        public bool DrawActualValue {
            get { return UserOptions.HasFlag(SensorUserOptions.DrawActualValue); }
            set { SetUserOption(SensorUserOptions.DrawActualValue, value); }
        }
        public bool DrawCalibrationValue {
            get { return UserOptions.HasFlag(SensorUserOptions.DrawCalibValue); }
            set { SetUserOption(SensorUserOptions.DrawCalibValue, value); }
        }

        /// <summary>
        /// Only a single byte is stored, passed through Core.RangeByte.
        /// </summary>
        public int DataVersion {
            get { return Data[12]; }
            set { Data[12] = Core.RangeByte(value); }
        }

        public DeviceClass DevClass {
            get { return (DeviceClass)Data[13]; }
            set { Data[13] = (byte)value; }
        }
        
        
        public char SensorChar {
            get { return GetChar(14); }
            set { SetChar(14, value); }
        }
        
        /// <summary>
        /// Stored as an OLE Automation date double in bytes 16 to 23, converted through Core.
        /// </summary>
        public DateTime SaveDate {
            get { return Core.OADateToDate(GetDouble(16)); }
            set { SetDouble(16, Core.DateToOADate(value)); }
        }
        
        /// <summary>
        /// The next field starts at 72, which fits 24 two-byte characters from offset 24; the later
        /// text fields line up the same way (72 + 64*2 = 200, 200 + 12*2 = 224).
        /// </summary>
        public String DevSerialNumber {
            get { return GetUnicodeText(24, 24); }
            set { SetUnicodeText(24, 24, value); }
        }
        
        public String ChannelName {
            get { return GetUnicodeText(72, 64); }
            set { SetUnicodeText(72, 64, value); }
        }
        
        public String ChannelUnit {
            get { return GetUnicodeText(200, 12); }
            set { SetUnicodeText(200, 12, value); }
        }
        
        public uint AduResolution {
            get { return GetUInt32(224); }
            set { SetUInt32(224, value); }
        }
        
        public bool SetToZeroAllowed {
            get { return Data[228] > 0; }
            set { Data[228] = (byte)(value ? 1 : 0); }
        }
        
        public SensorType SensorType {
            get { return (SensorType)Data[229]; }
            set { Data[229] = (byte)value; }
        }
        
        /// <summary>
        /// Scaled integer form of MeasRangeStart that Init derives with MeasRangeDigits.
        /// </summary>
        public int MeasRangeStartInt {
            get { return GetInt32(232); }
            set { SetInt32(232, value); }
        }
        
        public int MeasRangeEndInt {
            get { return GetInt32(236); }
            set { SetInt32(236, value); }
        }
        
        public double MeasRangeStart {
            get { return GetDouble(240); }
            set { SetDouble(240, value); }
        }
        
        public double MeasRangeEnd {
            get { return GetDouble(248); }
            set { SetDouble(248, value); }
        }
        
        public int MeasRangeDigits {
            get { return Data[256]; }
            set { Data[256] = Core.RangeByte(value); }
        }

        public int ByteLength {
            get { return Data[257]; }
            set { Data[257]= Core.RangeByte(value); }
        }

        /// <summary>
        /// Stored as a 16-bit value, so the setter passes the value through Core.RangeShort first.
        /// </summary>
        public int RecOffset {
            get { return GetInt16(258); }
            set { SetInt16(258, Core.RangeShort(value)); }
        }

        /// <summary>
        /// ADU position of DisplayRangeStart, computed by ValueToAdu in Init.
        /// </summary>
        public int DisplayRangeStartInt {
            get { return GetInt32(260); }
            set { SetInt32(260, value); }
        }
        
        public int DisplayRangeEndInt {
            get { return GetInt32(264); }
            set { SetInt32(264, value); }
        }

        public double DisplayRangeStart {
            get { return GetDouble(268); }
            set { SetDouble(268, value); }
        }
        
        public double DisplayRangeEnd {
            get { return GetDouble(276); }
            set { SetDouble(276, value); }
        }
        
        public int DisplayRangeDigits {
            get { return Data[284]; }
            set { Data[284] = Core.RangeByte(value); }
        }
        
        public int OriginalRangeDigits {
            get { return Data[287]; }
            set { Data[287] = Core.RangeByte(value); }
        }
        
        public double OriginalRangeStart {
            get { return GetDouble(288); }
            set { SetDouble(288, value); }
        }
        
        public double OriginalRangeEnd {
            get { return GetDouble(296); }
            set { SetDouble(296, value); }
        }

        public int MeasPointsCount {
            get { return Data[304]; }
            set { Data[304] = Core.RangeByte(value); }
        }

        /// <summary>
        /// Signed byte, so -1 can be stored; the constructor and Init both use -1.
        /// </summary>
        public int CalculationStartPoint {
            get { return GetInt8(306); }
            set { SetInt8(306, Core.RangeInt8(value)); }
        }
        
        public int CalculationEndPoint {
            get { return GetInt8(307); }
            set { SetInt8(307, Core.RangeInt8(value)); }
        }
        
        public ValueRangeMode ValueRangeMode {
            get { return (ValueRangeMode)Data[588]; }
            set { Data[588] = Core.RangeByte((int)value); }
        }

        public bool ShowAbsoluteDelta {
            get { return Data[589] > 0; }
            set { Data[589] = (byte)(value ? 1 : 0); }
        }

        public bool ShowOriginalValues { // Darstellung Originalwerte 
            get { return Data[590] > 0; }
            set { Data[590] = (byte)(value ? 1 : 0); }
        }

        public bool UseOriginalRange {
            get { return Data[591] > 0; }
            set { Data[591] = (byte)(value ? 1 : 0); }
        }

        /// <summary>
        /// Stored plus one, so all-zero bytes read back as -1; e.g. index 3 is written as 4.
        /// </summary>
        public int ChannelCalibrationIndex {
            get { return GetInt32(624) - 1; }
            set { SetInt32(624, value + 1); }
        }
        
        public bool SimCalibrationEnabled {
            get { return Data[628] > 0; }
            set { Data[628] = (byte)(value ? 1 : 0); }
        }
        
        public bool ChannelCalibrationEnabled {
            get { return Data[629] > 0; }
            set { Data[629] = (byte)(value ? 1 : 0); }
        }
        
        public bool ChannelCalibrationAvailable {
            get { return Data[630] > 0; }
            set { Data[630] = (byte)(value ? 1 : 0); }
        }

        public bool ShowActualValOffset {
            get { return Data[631] > 0; }
            set { Data[631] = (byte)(value ? 1 : 0); }
        }

        public double ActualValOffset {
            get { return GetDouble(632); }
            set { SetDouble(632, value); }
        }

        /// <summary>
        /// Linear mapping (value - Start) / Width * res, rounded: value 25 in a range starting at 0
        /// with width 100 and res 1000 gives 250. def is returned when the value is invalid, the
        /// width is zero, or the calculation throws.
        /// </summary>
        public static uint ValueToAdu(double value, MeasRange measrange, uint res, uint def = 0) {
            if (value.IsValid()) 
                try {
                    // Skipping a zero width avoids a division by zero.
                    if (measrange.Width.CompareTo(0.0) != 0)
                        return (uint)Math.Round((value-measrange.Start)/measrange.Width*res);
                } catch {
                }
            return def;
        }

    }
}
