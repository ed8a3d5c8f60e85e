/*
 * Maps fixed-size byte blocks to typed properties for chapter records, pipe-section records,
 * earth-temperature rows, full protocol records and GPS positions. Four classes derive from
 * NORDELIX.Sys.DataStruct, which is sized in each constructor, and GpsPosition derives from
 * DeviceStruct. Each property reads or writes its field at a fixed byte offset, either through the
 * base Get/Set helpers or by indexing Data directly. Chapter converts to and from the evaluation
 * Chapter object, and an all-zero display block means that no display ranges are stored.
 * ProtocolData embeds eight 128-byte section blocks, which are copied in and out as
 * ProtocolSectionData.
 */
using System;

namespace NORDELIX.DL.NORDELIX3
{
  //*****************************************************************
  // Struct Chapter
  //
  // Kapitel
  //
  // Attribute
  //   Name               (W,128)   0
  //   ID                 (L)       256
  //   Origin             (B)       428
  //   Options            (B)       429
  //   Kind               (B)       430
  //   StepWidth          (B)       431
  //   (Reserved)
  //   From               (W)       404
  //   Until              (W)       412
  //   Interval           (W)       420
  //   StepCount          (L)       432
  //   XAxisFrom          (W)       260
  //   XAxisUntil         (W)       268
  //   YAxisStart         (D,9)     276
  //   YAxisEnd           (D,9)     284
  //   (Reserved)
  //******************************************************************/

  //! <summary>
  //! Kapitel
  //! </summary>
  public class Chapter : NORDELIX.Sys.DataStruct
  {
    //! <summary>
    //! (Konstruktor)
    //! </summary>
    public Chapter() : base(512)
    {
    }


    //! <summary>
    //! Bezeichnung
    //! </summary>
    public string Name
    {
      // Reads up to 128 UTF-16 code units, two bytes each from offset 0, and stops at the first
      // zero unit, so the name field spans bytes 0 to 255 and ends just before ID at 256.
      get
      {
        string res = "";

        for (int i = 0; i < 128; i++)
        {
          ushort c = GetUInt16(i * 2);

          if (c == 0)
            break;

          res += ((char) c).ToString();
        }
        return res;
      }
      // A name longer than 128 characters is cut to its first 128, and a null value throws at
      // value.Length.
      set
      {
        int num = Math.Min(128, value.Length);
        for (int i = 0; i < num; i++)
          SetUInt16(i * 2, value[i]);

        // The zero terminator is written only when there is room, so a 128-character name fills
        // the field without one and the getter stops at its 128-unit limit.
        if (num < 128)
          SetUInt16(num * 2, 0);

        // Clearing starts at num + 1 because unit num was zeroed just above; together they wipe
        // what is left of a longer earlier name, so writing "AB" over "ABCD" leaves no trailing
        // "CD".
        for (int i = num + 1; i < 128; i++)
          SetUInt16(i * 2, 0);
      }
    }

    //! <summary>
    //! Kennung
    //! </summary>
    public int ID
    {
      // Four bytes at 256 to 259, directly before the display block that starts at 260.
      get => GetInt32(256);
      set => SetInt32(256, value);
    }

    //! <summary>
    //! Herkunft
    //! </summary>
    public DL.Evaluation.Origin Origin
    {
      // Any nonzero byte reads as Calculated, while the setter writes only 0 or 1, so a stored 7
      // reads as Calculated and is written back as 1.
      get => Data[428] == 0 ? DL.Evaluation.Origin.Device : DL.Evaluation.Origin.Calculated;
      set => Data[428] = (byte) (value == DL.Evaluation.Origin.Device ? 0 : 1);
    }

    //! <summary>
    //! Optionen
    //! </summary>
    public byte Options
    {
      get => Data[429];
      set => Data[429] = value;
    }

    //! <summary>
    //! Art
    //! </summary>
    public DL.Evaluation.ChapterKind Kind
    {
      get
      {
        // Byte codes are 1 for Past and 2 for Current; 0 and every other value read as Range.
        switch (Data[430])
        {
          case 1: return NORDELIX.DL.Evaluation.ChapterKind.Past;
          case 2: return NORDELIX.DL.Evaluation.ChapterKind.Current;
          default: return NORDELIX.DL.Evaluation.ChapterKind.Range;
        }
      }
      set
      {
        // Range and any other enum value store 0, so an unknown byte that is read and written back
        // becomes 0.
        switch (value)
        {
          case NORDELIX.DL.Evaluation.ChapterKind.Past: Data[430] = 1; break;
          case NORDELIX.DL.Evaluation.ChapterKind.Current: Data[430] = 2; break;
          default: Data[430] = 0; break;
        }
      }
    }

    //! <summary>
    //! Schrittweite
    //! </summary>
    public byte StepWidth
    {
      get => Data[431];
      set => Data[431] = value;
    }

    //! <summary>
    //! Schrittanzahl
    //! </summary>
    public int StepCount
    {
      // Int32 at 432 to 435, after the four single-byte fields at 428 to 431.
      get => GetInt32(432);
      set => SetInt32(432, value);
    }

    //! <summary>
    //! Zeit von
    //! </summary>
    public NORDELIX.DL.S104 From
    {
      // From, Until and Interval take eight bytes each at 404, 412 and 420 and hold the raw Ticks
      // value; each getter rebuilds its object from that count.
      get => new NORDELIX.DL.S104(GetInt64(404));
      set => SetInt64(404, value.Ticks);
    }

    //! <summary>
    //! Zeit bis
    //! </summary>
    public NORDELIX.DL.S104 Until
    {
      get => new NORDELIX.DL.S104(GetInt64(412));
      set => SetInt64(412, value.Ticks);
    }

    //! <summary>
    //! Intervall
    //! </summary>
    public NORDELIX.DL.Interval Interval
    {
      get => new NORDELIX.DL.Interval(GetInt64(420));
      set => SetInt64(420, value.Ticks);
    }

    #region Anzeigebereiche

    /// <summary>
    /// X-Achse;Anfang
    /// </summary>
    public long XAxisFrom
    {
      // The X range is kept as raw tick counts at 260 to 267 and 268 to 275, and ConvertTo wraps
      // them back into S104 values.
      get => GetInt64(260);
      set => SetInt64(260, value);
    }

    /// <summary>
    /// X-Achse;Ende
    /// </summary>
    public long XAxisUntil
    {
      get => GetInt64(268);
      set => SetInt64(268, value);
    }

    /// <summary>
    /// Wert;Anfang;Wert
    /// </summary>
    public double GetYAxisStart(ChartAxis axis)
    {
      // Start and end values are interleaved in 16-byte pairs from 276, with the start at 276 + 16
      // * index and the end eight bytes later. An axis with numeric value 1 gives index 0 (start
      // 276, end 284), and value 2 gives index 1 (start 292, end 300).
      var index = (int) axis - 1;

      // Axis values below 1 or above 9 fall outside the nine slots and read as NaN.
      if (index < 0 || index > 8)
        return double.NaN;

      return GetDouble(276 + index * 2 * 8);
    }

    /// <summary>
    /// Wert;Anfang;Wert
    /// </summary>
    public void SetYAxisStart(ChartAxis axis, double value)
    {
      int index = (int) axis - 1;

      // A write for an out-of-range axis is dropped, which matches the NaN returned by the getter.
      if (index >= 0 && index <= 8)
        SetDouble(276 + index * 2 * 8, value);
    }

    /// <summary>
    /// Wert;Ende;Wert
    /// </summary>
    public double GetYAxisEnd(ChartAxis axis)
    {
      var index = (int) axis - 1;

      if (index < 0 || index > 8)
        return double.NaN;

      // Uses the same pairing as the start getter, shifted by eight bytes, so index 0 ends at 284
      // to 291.
      return GetDouble(284 + index * 2 * 8);
    }

    /// <summary>
    /// Wert;Ende
    /// </summary>
    public void SetYAxisEnd(ChartAxis axis, double value)
    {
      int index = (int) axis - 1;

      if (index >= 0 && index <= 8)
        SetDouble(284 + index * 2 * 8, value);
    }

    #endregion


    //! <summary>
    //! Aus Kapitel kopieren
    //! </summary>
    public void ConvertFrom(NORDELIX.DL.Evaluation.Chapter chapter)
    {
      // Copies identity and time fields. Options, StepWidth and StepCount are not written here and
      // keep whatever bytes the block already held.
      Name = chapter.Name;
      ID = chapter.ID.Number;
      Origin = chapter.ID.Origin;
      Kind = chapter.Kind;
      From = chapter.From;
      Until = chapter.Until;
      Interval = chapter.Interval;

      // Clears the whole display block from 260 to 403 first, so that ranges missing in the source
      // stay zero and ConvertTo can detect "no display ranges" from an all-zero block.
      for (int i = 260; i < 404; i++)
        Data[i] = 0;

      // A tick count of zero or less is not stored, and the field stays at the zero written above.
      if (chapter.DisplayRanges.From.Ticks > 0)
        XAxisFrom = chapter.DisplayRanges.From.Ticks;

      if (chapter.DisplayRanges.Until.Ticks > 0)
        XAxisUntil = chapter.DisplayRanges.Until.Ticks;

      // Maps four axes: Left to Left1, Left2 to Left2, Right to Right1 and Right2 to Right2. Each
      // non-empty range writes its start/end pair, and empty ones stay zero.
      DL.Evaluation.DisplayValueRange range =
        chapter.DisplayRanges.GetValueRange(DL.Evaluation.DisplayYAxis.Left);

      if (!range.IsEmpty)
      {
        SetYAxisStart(ChartAxis.Left1, range.Start);
        SetYAxisEnd(ChartAxis.Left1, range.End);
      }

      range = chapter.DisplayRanges.GetValueRange(DL.Evaluation.DisplayYAxis.Left2);

      if (!range.IsEmpty)
      {
        SetYAxisStart(ChartAxis.Left2, range.Start);
        SetYAxisEnd(ChartAxis.Left2, range.End);
      }

      range = chapter.DisplayRanges.GetValueRange(DL.Evaluation.DisplayYAxis.Right);

      if (!range.IsEmpty)
      {
        SetYAxisStart(ChartAxis.Right1, range.Start);
        SetYAxisEnd(ChartAxis.Right1, range.End);
      }

      range = chapter.DisplayRanges.GetValueRange(DL.Evaluation.DisplayYAxis.Right2);

      if (!range.IsEmpty)
      {
        SetYAxisStart(ChartAxis.Right2, range.Start);
        SetYAxisEnd(ChartAxis.Right2, range.End);
      }
    }

    //! <summary>
    //! In Kapitel kopieren
    //! </summary>
    public DL.Evaluation.Chapter ConvertTo(DL.Evaluation.Chapter chapter)
    {
      // A null argument creates a new chapter; otherwise the given object is filled and returned,
      // so a caller can reuse an instance.
      if (chapter == null)
        chapter = new DL.Evaluation.Chapter();

      chapter.Name = Name;
      chapter.ID.Number = ID;
      chapter.ID.Origin = Origin;
      chapter.Kind = Kind;
      chapter.From = From;
      chapter.Until = Until;
      chapter.Interval = Interval;

      // Checks bytes 260 to 403 one by one, and a single nonzero byte anywhere is enough to treat
      // the ranges as present.
      bool zero = true;
      for (int i = 260; i < 404; i++)
        zero = zero && Data[i] == 0;

      if (zero)
      {
        // An all-zero block means ConvertFrom stored no ranges, so the target's ranges are reset
        // instead of being set to zero ticks and zero values.
        chapter.DisplayRanges.Reset();
      }
      else
      {
        // Once any range is present, the X range and all four Y pairs are passed on as stored,
        // including axes that were left at zero.
        chapter.DisplayRanges.From = new NORDELIX.DL.S104(XAxisFrom);
        chapter.DisplayRanges.Until = new NORDELIX.DL.S104(XAxisUntil);

        chapter.DisplayRanges.UpdateValueRange(DL.Evaluation.DisplayYAxis.Left,
          GetYAxisStart(ChartAxis.Left1), GetYAxisEnd(ChartAxis.Left1));
        chapter.DisplayRanges.UpdateValueRange(DL.Evaluation.DisplayYAxis.Left2,
          GetYAxisStart(ChartAxis.Left2), GetYAxisEnd(ChartAxis.Left2));
        chapter.DisplayRanges.UpdateValueRange(DL.Evaluation.DisplayYAxis.Right,
          GetYAxisStart(ChartAxis.Right1), GetYAxisEnd(ChartAxis.Right1));
        chapter.DisplayRanges.UpdateValueRange(DL.Evaluation.DisplayYAxis.Right2,
          GetYAxisStart(ChartAxis.Right2), GetYAxisEnd(ChartAxis.Right2));
      }

      return chapter;
    }


  } // struct Chapter




  //**************************************************************
  // Struct ProtocolSectionData
  //
  // Protokoll: Rohrdaten
  //
  // Attribute
  //  (Art)              (B)        0	// Art (Zonen-/Rohrart)
  //  (Schachttyp)       (B)        1 // Schachttyp
  //  (Optionen)         (W)        2	// Zonenoptionen(Wasseraustritt,Partikelkorr.)
  //  (Spezialwert)      (D)        8	// Spezialwert (Schachtöffnung)
  //  (Material)         (L)       16	// Material, Leitungs- oder Schachtmaterial
  //  (SDR)              (D)       24	// SDR-Wert
  //  (Sensor)           (L)       32	// (SMub1-)Sensor-Nummer
  //  (Startwert)        (D)       40	// Startwert (Druck)
  //  (Endwert)          (D)       48	// Endwert (Druck)
  //  let
  //    Laenge           (D)       56
  //    INDEX            (D,9)     56    // Abmessungen;Index;Länge
  //
  //    Durchmesser1     (D)       64
  //    DurchmesserOben  (D)       64
  //    Aussendurchmesser(D)       64
  //    Breite           (D)       64
  //    INDEX            (D,9)     64    // Abmessungen;Index;Durchmesser 1
  //
  //    Durchmesser2     (D)       72
  //    DurchmesserUnten (D)       72
  //    Innendurchmesser (D)       72
  //    Hoehe            (D)       72
  //    INDEX            (D,9)     72    // Abmessungen;Index;Durchmesser 2
  //
  //    Nennweite        (Dnn,NW)  80
  //    INDEX            (D,9)     80    // Abmessungen;Index;Nennweite
  //
  //    Wanddicke        (D)       88
  //    INDEX            (D,9)     88    // Abmessungen;Index;Wanddicke
  //
  //    Winkel           (D)       96
  //    INDEX            (D,9)     96    // Abmessungen;Index;Haltung
  //
  //    Oberflaeche      (D)       104
  //    INDEX            (D,9)     104   // Abmessungen;Index;Fläche
  //
  //    Volumen          (D)       112
  //    INDEX            (D,9)     112   // Abmessungen;Index;Volumen
  //
  //******************************************************************/
  //
  //! <summary>
  //! Protokoll:Rohrdaten
  //! </summary>
  public class ProtocolSectionData : NORDELIX.Sys.DataStruct
  {
    //! <summary>
    //! (Konstruktor)
    //! </summary>
    public ProtocolSectionData() : base(128)
    {
    }

    //! <summary>
    //! Art
    //! </summary>
    public byte Art
    {
      // Art is at byte 0, Schachttyp at 1 and Optionen at 2 to 3; bytes 4 to 7 are not read by any
      // property here.
      get => Data[0];
      set => Data[0] = value;
    }

    //! <summary>
    //! Schachttyp
    //! </summary>
    public byte Schachttyp
    {
      get => Data[1];
      set => Data[1] = value;
    }

    //! <summary>
    //! Optionen
    //! </summary>
    public ushort Optionen
    {
      get => GetUInt16(2);
      set => SetUInt16(2, value);
    }

    //! <summary>
    //! Spezialwert
    //! </summary>
    public double Spezialwert
    {
      // Doubles sit at 8, 24, 40 and 48, with Int32 fields at 16 and 32 between them, so bytes 20
      // to 23 and 36 to 39 are unused by these properties.
      get => GetDouble(8);
      set => SetDouble(8, value);
    }

    //! <summary>
    //! Material
    //! </summary>
    public int Material
    {
      get => GetInt32(16);
      set => SetInt32(16, value);
    }

    //! <summary>
    //! SDR
    //! </summary>
    public double SDR
    {
      get => GetDouble(24);
      set => SetDouble(24, value);
    }

    //! <summary>
    //! Sensor
    //! </summary>
    public int Sensor
    {
      get => GetInt32(32);
      set => SetInt32(32, value);
    }

    //! <summary>
    //! Startwert
    //! </summary>
    public double Startwert
    {
      get => GetDouble(40);
      set => SetDouble(40, value);
    }

    //! <summary>
    //! Endwert
    //! </summary>
    public double Endwert
    {
      get => GetDouble(48);
      set => SetDouble(48, value);
    }

    /// <summary>
    /// Wert;Index;Wert
    /// </summary>
    public double GetAbmessung(int index)
    {
      // Holds nine eight-byte dimension slots from 56, so index 8 ends at 127, the last byte of
      // the 128-byte record; any other index reads as NaN.
      if (index < 0 || index >= 9)
        return double.NaN;
      else
        return GetDouble(56 + index * 8);
    }

    /// <summary>
    /// Wert;Index;Wert
    /// </summary>
    public void SetAbmessung(int index, double value)
    {
      // A write with an index outside 0 to 8 is dropped.
      if (index >= 0 && index < 9)
        SetDouble(56 + index * 8, value);
    }

    /// <summary>
    /// The named dimensions are aliases for slot indices. Slot 1 is shared by Durchmesser1,
    /// DurchmesserOben, Aussendurchmesser and Breite, and slot 2 by the next four, so setting
    /// Breite changes Durchmesser1. Slot 8 has no name and is reachable only by index.
    /// </summary>
    public double Laenge
    {
      get => GetAbmessung(0);
      set => SetAbmessung(0, value);
    }

    public double Durchmesser1
    {
      get => GetAbmessung(1);
      set => SetAbmessung(1, value);
    }

    public double DurchmesserOben
    {
      get => GetAbmessung(1);
      set => SetAbmessung(1, value);
    }

    public double Aussendurchmesser
    {
      get => GetAbmessung(1);
      set => SetAbmessung(1, value);
    }

    public double Breite
    {
      get => GetAbmessung(1);
      set => SetAbmessung(1, value);
    }

    public double Durchmesser2
    {
      get => GetAbmessung(2);
      set => SetAbmessung(2, value);
    }

    public double DurchmesserUnten
    {
      get => GetAbmessung(2);
      set => SetAbmessung(2, value);
    }

    public double Innendurchmesser
    {
      get => GetAbmessung(2);
      set => SetAbmessung(2, value);
    }

    public double Hoehe
    {
      get => GetAbmessung(2);
      set => SetAbmessung(2, value);
    }

    /// <summary>
    /// Slots 3 to 7 have one name each; Volumen at index 7 occupies 112 to 119.
    /// </summary>
    public double Nennweite
    {
      get => GetAbmessung(3);
      set => SetAbmessung(3, value);
    }

    public double Wanddicke
    {
      get => GetAbmessung(4);
      set => SetAbmessung(4, value);
    }

    public double Winkel
    {
      get => GetAbmessung(5);
      set => SetAbmessung(5, value);
    }

    public double Oberflaeche
    {
      get => GetAbmessung(6);
      set => SetAbmessung(6, value);
    }

    public double Volumen
    {
      get => GetAbmessung(7);
      set => SetAbmessung(7, value);
    }
  } // Struct ProtocolSectionData




  //**************************************************************
  // Struct ProtocolEarthTemperature
  //
  // Protokoll:Erdtemperaturreihen
  //
  // Attribute
  //  Abschnitt           (L)       0  // Abschnitt-Kennung
  //    Origin            (L)       0
  //    ID                (L)       4
  //  Leitungsabschnitt   (L)       8
  //  Zaehler             (L)       12
  //  Sensor              (L)       16
  //  Wert1               (D)       20
  //  Wert2               (D)       28
  //
  //******************************************************************
  //
  //! <summary>
  //! Protokoll:Erdtemperaturreihen
  //! </summary>
  public class ProtocolEarthTemperature : NORDELIX.Sys.DataStruct
  {
    #region Konstruktor(en)

    //! <summary>
    //! (Konstruktor)
    //! </summary>
    public ProtocolEarthTemperature() : base(36)
    {
      // Starts with an empty section ID, zero counters and NaN values, so a value never set can be
      // told apart from a measured 0.0.
      Abschnitt    = NORDELIX.DL.Evaluation.ID.EmptyID;
      Leitung      = 0;
      Nummer  = 0;
      Sensor       = 0;
      Wert1        = double.NaN;
      Wert2        = double.NaN;
    }

    #endregion Konstruktor(en)


    #region Properties

    //! <summary>
    //! Abschnitt-Kennung
    //! </summary>
    public NORDELIX.DL.Evaluation.ID Abschnitt
    {
      get
      {
        // The section ID takes two Int32 words: the origin flag at 0, where zero means Device and
        // any other value Calculated, and the number at 4.
        return new NORDELIX.DL.Evaluation.ID()
        {
          Origin = GetInt32(0) == 0 ? DL.Evaluation.Origin.Device : DL.Evaluation.Origin.Calculated,
          Number = GetInt32(4)
        };
      }

      set
      {
        // Origin is written only as 0 or 1.
        SetInt32(0, value.Origin == DL.Evaluation.Origin.Device ? 0 : 1);
        SetInt32(4, value.Number);
      }
    }

    //! <summary>
    //! Leitungsabschnitt
    //! </summary>
    public int Leitung
    {
      get => GetInt32(8);
      set => SetInt32(8, value);
    }

    //! <summary>
    //! Zähler
    //! </summary>
    public int Nummer
    {
      get => GetInt32(12);
      set => SetInt32(12, value);
    }

    //! <summary>
    //! Sensor 
    //! </summary>
    public int Sensor
    {
      get => GetInt32(16);
      set => SetInt32(16, value);
    }

    //! <summary>
    //! Messwert 1
    //! </summary>
    public double Wert1
    {
      // Wert1 at 20 to 27 and Wert2 at 28 to 35 fill the 36-byte record exactly.
      get => GetDouble(20);
      set => SetDouble(20, value);
    }

    //! <summary>
    //! Messwert 2
    //! </summary>
    public double Wert2
    {
      get => GetDouble(28);
      set => SetDouble(28, value);
    }

    #endregion Properties
  } // Struct ProtocolEarthTemperature






  //**************************************************************
  // Struct ProtocolData
  //
  // Protokolldaten
  //
  // Attribute
  //   ID                  (L)        40  // Rohr-Kennung
  //   Origin              (B)        44
  //    (Version)          (B)         0
  //   Typ                 (B)         1
  //   (Verfahren)         (B)         2
  //   (Pruefart)          (B)         3
  //   Optionen            (L)         4
  //  (Sensor1)            (B)         8
  //  (Sensor2)            (B)         9
  //  (Sensor3)            (B)        10
  //  (Sensor4)            (B)        11
  //    Abschnittanzahl    (B)        12
  //    Vorbewertung       (B)        13
  //    Hauptbewertung     (B)        14
  //    Detailbewertung    (B)        15
  //  Datum               (W,B,B)    16
  //    Hauptruhezeit      (L)        20
  //    Vorpruefzeit       (L)        24
  //    Hauptpruefzeit     (L)        28
  //    Latitude           (L)        32
  //    Longitude          (L)        36
  //    Vorruhezeit        (L)        60  // Verfahrenszeiten
  //    Faktor1            (L)        48
  //    Faktor2            (L)        52
  //    Faktor3            (L)        56
  //    Startwert1         (D)       128
  //    Endwert1           (D)       136
  //    Differenzwert1     (D)       144
  //    Phasenbeginn       (D)       320
  //    Phasenende         (D)       328
  //    Phasenstrich       (B)       448
  //  Textliste            (1280)    544
  //  Pruefdruck           (D,4)    1824
  //  Zusatzwert           (D,4)    1856
  //  ZulaessigeAenderung  (D,4)    1888
  //  Spezial              (DS)     1920
  //  Abschnitt            (DPS,8)  2048
  //******************************************************************/
  //

  //! <summary>
  //! Protokolldaten
  //! </summary>
  public class ProtocolData : NORDELIX.Sys.DataStruct
  {
    #region Konstruktor(en)

    //! <summary>
    //! (Konstruktor)
    //! </summary>
    public ProtocolData() : base(512 * 6)
    {
      // Init runs after base construction, so the default values are in place before any field is
      // read.
      Init();
    }

    #endregion Konstruktor(en)


    #region Methoden

    //! <summary>
    //! Zurücksetzen
    //! </summary>
    public override void Reset()
    {
      // Init runs after base.Reset, so a reset record ends with the same defaults as a new one.
      base.Reset();
      Init();
    }

    // Initialisiert den Datenblock
    private void Init()
    {
      // Sets ID to -1, the four times to -1 (stored as uint.MaxValue) and both coordinates to
      // uint.MaxValue, and gives all eight phases NaN values and Sys.Core.NullTime.
      ID              = -1;
      Origin          = DL.Evaluation.Origin.Device;
      Version         = 0;
      Optionen        = 0x40;
      Vorruhezeit     = -1;
      Vorpruefzeit    = -1;
      Hauptruhezeit   = -1;
      Hauptpruefzeit  = -1;
      Latitude        = uint.MaxValue;
      Longitude       = uint.MaxValue;

      for (int i = 0; i < 8; i++)
      {
        SetStartwert(i, double.NaN);
        SetEndwert(i, double.NaN);
        SetDifferenzwert(i, double.NaN);
        SetPhasenbeginn(i, Sys.Core.NullTime);
        SetPhasenende(i, Sys.Core.NullTime);
      }
    }

    #endregion Methoden


    #region Properties

    //! <summary>
    //! Kennung
    //! </summary>
    public int ID
    {
      get => GetInt32(40);
      set => SetInt32(40, value);
    }

    //! <summary>
    //! Herkunft
    //! </summary>
    public DL.Evaluation.Origin Origin
    {
      get => Data[44] == 0 ? DL.Evaluation.Origin.Device : DL.Evaluation.Origin.Calculated;
      set => Data[44] = (byte) (value == DL.Evaluation.Origin.Device ? 0 : 1);
    }

    //! <summary>
    //! Versionsnummer
    //! </summary>
    public int Version
    {
      // Version, Sensor1 to Sensor4 and Abschnittanzahl are exposed as int but stored in one byte
      // each after passing through Sys.Core.RangeByte.
      get => Data[0];
      set => Data[0] = Sys.Core.RangeByte(value);
    }

    //! <summary>
    //! Typ-Nummer
    //! </summary>
    public NORDELIX.DORREVAN.TestType Typ
    {
      get => (NORDELIX.DORREVAN.TestType) Data[1];
      // The enum is cast to byte before RangeByte is applied, and the getter casts the raw byte
      // back to TestType.
      set => Data[1] = Sys.Core.RangeByte((byte) value);
    }

    //! <summary>
    //! Prüfverfahren
    //! </summary>
    public byte Verfahren
    {
      get => Data[2];
      set => Data[2] = value;
    }

    //! <summary>
    //! Prüfart
    //! </summary>
    public byte Pruefart
    {
      get => Data[3];
      set => Data[3] = value;
    }

    //! <summary>
    //! Optionen
    //! </summary>
    public uint Optionen
    {
      get => GetUInt32(4);
      set => SetUInt32(4, value);
    }

    // Gibt einen Optionswert zurück
    public bool GetOption(uint flag)
    {
      // Returns true when any bit of flag is set, so a flag of 0 always gives false. With Optionen
      // 0x40, GetOption(0x40) and GetOption(0x41) are true and GetOption(0x01) is false.
      return (Optionen & flag) != 0;
    }

    //! <summary>
    //! Erster Sensor
    //! </summary>
    public int Sensor1
    {
      get => Data[8];
      set => Data[8] = Sys.Core.RangeByte(value);
    }

    //! <summary>
    //! Zweiter Sensor
    //! </summary>
    public int Sensor2
    {
      get => Data[9];
      set => Data[9] = Sys.Core.RangeByte(value);
    }

    //! <summary>
    //! Dritter Sensor
    //! </summary>
    public int Sensor3
    {
      get => Data[10];
      set => Data[10] = Sys.Core.RangeByte(value);
    }

    //! <summary>
    //! Vierter Sensor
    //! </summary>
    public int Sensor4
    {
      get => Data[11];
      set => Data[11] = Sys.Core.RangeByte(value);
    }

    //! <summary>
    //! Anzahl Rohrabschnitte
    //! </summary>
    public int Abschnittanzahl
    {
      get => Data[12];
      set => Data[12] = Sys.Core.RangeByte(value);
    }

    //! <summary>
    //! Vorbewertung
    //! </summary>
    public byte Vorbewertung
    {
      get => Data[13];
      set => Data[13] = value;
    }

    //! <summary>
    //! Hauptbewertung
    //! </summary>
    public byte Hauptbewertung
    {
      get => Data[14];
      set => Data[14] = value;
    }

    //! <summary>
    //! Detailbewertung
    //! </summary>
    public byte Detailbewertung
    {
      get => Data[15];
      set => Data[15] = value;
    }

    //! <summary>
    //! Datum
    //! </summary>
    public System.DateTime Datum
    {
      // Year is two bytes at 16, month at 18 and day at 19. The setter keeps only these parts and
      // drops the time of day.
      get => Sys.Core.EncodeDate(GetUInt16(16), Data[18], Data[19]);
      set
      {
        SetUInt16(16, Sys.Core.RangeWord(value.Year));
        Data[18] = Sys.Core.RangeByte(value.Month);
        Data[19] = Sys.Core.RangeByte(value.Day);
      }
    }

    /// <summary>
    /// Dauer in Sekunden
    /// </summary>
    private int LongwordToSeconds(uint val)
    {
      // uint.MaxValue marks "no time" and maps to -1; any other value is cast to int.
      if (val != uint.MaxValue)
        return (int)val;

      return -1;
    }

    private uint SecondsToLongword(int seconds)
    {
      // Any negative number of seconds stores uint.MaxValue, so -5 reads back as -1, while 0 and
      // positive values are stored as given.
      if (seconds >= 0)
        return (uint)seconds;

      return uint.MaxValue;
    }

    //! <summary>
    //! Vorruhezeit
    //! </summary>
    public int Vorruhezeit
    {
      // The offsets do not follow the name order: Vorruhezeit is at 60, Hauptruhezeit at 20,
      // Vorpruefzeit at 24 and Hauptpruefzeit at 28.
      get => LongwordToSeconds(GetUInt32(60));
      set => SetUInt32(60, SecondsToLongword(value));
    }

    //! <summary>
    //! Vorprüfzeit
    //! </summary>
    public int Vorpruefzeit
    {
      get => LongwordToSeconds(GetUInt32(24));
      set => SetUInt32(24, SecondsToLongword(value));
    }

    //! <summary>
    //! Hauptruhezeit
    //! </summary>
    public int Hauptruhezeit
    {
      get => LongwordToSeconds(GetUInt32(20));
      set => SetUInt32(20, SecondsToLongword(value));
    }

    //! <summary>
    //! Hauptprüfzeit
    //! </summary>
    public int Hauptpruefzeit
    {
      get => LongwordToSeconds(GetUInt32(28));
      set => SetUInt32(28, SecondsToLongword(value));
    }

    //! <summary>
    //! Breitengrad
    //! </summary>
    public uint Latitude
    {
      // Raw unsigned coordinates, where uint.MaxValue is the unset value written by Init.
      get => GetUInt32(32);
      set => SetUInt32(32, value);
    }

    //! <summary>
    //! Längengrad
    //! </summary>
    public uint Longitude
    {
      get => GetUInt32(36);
      set => SetUInt32(36, value);
    }

    //! <summary>
    //! Faktor1
    //! </summary>
    public uint Faktor1
    {
      // Faktor1 to Faktor3 sit at 48, 52 and 56, just before Vorruhezeit at 60.
      get => GetUInt32(48);
      set => SetUInt32(48, value);
    }

    //! <summary>
    //! Faktor2
    //! </summary>
    public uint Faktor2
    {
      get => GetUInt32(52);
      set => SetUInt32(52, value);
    }

    //! <summary>
    //! Faktor3
    //! </summary>
    public uint Faktor3
    {
      get => GetUInt32(56);
      set => SetUInt32(56, value);
    }

    /// <summary>
    /// Start, end and difference values are interleaved per phase in 24-byte records from 128:
    /// start at 128 + 24 * index, end 8 bytes later and difference 16 bytes later. Phase 2 uses
    /// 176, 184 and 192, and phase 7 ends at 319.
    /// </summary>
    public double GetStartwert(int index)
    {
      if (index < 0 || index >= 8)
        return double.NaN;
      else
        return GetDouble(128 + index * 24);
    }

    public void SetStartwert(int index, double value)
    {
      if (index >= 0 && index < 8)
        SetDouble(128 + index * 24, value);
    }

    public double GetEndwert(int index)
    {
      if (index < 0 || index >= 8)
        return double.NaN;
      else
        return GetDouble(136 + index * 24);
    }

    public void SetEndwert(int index, double value)
    {
      if (index >= 0 && index < 8)
        SetDouble(136 + index * 24, value);
    }

    public double GetDifferenzwert(int index)
    {
      if (index < 0 || index >= 8)
        return double.NaN;
      else
        return GetDouble(144 + index * 24);
    }

    public void SetDifferenzwert(int index, double value)
    {
      if (index >= 0 && index < 8)
        SetDouble(144 + index * 24, value);
    }

    /// <summary>
    /// Phase times are stored as OLE Automation date doubles in 16-byte pairs from 320, with begin
    /// at 320 + 16 * index and end at 328 + 16 * index; phase 7 ends at 447. An out-of-range index
    /// returns Sys.Core.NullTime.
    /// </summary>
    public System.DateTime GetPhasenbeginn(int index)
    {
      if (index < 0 || index >= 8)
        return Sys.Core.NullTime;
      else
        return Sys.Core.OADateToDate(GetDouble(320 + index * 16));
    }

    /// <summary>
    /// A write with an index outside 0 to 7 is dropped.
    /// </summary>
    public void SetPhasenbeginn(int index, System.DateTime value)
    {
      if (index >= 0 && index < 8)
        SetDouble(320 + index * 16, Sys.Core.DateToOADate(value));
    }

    public System.DateTime GetPhasenende(int index)
    {
      if (index < 0 || index >= 8)
        return Sys.Core.NullTime;
      else
        return Sys.Core.OADateToDate(GetDouble(328 + index * 16));
    }

    public void SetPhasenende(int index, System.DateTime value)
    {
      if (index >= 0 && index < 8)
        SetDouble(328 + index * 16, Sys.Core.DateToOADate(value));
    }

    public bool GetPhasenstrich(int index)
    {
      // Each phase flag is bit 0 of a byte placed every 12 bytes from 448 (448, 460 and so on up
      // to 532); an out-of-range index reads false.
      return index >= 0 && index < 8 && (Data[448 + index * 12] & 1) > 0;
    }

    public void SetPhasenstrich(int index, bool value)
    {
      if (index >= 0 && index < 8)
      {
        // Sets or clears bit 0 alone and keeps the other seven bits of that byte.
        if (value)
          Data[448 + index * 12] |= 0x01;
        else
          Data[448 + index * 12] &= 0xFE;
      }
    }

    /// <summary>
    /// Textliste
    /// </summary>
    public System.Collections.Generic.List<string> HoleTextliste(int anzahl = -1)
    {
      // Splits bytes 544 to 1823 at zero bytes, widening each byte to a char. Every zero ends an
      // entry, so 'A','B',0,'C',0 followed by zeros yields "AB" and "C", then one "" for each
      // remaining zero byte.
      System.Collections.Generic.List<string> res = new System.Collections.Generic.List<string>();

      string txt = "";

      for (int i = 544; i < 544 + 1280; i++)
      {
        if (Data[i] == 0)
        {
          res.Add(txt);
          txt = "";
        }
        else
        {
          txt += ((char) Data[i]).ToString();

          // Adds a last entry that runs to the final byte without a terminator, which would
          // otherwise never be added.
          if (i == 544 + 1280 - 1)
            res.Add(txt);
        }
      }

      // With anzahl of 0 or more, the list is padded with "" or trimmed from the end to exactly
      // anzahl entries; the default -1 returns every entry, trailing empty ones included.
      if (anzahl >= 0)
      {
        while (res.Count < anzahl)
          res.Add("");

        while (res.Count > anzahl)
          res.RemoveAt(res.Count - 1);
      }

      return res;
    }

    /// <summary>
    /// Textliste
    /// </summary>
    public bool SetzeTextliste(System.Collections.Generic.List<string> texts)
    {
      // Starts from a fresh zeroed buffer, so earlier text is fully replaced and unused bytes end
      // up zero.
      byte[] data = new byte[1280];

      int index = 0;
      for (int i = 0; i < texts.Count; i++)
      {
        string txt = texts[i];

        for (int k = 0; k < txt.Length; k++)
        {
          // The cast keeps only the low byte of each char. Bytes past the block are dropped, but
          // index keeps counting, so it ends at the full length needed.
          if (index < 1280)
            data[index] = (byte) txt[k];

          index++;
        }

        // Each entry needs its length plus one terminator, so ["AB", "C"] uses 3 + 2 = 5 bytes.
        if (index < 1280)
          data[index] = 0;

        index++;
      }

      // The buffer is copied even when the texts did not fit, so the part that fits is stored and
      // the false result reports the overflow.
      Array.Copy(data, 0, Data, 544, 1280);
      // Returns true when all texts and terminators fit in 1280 bytes; an empty list writes an
      // all-zero block and returns true.
      return index <= 1280;
    }

    public double GetPruefdruck(int index)
    {
      // Three arrays of four doubles lie back to back: Pruefdruck at 1824 to 1855, Zusatzwert at
      // 1856 to 1887 and ZulaessigeAenderung at 1888 to 1919. An index outside 0 to 3 reads NaN
      // and writes are dropped.
      if (index < 0 || index >= 4)
        return double.NaN;
      else
        return GetDouble(1824 + index * 8);
    }

    public void SetPruefdruck(int index, double value)
    {
      if (index >= 0 && index < 4)
        SetDouble(1824 + index * 8, value);
    }

    public double GetZusatzwert(int index)
    {
      if (index < 0 || index >= 4)
        return double.NaN;
      else
        return GetDouble(1856 + index * 8);
    }

    public void SetZusatzwert(int index, double value)
    {
      if (index >= 0 && index < 4)
        SetDouble(1856 + index * 8, value);
    }

    public double GetZulaessigeAenderung(int index)
    {
      if (index < 0 || index >= 4)
        return double.NaN;
      else
        return GetDouble(1888 + index * 8);
    }

    public void SetZulaessigeAenderung(int index, double value)
    {
      if (index >= 0 && index < 4)
        SetDouble(1888 + index * 8, value);
    }

    public NORDELIX.Sys.DataStruct Special
    {
      get
      {
        // Returns a copy of bytes 1920 to 2047, so changes to the returned struct reach this
        // record only when assigned back.
        NORDELIX.Sys.DataStruct xres = new NORDELIX.Sys.DataStruct(128);
        Array.Copy(Data, 1920, xres.Data, 0, 128);
        return xres;
      }

      set
      {
        // A null or empty value is ignored. At most 128 bytes are copied, and a shorter value
        // leaves the rest of the special block unchanged.
        if (value != null && value.Size > 0)
        {
          int size = Math.Min(value.Size, 128);
          Array.Copy(value.Data, 0, Data, 1920, size);
        }
      }
    }

    public ProtocolSectionData GetAbschnitt(int index)
    {
      // Always returns a new record; for an index outside 0 to 7 it comes back without any bytes
      // copied, never as null.
      ProtocolSectionData res = new ProtocolSectionData();

      // Section index lives at 2048 + 128 * index, so section 7 ends at 3071, the last byte of the
      // 512 * 6 block.
      if (index >= 0 && index < 8)
        Array.Copy(Data, 2048 + index * 128, res.Data, 0, 128);

      return res;
    }

    public void SetAbschnitt(int index, ProtocolSectionData pipe)
    {
      // A null section or an index outside 0 to 7 is ignored. Otherwise all 128 bytes are copied,
      // so later changes to pipe do not affect this record.
      if (pipe != null && (index >= 0 && index < 8))
        Array.Copy(pipe.Data, 0, Data, 2048 + index * 128, 128);
    }

    #endregion Properties
  } // Struct ProtocolData



 //*****************************************************************
  // Struct GPSPosition
  //
  // GPS-Daten
  //
  // Aufbau
  //
  //   Adresse
  //   Time            (B, 6)       0    // Zeit
  //   Latitude        (L)          6    // Latitude
  //   Longitude       (L)         10    // Longitude
  //   RecIndex        (L)         14    // Satzindex
  //
  //******************************************************************/

  /// <summary>
  /// GPS-Daten
  /// </summary>
  public class GpsPosition : DeviceStruct
  {
    //! <summary>
    //! (Konstruktor)
    //! </summary>
    public GpsPosition() : base(18)
    {
      // RecIndex starts at -1, not 0, so a position that was never given a record index can be
      // recognised.
      RecIndex = -1;
    }


    public NORDELIX.DL.S104 Time
    {
      // Time takes six bytes at 0 to 5 and passes through GetNTime and SetNTime as the NBytes of
      // an S104.
      get => new NORDELIX.DL.S104() { NBytes = GetNTime(0) };
      set => SetNTime(0, value.NBytes);
    }

    public uint Latitude
    {
      // Latitude is at 6 to 9, Longitude at 10 to 13 and RecIndex at 14 to 17, filling the 18-byte
      // record.
      get => GetUInt32(6);
      set => SetUInt32(6, value);
    }

    public uint Longitude
    {
      get => GetUInt32(10);
      set => SetUInt32(10, value);
    }


    public int RecIndex
    {
      get => GetInt32(14);
      set => SetInt32(14, value);
    }

    public NORDELIX.DL.GlobalPosition Position
    {
      // Carries only the time and coordinates; RecIndex is not included, so assigning Position
      // leaves RecIndex unchanged.
      get => new NORDELIX.DL.GlobalPosition()
      {
        Time = Time,
        Latitude = Latitude,
        Longitude = Longitude
      };

      set
      {
        Time = value.Time;
        Latitude = value.Latitude;
        Longitude = value.Longitude;
      }
    }

  } // Struct GPSPosition
}
