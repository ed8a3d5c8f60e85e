/*
 * Holds an editable copy of one datalogger's settings: its device class, a separate
 * CommonVariables instance filled from the device, a channel list and battery info. Compare builds
 * one Info per ID value, and GetChanges keeps only the entries that are both available and
 * changed. The virtual members here return neutral results (not available, empty, true) that
 * derived classes can override. Prepare fills channels and battery info, and Update writes them
 * back through the channel and battery hooks. Channel settings can be saved to and loaded from a
 * file, and GetObjectAddresses lists IEC object addresses for the life signal and each channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDELIX.DL.Parameterisation;
using NORDELIX.DL.Specialization;
using NORDELIX.DL.Device;
using NORDELIX.DL.IOUtils;
using NORDELIX.Sys;

namespace NORDELIX.DL
{
    public class Configurator
    {
        public DeviceClass DevClass;
        public CommonVariables Common;
        public List<Channel> Channels;
        public Parameterisation.BatteryInfo BatInfo;

        /// <summary>
        /// The device's Common is copied into a new instance through CopyFrom rather than
        /// referenced. Channels starts empty, and the base PrepareChannels only clears it.
        /// </summary>
        public Configurator(Datalogger device)
        {
            DevClass = device.DevClass;
            Common = new CommonVariables();
            Common.CopyFrom(device.Common);
            Channels = new List<Channel>();
        }

        /// <summary>
        /// Produces one entry per member of ID, in Enum.GetValues order, which is ascending by
        /// underlying value. The base per-ID overload marks each entry as not available, so
        /// GetChanges on this class yields an empty list.
        /// </summary>
        public List<Info> Compare(Datalogger device)
        {
            List<Info> result = new List<Info>();
            foreach (ID element in Enum.GetValues(typeof(ID)))
            {
                result.Add(Compare(element, device));
            };
            return result;
        }

        public virtual Info Compare(ID id, Datalogger device)
        {
            return new Info(id) { Available = false };
        }

        /// <summary>
        /// Helper for overrides: Changed is true when previous.Equals(current) is false, and Size
        /// is taken from the current struct, not the previous one.
        /// </summary>
        protected Info Compare(ID id, DeviceStruct previous, DeviceStruct current)
        {
            return new Info(id) { Available = true, Changed = !previous.Equals(current), Size = current.Size };
        }

        /// <summary>
        /// An entry passes only when it is both Available and Changed, so an entry marked Changed
        /// but not Available is dropped.
        /// </summary>
        public virtual List<Info> GetChanges(Datalogger device)
        {
            List<Info> ischanges = Compare(device);
            List<Info> result = new List<Info>();
            foreach (Info info in ischanges)
            {
                if (info.Available && info.Changed)
                {
                    result.Add(info);
                }
            }
            return result;
        }

        public virtual DataRecord GetChangedValues()
        {
            return null;
        }

        /// <summary>
        /// Channels are prepared before battery info.
        /// </summary>
        public virtual void Prepare()
        {
            PrepareChannels();
            PrepareBatInfo();
        }
        
        public virtual void PrepareChannels()
        {
            Channels.Clear();
        }

        protected virtual void PrepareBatInfo()
        {
            BatInfo.Available = false;
            BatInfo.Changed = false;
        }

        /// <summary>
        /// Channels are written with updatetext false, although that parameter defaults to true.
        /// The results of both hooks are ignored, so the base method returns true whatever they
        /// report.
        /// </summary>
        public virtual Boolean Update()
        {
            UpdateChannels(false);
            UpdateBatInfo();
            return true;
        }

        public virtual Boolean UpdateChannels(Boolean updatetext = true)
        {
            return true;
        }

        protected virtual Boolean UpdateBatInfo()
        {
            return true;
        }

        public virtual Boolean CheckTextLength()
        {
            return true;
        }

        public virtual Intervals SupportedIntervals(int Index)
        {
            return new Intervals();
        }

        /// <summary>
        /// Concatenates the Sensorchar of each channel visible to the user, in list order. Hidden
        /// channels contribute nothing, and an empty list gives an empty string.
        /// </summary>
        public virtual String Sensorlabel
        {
            get
            {
                String result = "";
                for (int i = 0; i < Channels.Count; i++)
                {
                    if (Channels[i].IsVisibleForUser)
                    {
                        result += Channels[i].Sensorchar;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Rounds down to whole days and splits them into 365-day years plus remaining days. For
        /// example, 400 days 5 hours gives years 1 and days 35, so only the year and day parts are
        /// shown and the hours are dropped.
        /// </summary>
        public String CalculatedSavingTimeAsText(TimeSpan span)
        {
            String result = "";
            int years = (int)Math.Truncate(span.TotalDays) / 365;
            int days = (int)Math.Truncate(span.TotalDays) - (years * 365);

            if (years > 0)
            {
                result = Localization.TimeAsString(years, TimeUnit.Year);
                if (days > 0)
                {
                    result = result + ", " + Localization.TimeAsString(days, TimeUnit.Day);
                }
            }
            else
            {
                // Below one year, days, hours and minutes are each added only when nonzero, joined
                // with ", ". For 2 days 0 hours 30 minutes, the parts are days and minutes.
                // Seconds never appear.
                if (days > 0)
                {
                    result += Localization.TimeAsString(days, TimeUnit.Day);
                }
                if (span.Hours > 0)
                {
                    if (!String.IsNullOrEmpty(result))
                    {
                        result += ", ";
                    }
                    result += Localization.TimeAsString(span.Hours, TimeUnit.Hour);
                }
                if (span.Minutes > 0)
                {
                    if (!String.IsNullOrEmpty(result))
                    {
                        result += ", ";
                    }
                    result += Localization.TimeAsString(span.Minutes, TimeUnit.Minute);
                }
            }
            // A span under one minute leaves the text empty, and the approximation sign is added
            // only when there is some text.
            if (!String.IsNullOrEmpty(result))
            {
                result = "≈ " + result;
            }
            return result;
        }

        /// <summary>
        /// Every read builds a new Specialization from a DeviceStruct created with 256 and
        /// Variation None, and assignments are ignored. On this class, therefore,
        /// GetObjectAddresses returns an empty list.
        /// </summary>
        public virtual Specialization.Specialization Specialization
        {
            get
            {
                DeviceStruct device = new DeviceStruct(256);
                return new Specialization.Specialization(DevClass, device) { Variation = NORDELIX.DL.Specialization.Variation.None };
            }
            set { }
        }

        /// <summary>
        /// Only the IEC variation yields addresses; every other variation gives an empty list.
        /// </summary>
        public List<ObjectAddress> GetObjectAddresses()
        {
            Specialization.Specialization special = Specialization;
            if (special.Variation != NORDELIX.DL.Specialization.Variation.IEC)
            {
                return new List<ObjectAddress>();
            }
            return GetObjectAddresses(special.IEC);
        }

        /// <summary>
        /// The first entry is always the IDS.Lebenssignal entry, followed by one entry per channel
        /// in list order.
        /// </summary>
        public List<ObjectAddress> GetObjectAddresses(Specialization.IEC iec)
        {
            List<ObjectAddress> addresses = new List<ObjectAddress>();
            // The device-side table is used only when it is available, enabled and initialized at
            // the same time; otherwise addresses are counted up from the configured base values.
            Boolean IecTable = (iec.TableAvailable && iec.TableEnabled && iec.TableIsInitialized);

            addresses.Add(new ObjectAddress()
                {
                    Title = Localization.Text(IDS.Lebenssignal),
                    Address = (IecTable? iec.FindObjectAddress(64): iec.OAB_Msg),
                });

            if (Channels != null)
            {
                // Three independent counters are used. Status channels continue right after the
                // OAB_Msg address given to the first entry, counters start at OAB_Cnt, and all
                // other sensor types start at OAB_Val. With OAB_Msg 100 and channels status,
                // analog, status, the two status channels get 101 and 102 and the analog one gets
                // OAB_Val.
                int v1 = iec.OAB_Msg + 1;
                int v2 = iec.OAB_Val;
                int v3 = iec.OAB_Cnt;
                for (int i = 0; i < Channels.Count; i++)
                {
                    Channel channel = Channels[i];
                    ObjectAddress item = new ObjectAddress()
                    {
                        Title = channel.NameAndUnit()
                    };
                    if (IecTable)
                    {
                        // Looks up the table by zero-based channel number, so channel Number 1
                        // looks up 0.
                        item.Address = iec.FindObjectAddress(channel.Number - 1);
                    }
                    else
                    {
                        switch (channel.SensorType)
                        {
                            case SensorType.Status: //status
                                item.Address = v1;
                                v1++;
                                break;
                            case SensorType.Counter:
                                item.Address = v3;
                                v3++;
                                break;
                            default:
                                item.Address = v2;
                                v2++;
                                break;
                        }
                    }
                    addresses.Add(item);
                }
            }
            return addresses;
        }

        /// <summary>
        /// A null list or a negative or too large index leaves the list unchanged without an error,
        /// and equal indices change nothing.
        /// </summary>
        public void SwapChannels(int chindex1, int chindex2)
        {
            if (Channels != null)
            {
                if (chindex1 >= 0 && chindex1 < Channels.Count)
                {
                    if (chindex2 >= 0 && chindex2 < Channels.Count)
                    {
                        Channel buffer;
                        buffer = Channels[chindex1];
                        Channels[chindex1] = Channels[chindex2];
                        Channels[chindex2] = buffer;
                    }
                }
            }
        }

        /// <summary>
        /// Searches by the channel's Number, not its list position, so the result is the same after
        /// SwapChannels. The first match wins, and null means no match.
        /// </summary>
        public Channel GetChannelByNumber(int number)
        {
            if (Channels == null)
            {
                return null;
            }
            for (int i = 0; i < Channels.Count; i++)
            {
                if (Channels[i].Number == number)
                {
                    return Channels[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Each read returns a new default DeviceCalibration, and assignments are ignored in this
        /// class.
        /// </summary>
        public virtual DeviceCalibration DeviceCalibration
        {
            get
            {
                return new DeviceCalibration();
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns the caller's object unchanged, or a new template when null is passed.
        /// </summary>
        public virtual Device.DeviceDataTemplate FillTemplate(Device.DeviceDataTemplate data)
        {
            return data ?? new Device.DeviceDataTemplate();
        }


        /// <summary>
        /// Copies only the name, the units and the serial number; the channel's device data is left
        /// untouched. A null source returns false without changing the channel.
        /// </summary>
        public virtual Boolean ApplyTemplate(NORDELIX3.Channel chdata, Channel channel)
        {
            if (chdata == null)
            {
                return false;
            }
            channel.Text.Name = chdata.Name;
            channel.Text.Unit1 = chdata.Einheit1;
            channel.Text.Unit2 = chdata.Einheit2;
            channel.Text.SerialNumber = chdata.Seriennummer;
            return true;
        }

        public virtual Boolean ApplyTemplate(DeviceStruct devdata, ChannelText texts, Channel channel)
        {
            if (devdata == null)
            {
                return false;
            }
            // Device data is set and Init runs before the texts are assigned, so the template's
            // texts replace whatever Init leaves in Text.
            channel.DeviceData = devdata;
            channel.Init();
            channel.Text.Name = texts.Name;
            channel.Text.Unit1 = texts.Unit1;
            channel.Text.Unit2 = texts.Unit2;
            channel.Text.SerialNumber = texts.SerialNumber;
            return true;
        }

        /// <summary>
        /// Reads either a format 2 file written by SaveChannelConfiguration or a format 1 file
        /// holding raw NORDELIX3 channel data. The data is applied to the channel only when every
        /// read and check succeeded, and any exception, including one from opening the file, yields
        /// false.
        /// </summary>
        public Boolean LoadAndApplyChannelConfiguration(String path, Channel channel)
        {
            Boolean success = true;
            try
            {
                NORDELIX3.Channel nordelix3data = null;
                DeviceStruct devdata = null;
                ChannelText basetext = new ChannelText();
                Byte devtype = 0;

                File loadFile = new File(path);
                if (loadFile.OpenRead())
                {
                    UInt16 fileCRC = 0;
                    try
                    {
                        // The first byte selects the layout, and any value other than 1 or 2
                        // fails.
                        success = success && loadFile.ReadByte(ref devtype);
                        switch(devtype)
                        {
                            case 1:
                                nordelix3data = new NORDELIX3.Channel();
                                // Format 1 holds the channel bytes followed by a CRC word, which
                                // must match the CRC computed over the bytes just read.
                                success = success && loadFile.ReadBytes(ref nordelix3data.Data);
                                success = success && loadFile.ReadWord(ref fileCRC);
                                success = success && fileCRC == nordelix3data.WordCRC();
                                break;
                            case 2:
                                Byte devclass = 0;
                                // In format 2 the device class byte is read but not compared with
                                // DevClass. A size of 0 skips the data block and leaves devdata
                                // null, which makes ApplyTemplate return false later.
                                success = success && loadFile.ReadByte(ref devclass);
                                UInt16 devsize = 0;
                                success = success && loadFile.ReadWord(ref devsize);
                                if (devsize > 0)
                                {
                                    devdata = new DeviceStruct(devsize);
                                    success = success && loadFile.ReadBytes(ref devdata.Data);
                                    success = success && loadFile.ReadWord(ref fileCRC);
                                    success = success && fileCRC == devdata.WordCRC();
                                }
                                UInt16 fileOffset = 0;
                                // The four strings are read in the order SaveChannelConfiguration
                                // writes them, each read advancing fileOffset.
                                if (success)
                                {
                                    basetext.Name = loadFile.ReadString(ref fileOffset);
                                    basetext.Unit1 = loadFile.ReadString(ref fileOffset);
                                    basetext.Unit2 = loadFile.ReadString(ref fileOffset);
                                    basetext.SerialNumber = loadFile.ReadString(ref fileOffset);
                                }
                                success = success && loadFile.ReadWord(ref fileCRC);
                                // The trailing word must equal the offset reached after the four
                                // strings, which SaveChannelConfiguration stores from its own
                                // WriteString offsets.
                                success = success && fileCRC == fileOffset;
                                break;
                            default:
                                success = false;
                                break;
                        }
                    }
                    catch
                    {
                        success = false;
                    }
                    // Close runs after reading even when a check failed, because exceptions thrown
                    // while reading are caught above.
                    loadFile.Close();
                }
                // Nothing is applied unless every step succeeded, so a damaged file leaves the
                // channel unchanged.
                if (!success)
                {
                    return false;
                }
                switch(devtype)
                {
                    case 1:
                        return ApplyTemplate(nordelix3data, channel);
                    case 2:
                        return ApplyTemplate(devdata, basetext, channel);
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes format 2, the layout that LoadAndApplyChannelConfiguration reads back. The result
        /// is false when the file could not be opened or the write threw an exception.
        /// </summary>
        public Boolean SaveChannelConfiguration(String path, Channel channel)
        {
            try
            {
                // channel.Update runs before DeviceData is read, so the bytes written are those
                // present after that update.
                channel.Update();
                DeviceStruct devstruct = channel.DeviceData;

                File saveFile = new File(path);
                if (saveFile.OpenWrite())
                {
                    saveFile.WriteByte(2);
                    saveFile.WriteByte((Byte)DevClass);
                    saveFile.WriteWord(Core.RangeWord(devstruct.Size));
                    saveFile.WriteBytes(devstruct.Data);
                    saveFile.WriteWord(devstruct.WordCRC());
                    // The four WriteString calls thread the offset through, and the final value is
                    // written as the trailer that the loader checks.
                    UInt16 fileOffset = 0;
                    fileOffset = saveFile.WriteString(channel.Text.Name, fileOffset);
                    fileOffset = saveFile.WriteString(channel.Text.Unit1, fileOffset);
                    fileOffset = saveFile.WriteString(channel.Text.Unit2, fileOffset);
                    fileOffset = saveFile.WriteString(channel.Text.SerialNumber, fileOffset);
                    saveFile.WriteWord(fileOffset);
                }
                else
                {
                    return false;
                }
                saveFile.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// In this class the measurement start is S104.BaseDateTime, measurement is inactive and
        /// its state cannot be changed; the setters ignore their input.
        /// </summary>
        public virtual DateTime MeasStart
        {
            get { return S104.BaseDateTime; }
            set { }
        }

        public virtual Boolean MeasActive
        {
            get { return false; }
            set { }
        }

        public virtual Boolean MeasStateChangeable 
        {
            get { return false; }
        }
    }
}
