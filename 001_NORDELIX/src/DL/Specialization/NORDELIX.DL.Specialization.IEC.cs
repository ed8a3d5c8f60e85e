using System;
using System.Collections.Generic;
using System.Linq;

namespace NORDELIX.DL.Specialization
{
    ///<summary>Specialization for IEC</summary>
    public class IEC : SpecializationBase
    {
        //------------------------------------------------------------------------------
        #region Members

        //Identical to DHCP ip address from XPort
        private uint xipaddr;
        //Used copy
        private bool dhcp;
        //Identical to DHCP ip address from XPort
        private const uint _dhcpip = 0x00050000;
        //Default in XPort

        /// <summary>Flag if table is available inside this specialization</summary>
        public bool TableAvailable;
        ///<summary>Start index in DevData for object table</summary>
        private const int _TableStartindex = 64;
        ///<summary>length in byte fro object table</summary>
        private const int _TableLength = 256;

        #endregion
        //------------------------------------------------------------------------------
        /// <summary>Allowed Net Mask Bits</summary>
        public List<byte> SupportedNetMaskBits = new List<byte> { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
        //------------------------------------------------------------------------------
        #region CTors

        /// <summary>Initializes the instance of class IEC</summary>
        /// <param name="devclass"></param>
        /// <param name="data"></param>
        public IEC(DeviceClass devclass, DeviceStruct data)
            : base(devclass, data, Variation.IEC)
        {
            //Save DHPC ip address before overwritten with self assigned ip address
            // with DHCP deactivated, the xPort will assign a self assigned ip and the dhcp extension byte should not be changed.
            xipaddr = data.GetUInt32(32);
            // DHCP is considered on only when bytes 32..35 hold the marker value; any other
            // address counts as a static IP and is kept in xipaddr so switching DHCP off later can
            // restore it.
            dhcp = (xipaddr == _dhcpip);
        }

        #endregion
        //------------------------------------------------------------------------------
        #region Properties

        /// <summary>Station address</summary>
        public UInt16 Saddr
        {
            // Bytes 1..2 hold the station address; bytes 3..7 follow as single-byte protocol
            // lengths and the time offset.
            get { return DevData.GetUInt16(1); }
            set { DevData.SetUInt16(1, value); }
        }
        /// <summary>Length of link address</summary>
        public byte LenLink
        {
            get { return DevData.Data[3]; }
            set { DevData.Data[3] = value; }
        }
        /// <summary>Length of ASDU Address</summary>
        public byte LenAsdu
        {
            get { return DevData.Data[4]; }
            set { DevData.Data[4] = value; }
        }
        /// <summary>Length of OA</summary>
        public byte LenOA
        {
            get { return DevData.Data[5]; }
            set { DevData.Data[5] = value; }
        }
        /// <summary>Time zone offset</summary>
        public sbyte TimeOffset
        {
            // Stored as a raw byte and reinterpreted as signed, so 0xFF reads back as -1.
            get { return (sbyte)DevData.Data[6]; }
            set { DevData.Data[6] = (byte)value; }
        }
        /// <summary>Length of COT</summary>
        public byte LenCoT
        {
            get { return DevData.Data[7]; }
            set { DevData.Data[7] = value; }
        }
        /// <summary>Measured value at offset address of OA</summary>
        public UInt16 OAB_Msg
        {
            // The 16-bit word overlaps the Lo/Hi byte properties below; writing either view
            // changes the other.
            get { return DevData.GetUInt16(8); }
            set { DevData.SetUInt16(8, value); }
        }
        //Measured value at offset address of OA
        public byte OAB_MsgLo
        {
            get { return DevData.Data[8]; }
            set { DevData.Data[8] = value; }
        }
        //Measured value at offset address of OA
        public byte OAB_MsgHi
        {
            get { return DevData.Data[9]; }
            set { DevData.Data[9] = value; }
        }
        /// <summary>Validality state at offset address of OA</summary>
        public UInt16 OAB_Val
        {
            get { return DevData.GetUInt16(10); }
            set { DevData.SetUInt16(10, value); }
        }
        //Validality state at offset address of OA
        public byte OAB_ValLo
        {
            get { return DevData.Data[10]; }
            set { DevData.Data[10] = value; }
        }
        //Validality state at offset address of OA
        public byte OAB_ValHi
        {
            get { return DevData.Data[11]; }
            set { DevData.Data[11] = value; }
        }
        /// <summary>Counter value at offset address of OA</summary>
        public UInt16 OAB_Cnt
        {
            get { return DevData.GetUInt16(12); }
            set { DevData.SetUInt16(12, value); }
        }
        //Counter value at offset address of OA
        public byte OAB_CntLo
        {
            get { return DevData.Data[12]; }
            set { DevData.Data[12] = value; }
        }
        //Counter value at offset address of OA
        public byte OAB_CntHi
        {
            get { return DevData.Data[13]; }
            set { DevData.Data[13] = value; }
        }
        /// <summary>Command value at offset address of OA</summary>
        public UInt16 OAB_Cmd
        {
            get { return DevData.GetUInt16(14); }
            set { DevData.SetUInt16(14, value); }
        }
        //Command value at offset address of OA
        public byte OAB_CmdLo
        {
            get { return DevData.Data[14]; }
            set { DevData.Data[14] = value; }
        }
        //Command value at offset address of OA
        public byte OAB_CmdHi
        {
            get { return DevData.Data[15]; }
            set { DevData.Data[15] = value; }
        }
        /// <summary>IEC protocol</summary>
        public byte Protocol
        {
            get { return DevData.Data[16]; }
            set { DevData.Data[16] = value; }
        }
        /// <summary>fixed lengths fo OA, COT and ASDU</summary>
        public bool FixedLengths { get { return (Protocol == 1) || (Protocol == 2); } }
        /// <summary>name of protocol</summary>
        public string ProtocolName
        {
            get
            {
                switch (Protocol)
                {
                    case 0: return "101";
                    case 1: return "104";
                    case 2: return "101 RS485";
                    // Unknown protocol codes give an empty name instead of throwing.
                    default: return "";
                }
            }
        }

        /// <summary>Update dependant parameters</summary>
        public void UpdateDefaults()
        {
            // Protocol 0 only clamps the lengths to their maxima (2, 2, 3, 2) and keeps smaller
            // values; protocols 1 and 2 force exactly those maxima. Other codes leave the lengths
            // as they are.
            switch (Protocol)
            {
                case 0:
                    LenLink = LenLink > 2 ? (byte)2 : LenLink;
                    LenAsdu = LenAsdu > 2 ? (byte)2 : LenAsdu;
                    LenOA = LenOA > 3 ? (byte)3 : LenOA;
                    LenCoT = LenCoT > 2 ? (byte)2 : LenCoT;
                    break;
                case 1:
                case 2:
                    LenLink = 2;
                    LenAsdu = 2;
                    LenOA = 3;
                    LenCoT = 2;
                    break;
            }
        }

        /// <summary>Live Signal overwrite bit 15</summary>
        public bool LifeSignal
        {
            // Byte 17 is a bit field: 0x01 life signal, 0x02 cyclic data, 0x04 alarm bit, 0x08
            // inverted keep-connection, 0x10 table enabled.
            get { return (DevData.Data[17] & 0x01) > 0; }
            set
            {
                if (value) DevData.Data[17] |= 0x01;
                else DevData.Data[17] &= unchecked((byte)~0x01);
            }
        }
        /// <summary>Cyclic Data overwrite bit 14</summary>
        public bool CyclicData
        {
            get { return (DevData.Data[17] & 0x02) > 0; }
            set
            {
                if (value) DevData.Data[17] |= 0x02;
                else DevData.Data[17] &= unchecked((byte)~0x02);
            }
        }
        /// <summary>Flag if bits in offset OA bit 7 in validity word should be used as alarm flags</summary>
        public bool OVbitAsAlarm
        {
            get { return (DevData.Data[17] & 0x04) > 0; }
            set
            {
                if (value) DevData.Data[17] |= 0x04;
                else DevData.Data[17] &= unchecked((byte)~0x04);
            }
        }
        /// <summary>Flag if connection should be kept alive</summary>
        public bool KeepConnection
        {
            // Inverted bit: a cleared 0x08 means keep the connection, so an all-zero byte defaults
            // to keeping it.
            get { return (DevData.Data[17] & 0x08) == 0; }
            set
            {

                if (value) DevData.Data[17] &= unchecked((byte)~0x08);
                else DevData.Data[17] |= 0x08;
            }
        }
        /// <summary>Flag if table for variable object addresses is enabled/available</summary>
        public bool TableEnabled
        {
            get { return (DevData.Data[17] & 0x10) > 0; }
            set
            {
                if (value) DevData.Data[17] |= 0x10;
                else DevData.Data[17] &= unchecked((byte)~0x10);
            }
        }

        /// <summary>Maximal allowed unanswered test telegrams</summary>
        public UInt16 MAUT
        {
            get { return DevData.GetUInt16(18); }
            set { DevData.SetUInt16(18, value); }
        }

        /// <summary>Communication port - should always be 2404</summary>
        public UInt16 Port
        {
            get { return DevData.GetUInt16(20); }
            set { DevData.SetUInt16(20, value); }
        }

        /// <summary>T1, time out for list without receive, default 15 s</summary>
        public int Timer1
        {
            get { return DevData.Data[22]; }
            // Timer values are clamped into the byte range by RangeByte before being stored.
            set { DevData.Data[22] = Sys.Core.RangeByte(value); }
        }
        /// <summary>T2, transmit of 1 message with received acknowledged but not responded, default 10 s</summary>
        public int Timer2
        {
            get { return DevData.Data[23]; }
            set { DevData.Data[23] = Sys.Core.RangeByte(value); }
        }
        /// <summary>T3, test telegram on in active communication, default 20 s</summary>
        public int Timer3
        {
            get { return DevData.Data[24]; }
            set { DevData.Data[24] = Sys.Core.RangeByte(value); }
        }
        /// <summary>T4, time out for list with receive, default 20 s</summary>
        public int Timer4
        {
            get { return DevData.Data[25]; }
            set { DevData.Data[25] = Sys.Core.RangeByte(value); }
        }

        /// <summary>Convert 4 bytes starting at index to IPv4 format</summary>
        /// <param name="AStartindex"></param>
        /// <returns></returns>
        private string IP2Text(int AStartindex)
        {
            // Byte order is the order of the dotted text: Data[start] is the first octet.
            return DevData.Data[AStartindex].ToString() + "." +
                   DevData.Data[AStartindex + 1].ToString() + "." +
                   DevData.Data[AStartindex + 2].ToString() + "." +
                   DevData.Data[AStartindex + 3].ToString();
        }

        /// <summary>Convert IPv4 format to 4 byte values starting at index</summary>
        /// <param name="AIP"></param>
        /// <param name="AStartindex"></param>
        /// <returns></returns>
        private void Text2IP(string AIP, int AStartindex)
        {
            try
            {
                // Only the first four parts are used; missing parts leave their bytes unchanged,
                // and a part that fails to parse sets its byte to 0 through TryParse.
                string[] splits = AIP.Split('.');
                for (int i = 0; i < 4; i++)
                {
                    if (splits.Length > i)
                    {
                        byte.TryParse(splits[i], out DevData.Data[AStartindex + i]);
                    }
                }
            }
            catch { };
        }

        /// <summary>Flag if IP address is assigned with DHCP server</summary>
        public bool DHCP
        {
            get { return dhcp; }
            set
            {
                // Writes only on a real change, so setting the same value twice does not overwrite
                // the remembered static address with the marker.
                if (dhcp != value)
                {
                    dhcp = value;
                    // Switching on writes the marker into the IP bytes; switching off restores the
                    // last static address.
                    DevData.SetUInt32(32, dhcp ? _dhcpip : xipaddr);
                }
            }
        }
        /// <summary>IP address of the XPort</summary>
        public string XPortIP
        {
            get { return IP2Text(32); }
            set
            {
                Text2IP(value, 32);
                xipaddr = DevData.GetUInt32(32);
                // While DHCP is on, the IP bytes keep the marker and the address is kept in
                // xipaddr, which switching DHCP off writes back.
                if (dhcp)
                {
                    DevData.SetUInt32(32, _dhcpip);
                }
            }
        }
        /// <summary>IP address of  Gateway to use</summary>
        public string Gateway
        {
            get { return IP2Text(36); }
            set { Text2IP(value, 36); }
        }
        /// <summary>IP address of DNS server to use</summary>
        public string DnsServer
        {
            get { return IP2Text(40); }
            set { Text2IP(value, 40); }
        }
        /// <summary>Net mask as bits</summary>
        public byte NetMaskBits
        {
            get { return DevData.Data[44]; }
            set { DevData.Data[44] = value; }
        }
        /// <summary>Get net mask as string in format from number of bits</summary>
        /// <param name="bits"></param>
        /// <returns></returns>
        public string NetMask(byte bits)
        {
            byte[] mask = new byte[] { 255, 255, 255, 255 };
            for (byte i = 0; i < Math.Min(bits, (byte)32); i++)
            {
                int m = i / 8;
                mask[m] &= (byte)~(1 << (i % 8));
            }
            return mask[3].ToString() + "." +
                   mask[2].ToString() + "." +
                   mask[1].ToString() + "." +
                   mask[0].ToString();
        }

        /// <summary>Wireless LAN control flags</summary>
        public WlCtrlFlag WlCtrl
        {
            get { return (WlCtrlFlag)DevData.Data[47]; }
            set { DevData.Data[47] = (byte)value; }
        }
        /// <summary>get flag</summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        private bool GetWlCtrlFlag(WlCtrlFlag flag)
        {
            // Any shared set bit counts, so a combined flag reads true if any of its bits is set.
            return ((byte)WlCtrl & (byte)flag) > 0;
        }
        /// <summary>Set flag</summary>
        /// <param name="flag"></param>
        /// <param name="value"></param>
        private void SetWlCtrlFlag(WlCtrlFlag flag, bool value)
        {
            if (value) WlCtrl |= flag;
            else WlCtrl = (WlCtrlFlag)(byte)((byte)WlCtrl & ~(byte)flag);
        }

        /// <summary>Use wireless LAN</summary>
        public bool UseWl
        {
            get { return GetWlCtrlFlag(WlCtrlFlag.Active); }
            set { SetWlCtrlFlag(WlCtrlFlag.Active, value); }
        }
        public bool UseWlIpAddr1
        {
            get { return GetWlCtrlFlag(WlCtrlFlag.UseIP1); }
            set { SetWlCtrlFlag(WlCtrlFlag.UseIP1, value); }
        }
        //IP address of IP addr 1 if enabled
        public string WlIpAddr1
        {
            get { return IP2Text(48); }
            set { Text2IP(value, 48); }
        }
        public bool UseWlIpAddr2
        {
            get { return GetWlCtrlFlag(WlCtrlFlag.UseIP2); }
            set { SetWlCtrlFlag(WlCtrlFlag.UseIP2, value); }
        }
        //IP address of IP addr 2 if enabled
        public string WlIpAddr2
        {
            get { return IP2Text(52); }
            set { Text2IP(value, 52); }
        }
        public bool UseWlIpAddr3
        {
            get { return GetWlCtrlFlag(WlCtrlFlag.UseIP3); }
            set { SetWlCtrlFlag(WlCtrlFlag.UseIP3, value); }
        }
        //IP address of IP addr 3 if enabled
        public string WlIpAddr3
        {
            get { return IP2Text(56); }
            set { Text2IP(value, 56); }
        }
        public bool UseWlIpAddr4
        {
            get { return GetWlCtrlFlag(WlCtrlFlag.UseIP4); }
            set { SetWlCtrlFlag(WlCtrlFlag.UseIP4, value); }
        }
        //IP address of IP addr 4 if enabled
        public string WlIpAddr4
        {
            get { return IP2Text(60); }
            set { Text2IP(value, 60); }
        }
        /// <summary>get if IP address for wireless LAN is enabled on WLAN</summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool GetUseWlAddr(int index)
        {
            // Indexes outside 0..3 read false and are ignored on set.
            switch (index)
            {
                case 0: return UseWlIpAddr1;
                case 1: return UseWlIpAddr2;
                case 2: return UseWlIpAddr3;
                case 3: return UseWlIpAddr4;
                default: return false;
            }
        }
        /// <summary>Enable/disable IP address for wireless LAN  on WLAN</summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetUseWlAddr(int index, bool value)
        {
            switch (index)
            {
                case 0: UseWlIpAddr1 = value; break;
                case 1: UseWlIpAddr2 = value; break;
                case 2: UseWlIpAddr3 = value; break;
                case 3: UseWlIpAddr4 = value; break;
            }
        }
        /// <summary>get IP address for wireless LAN  on WLAN</summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetWlAddr(int index)
        {
            switch (index)
            {
                case 0: return WlIpAddr1;
                case 1: return WlIpAddr2;
                case 2: return WlIpAddr3;
                case 3: return WlIpAddr4;
                default: return "";
            }
        }
        /// <summary>set IP address for wireless LAN  on WLAN</summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetWlAddr(int index, string value)
        {
            switch (index)
            {
                case 0: WlIpAddr1 = value; break;
                case 1: WlIpAddr2 = value; break;
                case 2: WlIpAddr3 = value; break;
                case 3: WlIpAddr4 = value; break;
            }
        }

        /// <summary>Get flag if variable object address table has any non zero value</summary>
        public bool TableIsInitialized
        {
            get
            {
                //Check if any configuration is in the table
                if (TableAvailable)
                {
                    // Scans all 256 table bytes (offset 64..319). An unavailable table always
                    // reports not initialized.
                    for (int i = _TableStartindex; i < (_TableStartindex + _TableLength); i++)
                    {
                        if (DevData.Data[i] != 0)
                        {
                            return true;
                        }
                    }
                }
                //If it is all 0 the table is uninitialized
                return false;
            }
        }
        /// <summary>Find object address with specified source</summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public int FindObjectAddress(int source)
        {
            if (TableAvailable)
            {
                // The table has 64 entries of 4 bytes each, which is why the entry count uses the
                // start index constant 64. Byte 3 of each entry is the source and bytes 0..2 are
                // the 24-bit object address.
                for (int i = 0; i < _TableStartindex; i++)
                {
                    int index = i * 4 + _TableStartindex;
                    // A source byte of 255 ends the table; entries after it are never searched.
                    if (DevData.Data[index + 3] == 255)
                    {
                        break; //end of table
                    }
                    else if (DevData.Data[index + 3] == source)
                    {
                        // The mask drops the source byte from the little 32-bit read, leaving only
                        // the 24-bit address.
                        return DevData.GetInt32(index) & 0x00ffffff;
                    }
                }
            }
            // Returns 0 when the source is not found, the table is unavailable, or the end marker
            // is hit first.
            return 0;
        }
        /// <summary>Overwrite info in object table for specified index</summary>
        /// <param name="index"></param>
        /// <param name="source"></param>
        /// <param name="ioa"></param>
        public void SetObjectAddress(int index, int source, int ioa)
        {
            if (TableAvailable && (index >= 0) && (index < _TableStartindex))
            {
                int i = index * 4 + _TableStartindex;
                // The 32-bit write also fills byte 3 with zero, so the source byte has to be
                // written after it.
                DevData.SetInt32(i, ioa & 0x00ffffff);
                // A source clamped to 255 would turn this entry into the end-of-table marker.
                DevData.Data[i + 3] = Sys.Core.RangeByte(source);
            }
        }
        /// <summary>Reset all bytes in the table</summary>
        public void ResetTable()
        {
            if (TableAvailable)
            {
                for (int i = _TableStartindex; i < (_TableStartindex + _TableLength); i++)
                {
                    DevData.Data[i] = 0;
                }
            }
        }
        /// <summary>Get if config in table is consisten</summary>
        public bool TableIsConsistent
        {
            get
            {

                // Pairwise check: two entries before the end marker must not share a source or an
                // address. The cost is O(n²) over up to 64 entries.
                if (TableAvailable)
                {
                    for (int i = 0; i < _TableStartindex; i++)
                    {
                        int ioi = i * 4 + _TableStartindex;
                        if (DevData.Data[ioi + 3] == 255) break; //end of table
                        int ioa = DevData.GetInt32(ioi) & 0x00ffffff;
                        byte source = DevData.Data[ioi + 3];
                        for (int j = 0; j < _TableStartindex; j++)
                        {
                            if (i != j)
                            {
                                int joj = j * 4 + _TableStartindex;
                                // The inner scan also stops at the end marker, so entries after it
                                // are never compared.
                                if (DevData.Data[joj + 3] == 255) break; //end of table
                                int joa = DevData.GetInt32(joj) & 0x00ffffff;
                                byte jsource = DevData.Data[joj + 3];
                                if (source == jsource) return false;
                                if (ioa == joa) return false;
                            }
                        }
                    }
                }
                return true;
            }
        }

        #endregion
        //------------------------------------------------------------------------------

    }
}
