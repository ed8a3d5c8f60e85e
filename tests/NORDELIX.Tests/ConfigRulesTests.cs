using NORDELIX.DL;
using NORDELIX.DL.Boot;
using NxChannel = NORDELIX.DL.NX.ConfigChannel;
using N7Channel = NORDELIX.DL.N7.ConfigChannel;

namespace NORDELIX.Tests;

/// <summary>
/// The rules under configuring, booting and the modem job: boot file names, XModem blocks, .kfg
/// reading, channel value encoding of the NX and N7 configurators, and the iModem's time frames.
/// </summary>
public class ConfigRulesTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("cfgrules").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void XModemBlocksAreNumberedFromOnePaddedWith26AndSummed()
    {
        var data = Enumerable.Range(0, 300).Select(i => (byte)(i * 7 + 3)).ToArray();
        var blocks = new XModemBlocks(data, -1);
        Assert.Equal(3u, blocks.Total);

        var sent = new List<XModemBlock>();
        blocks.Fill();
        // An unacked block stays in the list as it is and is sent again; nothing new is taken.
        var first = blocks.Single();
        blocks.Fill();
        Assert.Same(first, blocks.Single());
        while (blocks.Count > 0)
        {
            sent.Add(blocks.Single());
            blocks[0].Sent = true;
            blocks.Fill();
        }

        Assert.Equal(new byte[] { 1, 2, 3 }, sent.Select(b => b.Number));
        Assert.Equal(new byte[] { 0xFE, 0xFD, 0xFC }, sent.Select(b => b.XOR));
        Assert.All(sent, b => Assert.Equal(0x01, b.Type));
        // The last block: data bytes 256..299, then 84 bytes of 26.
        var last = data.Skip(256).Concat(Enumerable.Repeat((byte)26, 84)).ToArray();
        Assert.Equal(last, sent[2].Data);
        for (int i = 0; i < 3; i++)
        {
            var content = i < 2 ? data.Skip(i * 128).Take(128).ToArray() : last;
            Assert.Equal((byte)(content.Sum(b => b) % 256), sent[i].CRC);
        }

        // A given size shorter than the array limits the blocks to it.
        Assert.Equal(2u, new XModemBlocks(data, 129).Total);
    }

    [Theory]
    // N6 without flash mode (hardware other than 6): a name per boot sub-version, "N6x_50" otherwise.
    [InlineData("N6", DeviceBootClass.N6_V2, 0, 0, "N6x_50.bin")]
    [InlineData("N6", DeviceBootClass.N6_V2, 0, 2, "N6x_50_MPK.bin")]
    // N7: an MPK takes the tar; the DM target its own .BIN; sub-version 0 the "_SD" file.
    [InlineData("N7", DeviceBootClass.N7_MPK, 0, 1, "update.tar")]
    [InlineData("N7", DeviceBootClass.N7, 2, 3, "N7_DM_SD.BIN")]
    [InlineData("N7", DeviceBootClass.N7, 2, 8, "N7_DM_78.BIN")]
    [InlineData("N7", DeviceBootClass.N7, 0, 0, "N7_ZD_SD.bin")]
    public void BootFileNameFollowsHardwareAndTarget(string kind, DeviceBootClass bootclass, int target, int sub, string expected)
    {
        var prm = new Parameter();
        prm.Reset();
        prm.BootClass = bootclass;
        prm.TargetMode = target;
        prm.SubVersion = sub;
        Assistant assistant = kind == "N6" ? new NORDELIX.DL.N6.Boot.Assistant(prm) : new NORDELIX.DL.N7.Boot.Assistant(prm);
        Assert.Equal(expected, assistant.DetermineFileName());
    }

    /// <summary>A .kfg file: 512-byte head (class code 0, serial xor 0x50, version), then the blocks.</summary>
    string WriteKfg(string name, KfgFileVersion version, bool withHeader, byte[] header, params byte[][] blocks)
    {
        var head = new byte[512];
        const string serial = "N6012345";
        for (int i = 0; i < 8; i++) head[2 + i] = (byte)(serial[i] ^ 0x50);
        head[10] = (byte)version;
        head[13] = (byte)(withHeader ? 1 : 0);
        header?.CopyTo(head, 14);
        var path = Path.Combine(folder, name);
        File.WriteAllBytes(path, head.Concat(blocks.SelectMany(b => b)).ToArray());
        return path;
    }

    /// <summary>An NX name plate: version digit at byte 9, firmware main version at byte 34.</summary>
    static byte[] NxHeader(char version, byte fwMain)
    {
        var h = new byte[38];
        h[9] = (byte)version;
        h[34] = fwMain;
        return h;
    }

    [Fact]
    public void SimpleKfgFieldsTakeTheirClassFromTheStoredNamePlate()
    {
        var b1 = new byte[1024];
        var b2 = new byte[1024];
        b1[4] = 60;
        b2[4] = 120;
        b2[600] = 0x5A;   // extension byte 88
        b2[1000] = 0xA5;  // linearisation byte 232

        var kfg = new KfgFile();
        Assert.True(kfg.ReadFile(WriteKfg("n6.kfg", KfgFileVersion.Simple, true, NxHeader('5', 3), b1, b2)));
        Assert.Equal("N6012345", kfg.Params.SerialNumber);
        Assert.Equal(2, kfg.Fields.Count);
        var f = kfg.Fields.Cast<NORDELIX.DL.NX.KfgFileField>().ToArray();
        // Name plate version 5 with firmware 3.x is an N6 ...
        Assert.All(f, x => Assert.Equal(DeviceClass.N6, x.DevClass));
        Assert.Equal(60, f[0].Module.Configuration.Data[4]);
        Assert.Equal(120, f[1].Module.Configuration.Data[4]);
        Assert.Equal(0x5A, f[1].Module.Extension.Data[88]);
        Assert.Equal(0xA5, f[1].Module.Linearisation.Data[232]);

        // ... with firmware 2.x an N5, which an N6 then refuses.
        Assert.True(kfg.ReadFile(WriteKfg("n5.kfg", KfgFileVersion.Simple, true, NxHeader('5', 2), b1)));
        Assert.Equal(DeviceClass.N5, kfg.Fields.Single().DevClass);
    }

    [Fact]
    public void KfgFilesWithoutUsableBlocksAreNotValid()
    {
        var kfg = new KfgFile();
        // Only the head: no field.
        Assert.False(kfg.ReadFile(WriteKfg("head.kfg", KfgFileVersion.Simple, true, NxHeader('6', 3))));
        Assert.Empty(kfg.Fields);
        // A V3 file whose head gives block size 0.
        Assert.False(kfg.ReadFile(WriteKfg("v3.kfg", KfgFileVersion.NORDELIX3, false, null, new byte[1024])));
        Assert.Empty(kfg.Fields);
        // A version the reader does not know, with blocks after the head, is refused at once.
        var unknown = Task.Run(() => kfg.ReadFile(WriteKfg("v6.kfg", (KfgFileVersion)6, true, NxHeader('6', 3), new byte[1024])));
        Assert.True(unknown.Wait(10000));
        Assert.False(unknown.Result);
        Assert.Empty(kfg.Fields);
        Assert.False(kfg.ReadFile(Path.Combine(folder, "missing.kfg")));
    }

    [Fact]
    public void NxChannelLimitsAndHysteresisAreStoredAsAduOfTheRange()
    {
        // Level, 16 bit (65535 ADU), 2 digits, range 0..10.00 m: width 1000, start 0.
        var level = new NxChannel(DeviceClass.N6);
        level.Data.SetUInt16(0, 0xC000 | 0x0800 | 0x0400 | 0x0080);
        level.Data.SetUInt32(2, 1000);
        level.Data.SetUInt32(6, 0);
        level.Data.SetUInt16(10, 0);
        level.Data.SetUInt16(12, 0xFFFF);
        level.Init();
        Assert.True(double.IsNaN(level.LowerLimit.Val));
        Assert.True(double.IsNaN(level.UpperLimit.Val));
        level.UpperLimit.Val = 5.5;
        level.Hysteresis = 0.1;
        level.Update();
        Assert.Equal(0, level.Data.GetUInt16(10));                         // no lower limit
        Assert.Equal(36044, level.Data.GetUInt16(12));                     // 550 / 1000 * 65535
        Assert.Equal(655, level.Data.GetUInt16(14));                       // 10 / 1000 * 65535

        // Temperature, 8 bit (255 ADU), 1 digit, range -50.0..100.0: width 1500, start -500.
        var temp = new NxChannel(DeviceClass.N6);
        temp.Data.SetUInt16(0, 0xC000 | 0x0004 | 0x0040);
        temp.Data.SetUInt32(2, 1500);
        temp.Data.SetUInt32(6, unchecked((uint)-500));
        temp.Data.SetUInt16(10, 0);
        temp.Data.SetUInt16(12, 204);                                      // 204 / 255 * 1500 - 500 = 700
        temp.Init();
        Assert.Equal(70.0, temp.UpperLimit.Val, 6);
        temp.LowerLimit.Val = -20.0;
        temp.UpperLimit.Val = double.NaN;
        temp.Update();
        Assert.Equal(51, temp.Data.GetUInt16(10));                         // (-200 + 500) / 1500 * 255
        Assert.Equal(0xFFFF, temp.Data.GetUInt16(12));                     // limit off

        // Saving the channel reports whether the file was written; a folder cannot be opened as one.
        var cfg = new Configurator(new DL.Device.Datalogger(new Control()));
        Assert.True(cfg.SaveChannelConfiguration(Path.Combine(folder, "temp.cfg"), temp));
        Assert.False(cfg.SaveChannelConfiguration(folder, temp));
    }

    [Theory]
    // Type 1: numerator = factor * 10^f * 10^digits, denominator = 10^f (f: the factor's decimals).
    [InlineData(0x0400 | 2, 2500u, 100u, 0.25, 1.5, 1500u, 10u)]
    // Type 0 stores the inverse: numerator = 10^f * 10^digits, denominator = factor * 10^f.
    [InlineData(1, 100u, 5u, 0.5, 0.25, 1000u, 25u)]
    public void NxImpulseFactorIsStoredAsAFraction(int flags, uint num, uint den, double shown, double entered, uint newNum, uint newDen)
    {
        var ch = new NxChannel(DeviceClass.N6);
        ch.Data.SetUInt16(0, (ushort)(0xC000 | 0x1000 | 0x0800 | 0x0010 | flags));   // impulse, counter stored
        ch.Data.SetUInt32(2, num);
        ch.Data.SetUInt32(6, den);
        ch.Init();
        Assert.Equal((decimal)shown, ch.ImpulseFactor);
        ch.ImpulseFactor = (decimal)entered;
        ch.Update();
        Assert.Equal(newNum, ch.Data.GetUInt32(2));
        Assert.Equal(newDen, ch.Data.GetUInt32(6));
    }

    [Fact]
    public void NxImpulseChannelIsSavedAsACounterAndAFlowValue()
    {
        var ch = new NxChannel(DeviceClass.N6);
        ch.Data.SetUInt16(0, 0xC000 | 0x1000 | 0x0800 | 0x0010 | 0x0020);   // impulse, counter and flow stored
        ch.Data.SetUInt32(2, 2500);
        ch.Data.SetUInt32(6, 100);
        var dev = new NORDELIX.DL.NX.Datalogger(new Control());
        dev.Configuration.SetChannel(0, ch.Data);
        var infos = dev.CreateChannelInfos();
        var counter = dev.FillTemplate(infos[0], null);
        Assert.Equal(NORDELIX.DL.NORDELIX3.DeviceChannelType.Zaehler, counter.Typ);
        Assert.Equal(2500u, counter.Impulszaehler);
        var flow = dev.FillTemplate(infos[1], null);
        Assert.Equal(NORDELIX.DL.NORDELIX3.DeviceChannelType.Durchfluss, flow.Typ);
        Assert.Equal(4, flow.OffsetImGeraet);                              // after the 4-byte counter
    }

    [Fact]
    public void N7FlowAndLevelChannelsEncodeTheirImpulseAndLimits()
    {
        // Flow, 1 digit, per minute: the numerator carries 10^1 and 1024 * 60.
        var flow = new N7Channel();
        flow.Data.SetUInt16(0, 0x8000 | 0x1000 | 0x0040 | 0x0005);
        flow.Data.SetUInt16(2, 0x0001 | 0x0004);
        flow.Text.Unit1 = "m3/min";
        flow.Init();
        Assert.Equal("m3", flow.Text.Unit1);
        flow.ImpulseNumerator = 0.5;
        flow.ImpulseDenominator = 0;
        flow.UpperLimit = new MeasLimit { Active = true, Val = 5.0 };
        flow.Update();
        Assert.Equal(307200u, flow.Data.GetUInt32(8));                     // 0.5 * 10 * 61440
        Assert.Equal(1u, flow.Data.GetUInt32(12));                         // at least 1
        Assert.Equal("m3/min", flow.Text.Unit1);
        Assert.Equal("m3", flow.Text.Unit2);
        // A flow limit is the divisor of the flow factor: 307200 / (5.0 * 10).
        Assert.Equal(6144u, flow.Data.GetUInt32(24));
        Assert.NotEqual(0, flow.Data.GetUInt16(2) & 0x0800);               // upper limit on

        // Level, 16 bit, 2 digits, range 0..10.00 m: limits are ADU, clamped to the range.
        var level = new N7Channel();
        level.Data.SetUInt16(0, 0x8000 | 0x1000 | 0x0300 | 0x0008);
        level.Data.SetUInt16(2, 0x0002);
        level.Data.SetUInt32(8, 1000);
        level.Data.SetUInt32(12, 0);
        level.Init();
        level.LowerLimit = new MeasLimit { Active = true, Val = 2.5 };
        level.UpperLimit = new MeasLimit { Active = true, Val = 12.0 };
        level.Update();
        Assert.Equal(16384u, level.Data.GetUInt32(28));                    // 250 / 1000 * 65535
        Assert.Equal(65535u, level.Data.GetUInt32(24));                    // above the range end
    }

    [Fact]
    public void ANewLongTextKeepsThePasswordAndChannelTextsAfterIt()
    {
        var n7 = new NORDELIX.DL.N7.DeviceConfiguration();
        var t7 = new NORDELIX.DL.N7.DeviceConfigurationText { ShortText = "S", LongText = "L", Password = "pw" };
        t7.Channel[0].Name = "Temp";
        n7.Text = t7;
        n7.LongText = "Long";
        Assert.Equal(("Long", "pw", "Temp"), (n7.Text.LongText, n7.Text.Password, n7.Text.Channel[0].Name));

        var nx = new NORDELIX.DL.NX.DeviceConfiguration();
        var tx = new NORDELIX.DL.NX.DeviceConfigurationText { ShortText = "S", LongText = "L", Password = "pw" };
        tx.Channel[0].Name = "Temp";
        nx.Text = tx;
        nx.LongText = "Long";
        Assert.Equal(("Long", "pw", "Temp"), (nx.Text.LongText, nx.Text.Password, nx.Text.Channel[0].Name));
    }

    [Fact]
    public void ModemTimeFramesKeepMinutesAndSitInTheirDaySlots()
    {
        var tf = new NORDELIX.DL.iModem.TimeFrame();
        tf.StartAsSeconds = 8 * 3600 + 30 * 60 + 45;
        tf.DurationAsSeconds = 26 * 3600 + 15 * 60;
        Assert.Equal(new byte[] { 8, 30, 26, 15 }, tf.Data);               // seconds dropped
        Assert.Equal(30600, tf.StartAsSeconds);
        Assert.Equal("08:30", tf.StartAsText);
        Assert.Equal("26:15", tf.DurationAsText);
        var late = new NORDELIX.DL.iModem.TimeFrame { StartAsSeconds = 25 * 3600 };
        Assert.Equal(23, late.Data[0]);                                    // a start is within the day

        var cfg = new NORDELIX.DL.iModem.DeviceConfiguration();
        cfg.SetTimeFrame(DayOfWeek.Sunday, 2, tf);                         // slot 1, second frame
        cfg.SetTimeFrame((DayOfWeek)(-1), 1, late);                        // daily: slot 0
        Assert.Equal(tf.Data, cfg.Data[28..32]);
        Assert.Equal(new byte[] { 23, 0, 0, 0 }, cfg.Data[16..20]);
        Assert.Equal(tf.Data, cfg.GetTimeFrame(DayOfWeek.Sunday, 2).Data);
        Assert.Equal(new byte[4], cfg.GetTimeFrame(DayOfWeek.Saturday, 1).Data);
    }

    [Fact]
    public void ConfigurationFieldsKeepTheirOwnBytes()
    {
        var lora = new NORDELIX.DL.LoRaWan.DeviceConfiguration();
        lora.Radio_sync = "12345678";
        lora.Texts = new[] { "a", "b", "c", new string('x', 240) };
        Assert.Equal("12345678", lora.Radio_sync);                         // not in the text area

        var cal = new DeviceCalibration();
        cal.SetAdu(0, 8, 1234);                                            // source 0, point 4 actual
        cal.SetAdu(1, 0, 4321);
        Assert.Equal(1234, cal.GetAdu(0, 8));

        var iec = new NORDELIX.DL.Specialization.IEC(DeviceClass.N7, new DeviceStruct(512)) { DHCP = true };
        iec.XPortIP = "192.168.1.20";
        Assert.Equal(0x00050000u, iec.DevData.GetUInt32(32));              // DHCP marker stays
        iec.DHCP = false;
        Assert.Equal("192.168.1.20", iec.XPortIP);
    }
}
