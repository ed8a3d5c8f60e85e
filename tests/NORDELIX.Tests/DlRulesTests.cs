using NORDELIX.DL;
using NORDELIX.Com;

namespace NORDELIX.Tests;

/// <summary>
/// Framing, device identification, time and record rules and the .nordelix version rules of the
/// shared DL code, driven in-process: a Control talks to an in-memory link whose answers are queued
/// in advance.
/// </summary>
public class DlRulesTests
{
    /// <summary>In-memory link: bytes the app sends are recorded, bytes it reads come from a queue.</summary>
    class ScriptedLink : CommDevice
    {
        public readonly List<byte> Sent = new();
        readonly Queue<byte> input = new();

        public ScriptedLink(params byte[] answers)
        {
            foreach (var b in answers) input.Enqueue(b);
            Params.Timeout.Read = 100;
            Prepare();
        }

        public void Answer(params byte[] answers)
        {
            foreach (var b in answers) input.Enqueue(b);
        }

        public int Unread => input.Count;
        protected override bool DoOutputCheck() => true;
        protected override bool DoByteSend(byte data, int timeout) { Sent.Add(data); return true; }
        protected override bool DoByteRead(ref byte data, int timeout)
        {
            if (input.Count == 0) return false;
            data = input.Dequeue();
            return true;
        }
    }

    static (DL.Device.Datalogger, ScriptedLink) Device(params byte[] answers)
    {
        var link = new ScriptedLink(answers);
        return (new DL.Device.Datalogger(new Control { CommDevice = link }), link);
    }

    [Fact]
    public void CommandFrameSetsBit7OnTheAddressAndChecksEachEcho()
    {
        // Address 5, command 2, 'R': sent as 0x85 0x02 0x52, the logger echoes 5, 2, 'R'.
        var (dev, link) = Device(5, 2, 0x52);
        Assert.True(dev.Control.SendCommand(new DeviceCommand(5, 2, 0x52)));
        Assert.Equal(new byte[] { 0x85, 0x02, 0x52 }, link.Sent);

        // Confirmation 0: no third byte is sent or awaited.
        (dev, link) = Device(5, 0);
        Assert.True(dev.Control.SendCommand(new DeviceCommand(5, 0, 0)));
        Assert.Equal(new byte[] { 0x85, 0x00 }, link.Sent);

        // Address 255: no address byte and no address echo.
        (dev, link) = Device(0x7E, 0x52);
        Assert.True(dev.Control.SendCommand(new DeviceCommand(255, 0x7E, 0x52)));
        Assert.Equal(new byte[] { 0x7E, 0x52 }, link.Sent);

        // Bit 7 of the confirmation: only the low 7 bits go out and its echo is not awaited.
        (dev, link) = Device(5, 8);
        Assert.True(dev.Control.SendCommand(new DeviceCommand(5, 8, 0xD2)));
        Assert.Equal(new byte[] { 0x85, 0x08, 0x52 }, link.Sent);

        // A wrong command echo (two tries) fails the command.
        (dev, link) = Device(5, 3, 3);
        Assert.False(dev.Control.SendCommand(new DeviceCommand(5, 2, 0x52)));
    }

    [Fact]
    public void HiLoWriteSendsNibblesBackwardsAndAcceptsOnlyTheRight16BitSum()
    {
        // 300 bytes: 0xA7, 298 x 0xFF, 0x01. Sum = 167 + 298*255 + 1 = 76158, wrapped: 76158 - 65536 = 10622 = 0x297E.
        var block = new DeviceStruct(300);
        for (int i = 0; i < 300; i++) block.Data[i] = 0xFF;
        block.Data[0] = 0xA7;
        block.Data[299] = 0x01;
        var write = new DeviceCommand(5, 4, 0x57);

        var (dev, link) = Device(5, 4, 0x57, 0x7E, 0x29, 1);
        Assert.True(dev.DoSendViaHiLoBuffered(write, block, true, new Sys.ProgressRange()));
        Assert.Equal(3 + 600 + 1, link.Sent.Count);
        Assert.Equal(new byte[] { 0x85, 0x04, 0x57, 0x00, 0x01, 0x0F, 0x0F }, link.Sent.Take(7));
        Assert.Equal(new byte[] { 0x0F, 0x0F, 0x0A, 0x07, 1 }, link.Sent.Skip(3 + 600 - 4));

        // The logger reports another sum: the app answers 0 and the write fails.
        (dev, link) = Device(5, 4, 0x57, 0x7F, 0x29, 1);
        Assert.False(dev.DoSendViaHiLoBuffered(write, block, true, new Sys.ProgressRange()));
        Assert.Equal((byte)0, link.Sent.Last());
    }

    static byte[] XModemBlock(byte number, byte fill, int sumDelta)
    {
        var b = new List<byte> { 1, number, (byte)(number ^ 0xFF) };
        for (int i = 0; i < 128; i++) b.Add((byte)(fill + i));
        // 8-bit sum of fill+i over i = 0..127: 128*fill + 8128, modulo 256 = 8128 mod 256 = 0xC0 (fill*128 is 0 or 128).
        int sum = (128 * fill + 8128) % 256;
        b.Add((byte)(sum + sumDelta));
        return b.ToArray();
    }

    [Fact]
    public void XModemReadAcceptsOnlyTheRight8BitBlockSum()
    {
        var par = new XModemReadParams { Progresswidth = 1 };
        var (dev, link) = Device(XModemBlock(1, 2, 0).Append((byte)4).ToArray());
        var data = new byte[100];
        Assert.True(dev.DoReadViaXModem(par, data));
        Assert.Equal(new byte[] { 0x15, 6, 6 }, link.Sent);   // NAK invites, ACK per block, ACK of EOT
        Assert.Equal(2, data[0]);
        Assert.Equal(101, data[99]);

        // A block with a wrong sum gets no ACK and is dropped; the block sent again is taken.
        (dev, link) = Device(XModemBlock(1, 9, 1).Concat(XModemBlock(1, 2, 0)).Append((byte)4).ToArray());
        data = new byte[100];
        Assert.True(dev.DoReadViaXModem(par, data));
        Assert.Equal(new byte[] { 0x15, 6, 6 }, link.Sent);
        Assert.Equal(2, data[0]);

        // Only the bad block, then the end: the read fails.
        (dev, link) = Device(XModemBlock(1, 2, 1).Append((byte)4).ToArray());
        Assert.False(dev.DoReadViaXModem(par, new byte[100]));

        // A block number out of turn is refused as well.
        (dev, link) = Device(XModemBlock(2, 2, 0).Append((byte)4).ToArray());
        Assert.False(dev.DoReadViaXModem(par, new byte[100]));
    }

    static byte[] LongHeader(char model, string at15, byte version = (byte)'6', byte fwMain = 0)
    {
        var h = new byte[64];
        h[0] = (byte)'N';
        h[9] = version;
        h[34] = fwMain;
        for (int i = 0; i < at15.Length; i++) h[15 + i] = (byte)at15[i];
        h[16] = (byte)model;
        return h;
    }

    public static TheoryData<byte[], DeviceClass> Replies => new()
    {
        // Short header: 0, mode 0, three bytes, a string, the device name, a closing byte.
        { new byte[] { 0, 0, 1, 2, 3, (byte)'a', 0, (byte)'P', (byte)'5', 0, 0 }, DeviceClass.N5 },
        // Mode 1 has two more bytes; a name not starting with 'P' is an N2.
        { new byte[] { 0, 1, 1, 2, 3, 4, 5, (byte)'a', 0, (byte)'N', 0, 0 }, DeviceClass.N2 },
        // Long header: 'Q' at 16 ends after 26 bytes plus one trailing byte.
        { LongHeader('Q', "").Take(26).Append((byte)0).ToArray(), DeviceClass.NQ },
        // 'X' with version digit 6: N6; version 5 with firmware main 2: N5; version 5 with firmware 3: N6.
        { LongHeader('X', "", (byte)'6').Take(38).Append((byte)0).ToArray(), DeviceClass.N6 },
        { LongHeader('P', "", (byte)'5', 2).Take(38).Append((byte)0).ToArray(), DeviceClass.N5 },
        { LongHeader('X', "", (byte)'5', 3).Take(38).Append((byte)0).ToArray(), DeviceClass.N6 },
        // 'L' at 16 needs "ELS" at 15..17, 35 bytes plus one.
        { LongHeader('L', "ELS").Take(35).Append((byte)0).ToArray(), DeviceClass.ELS },
        { LongHeader('L', "ALS").Take(35).Append((byte)0).ToArray(), DeviceClass.unknown },
    };

    [Theory]
    [MemberData(nameof(Replies))]
    public void IdentifyDeviceClassReadsTheHeaderKind(byte[] reply, DeviceClass expected)
    {
        var (dev, link) = Device(3, 0);
        link.Answer(reply);
        Assert.Equal(expected, dev.IdentifyDeviceClass(3));
        Assert.Equal(new byte[] { 0x83, 0x00 }, link.Sent);
        Assert.Equal(0, link.Unread);
    }

    [Fact]
    public void DeviceTimeIsMillisecondsSince1990In6Bytes()
    {
        // 1990-01-01 to 2000-01-01: 10 years with 1992 and 1996 leap = 3652 days = 315532800000 ms; +500 ms = 0x49773871F4.
        var t = new S104(new DateTime(2000, 1, 1, 0, 0, 0, 500));
        Assert.Equal(new byte[] { 0xF4, 0x71, 0x38, 0x77, 0x49, 0x00 }, t.NBytes);

        var back = new S104 { NBytes = new byte[] { 0xF4, 0x71, 0x38, 0x77, 0x49, 0x00 } };
        Assert.Equal(new DateTime(2000, 1, 1, 0, 0, 0, 500), back.DateTime);
    }

    [Fact]
    public void RecordSearchPicksTheNearestAndTheBoundsOfATimeRange()
    {
        var recs = new MeasRecords();
        foreach (var ticks in new long[] { 100, 160, 220, 400 })
            recs.Add(new MeasRecord(1, new S104(ticks), MeasRecState.Valid, MeasValState.Valid, ticks / 10.0));
        // A null entry is put aside by the sort, not searched as the last record.
        recs.Add(null);
        recs.SortRecords();

        Assert.Equal(1, recs.IndexOf(new S104(140)));       // 20 from 160, 40 from 100
        Assert.Equal(0, recs.IndexOf(new S104(130)));       // tie goes to the earlier
        Assert.Equal(-1, recs.IndexOf(new S104(500), false));
        Assert.Equal(3, recs.IndexOf(new S104(500)));
        Assert.Equal(2, recs.FirstIndexFrom(new S104(161)));
        Assert.Equal(-1, recs.FirstIndexFrom(new S104(401)));
        Assert.Equal(1, recs.LastIndexUntil(new S104(219)));
        Assert.Equal(-1, recs.LastIndexUntil(new S104(99)));

        // Straight line between 10 at tick 100 and 16 at tick 160: 14 at tick 140.
        Assert.Equal(14.0, MeasRecords.Interpolate(new S104(140), 1, recs[0], recs[1]).GetVal(0), 9);
    }

    [Fact]
    public void Nordelix2HeadLinesHaveACaptionAndATextSlotEach()
    {
        // Ten headlines of two 51-byte slots (length byte, up to 50 chars): caption, then text.
        var prm = new DL.NORDELIX2.GeneralProgParams();
        prm.Data[102] = 1; prm.Data[103] = (byte)'C';
        prm.Data[153] = 1; prm.Data[154] = (byte)'T';
        var hl = prm.GetHeadLine(1);
        Assert.Equal(("C", "T"), (hl.Caption, hl.Text));
    }

    [Fact]
    public void NordelixFileKeepsItsAnnotations()
    {
        // An annotation saved with the data comes back when the file is opened.
        var saved = new Logger { DevClass = DeviceClass.iSens };
        saved.Storages.Evaluation.SaveAnnotations(new() { new() { Time = new S104(5000), Text = { [0] = "valve opened" } } });
        var stream = new MemoryStream();
        Assert.Equal(DL.IOUtils.ErrorCode.OK, saved.SaveToFile(new DL.IOUtils.File("a.nordelix", stream)).ErrorCode);

        var loaded = new Logger();
        var file = new DL.IOUtils.File("a.nordelix", new MemoryStream(stream.ToArray()));
        Assert.Equal(DL.IOUtils.ErrorCode.OK, loaded.LoadFromFile(file, new DL.IOUtils.LoadOptions()).ErrorCode);
        Assert.Equal("valve opened", Assert.Single(loaded.PrepareEvaluation().Annotations).Text[0]);
    }

    public static TheoryData<byte[], DL.IOUtils.ErrorCode, DeviceClass> Files => new()
    {
        // Main 7 is no file family: no device class, refused as a wrong type.
        { new byte[] { 7, 0, 8 }, DL.IOUtils.ErrorCode.WrongType, DeviceClass.unknown },
        // NORDELIX2 standard (2, 0), type 6 (Electro) is an ELS file, a class the app cannot load.
        { new byte[] { 2, 0, 6 }, DL.IOUtils.ErrorCode.WrongDevClass, DeviceClass.ELS },
    };

    [Theory]
    [MemberData(nameof(Files))]
    public void NordelixFileOfAnotherVersionOrKindIsRefused(byte[] content, DL.IOUtils.ErrorCode code, DeviceClass devClass)
    {
        var file = new DL.IOUtils.File("data.nordelix", new MemoryStream(content));
        var result = new Logger().LoadFromFile(file, new DL.IOUtils.LoadOptions());
        Assert.Equal(code, result.ErrorCode);
        Assert.Equal(devClass, file.Version.DevClass);
    }
}
