using System;
using System.Collections.Generic;
using NORDELIX.DL;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DL.Specialization;
using NORDELIX.Params;
using NORDELIX.DORREVAN.Base;
using static NORDELIX.Sys.Text;
using Variation = NORDELIX.DORREVAN.Base.Variation;

namespace NORDELIX.DORREVAN.G469
{
  public class Protocol : NORDELIX.DORREVAN.Base.Protocol
  {
    /// <summary>
    /// Hands the shared record and the device to the base class. Every accessor below reads and
    /// writes the data field, and the calculations read measurements through device. Nothing in the
    /// slots is initialised here; they keep whatever the record already holds until Init or a
    /// ConvertFrom_* call fills them.
    /// </summary>
    public Protocol(NORDELIX.DORREVAN.Base.Data data, NORDELIX.DORREVAN.Base.Device device)
      : base(data, device)
    {
    }

    #region Specials for G469

    /// <summary>
    /// Sensor slot 0 holds a sensor number, not a list position. ParamFunc translates it with
    /// IndexOfNumber and NumberOfIndex. Every pressure preset and limit in this class is converted
    /// into this sensor's unit, so changing the number changes the meaning of the stored pressures.
    /// </summary>
    private int Drucksensor
    {
      get { return data.Sensor[0]; }
      set { data.Sensor[0] = value; }
    }

    /// <summary>
    /// Sensor slot 1 is the single temperature sensor. It feeds the strength test start and end
    /// temperatures and the tightness test start and end temperatures. Section temperatures use
    /// each section's own sensor instead.
    /// </summary>
    private int Temperatursensor
    {
      get { return data.Sensor[1]; }
      set { data.Sensor[1] = value; }
    }

    /// <summary>
    /// Sensor slot 2 counts as present only when greater than 0 in Luftdruckwert. With no sensor
    /// there, the manually entered air pressure of entry 2005 is used.
    /// </summary>
    private int Luftdrucksensor
    {
      get { return data.Sensor[2]; }
      set { data.Sensor[2] = value; }
    }

    /// <summary>
    /// Sensor slot 3 is read only by AktualisiereAblassvolumen, which skips the calculation unless
    /// the number is greater than 0. Only the NORDELIX3 format stores it; the RLBK conversions
    /// leave it untouched.
    /// </summary>
    private int Volumensensor
    {
      get { return data.Sensor[3]; }
      set { data.Sensor[3] = value; }
    }

    /// <summary>
    /// Flag 0 tells whether pressure readings are absolute. When it is false, Absolutdruckwert adds
    /// the air pressure to the gauge reading. The air pressure entries 10029, 10030 and 10039 are
    /// hidden when it is true.
    /// </summary>
    public bool IstAbsolutdruck
    {
      get { return data.Flags[0]; }
      set { data.Flags[0] = value; }
    }

    /// <summary>
    /// Flag 1 makes AktualisiereUmweltdruckaenderung use the volume-weighted mean section
    /// temperatures instead of the outside temperature. It also makes
    /// AktualisiereGemesseneDichtheitsdruckaenderung work in bar instead of mbar.
    /// </summary>
    public bool MitErdtemperatur
    {
      get { return data.Flags[1]; }
      set { data.Flags[1] = value; }
    }

    /// <summary>
    /// Flag 2 is carried through the RLBK4 option bit 64, the NORDELIX3 bit 8192 and entry 2022. No
    /// calculation in this class reads it.
    /// </summary>
    private bool IstMindestpruefzeit
    {
      get { return data.Flags[2]; }
      set { data.Flags[2] = value; }
    }

    /// <summary>
    /// Flag 3 is stored inverted in both external formats. RLBK4 option 32 and NORDELIX3 bit 4096
    /// are set when the result is not to be shown.
    /// </summary>
    private bool ErgebnisAnzeigen
    {
      get { return data.Flags[3]; }
      set { data.Flags[3] = value; }
    }

    /// <summary>
    /// Flag 4 is cleared by SuchePhasen and set again only if an extension phase is found. While it
    /// is true, the tightness start values (pressure, outside temperature, section temperatures and
    /// air pressure) are read at the Verlaengerung mark instead of Dichtheitstestbeginn.
    /// </summary>
    public bool MitVerlaengerung
    {
      get { return data.Flags[4]; }
      set { data.Flags[4] = value; }
    }

    /// <summary>
    /// Zeitmarken slots 0 to 8 follow the Phasenindex constants. Each slot holds the start of its
    /// phase, so the end of one phase is read from the next slot.
    /// </summary>
    private DateTime Druckaufbau
    {
      get { return data.Zeitmarken[0].DateTime; }
      set { data.Zeitmarken[0].DateTime = value; }
    }

    /// <summary>
    /// Slot 1, set from the first rest phase when the rule has a strength test. SuchePhasen also
    /// resets it to the measurement start before searching.
    /// </summary>
    private DateTime Festigkeitsruhephase
    {
      get { return data.Zeitmarken[1].DateTime; }
      set { data.Zeitmarken[1].DateTime = value; }
    }

    /// <summary>
    /// Slot 2 is the start of the strength test. It bounds the min/max search and the temperature
    /// readings of that stage, and it is compared against Festigkeitstestende for the too-short
    /// check.
    /// </summary>
    public DateTime Festigkeitstestbeginn
    {
      get { return data.Zeitmarken[2].DateTime; }
      set { data.Zeitmarken[2].DateTime = value; }
    }

    /// <summary>
    /// Slot 3 is also Phasenindex.Druckabsenkung. The strength test therefore ends where the
    /// pressure lowering phase begins.
    /// </summary>
    public DateTime Festigkeitstestende
    {
      get { return data.Zeitmarken[3].DateTime; }
      set { data.Zeitmarken[3].DateTime = value; }
    }

    /// <summary>
    /// Slot 4 is the rest before the tightness test. AktualisiereDichheitsruhedruckwert reads the
    /// rest pressure at this time.
    /// </summary>
    private DateTime Ruhephase
    {
      get { return data.Zeitmarken[4].DateTime; }
      set { data.Zeitmarken[4].DateTime = value; }
    }

    /// <summary>
    /// Slot 5 is only used for rule 469. The drain test runs from here to Dichtheitstestbeginn.
    /// </summary>
    private DateTime Ablasstestbeginn
    {
      get { return data.Zeitmarken[5].DateTime; }
      set { data.Zeitmarken[5].DateTime = value; }
    }

    /// <summary>
    /// Slot 6 marks the end of the drain test and the start of the tightness test. The drain
    /// pressures and volume are read at this time as their end values.
    /// </summary>
    public DateTime Dichtheitstestbeginn
    {
      get { return data.Zeitmarken[6].DateTime; }
      set { data.Zeitmarken[6].DateTime = value; }
    }

    /// <summary>
    /// Slot 7 becomes the effective tightness start when MitVerlaengerung is set. SuchePhasen
    /// copies the Druckablass time into it when no extension phase was found.
    /// </summary>
    public DateTime Verlaengerung
    {
      get { return data.Zeitmarken[7].DateTime; }
      set { data.Zeitmarken[7].DateTime = value; }
    }

    /// <summary>
    /// Slot 8 is also Phasenindex.Druckablass. It is the end point for every tightness-stage
    /// reading and for the duration check in ErmittleDichtheitsbewertung.
    /// </summary>
    public DateTime Dichtheitstestende
    {
      get { return data.Zeitmarken[8].DateTime; }
      set { data.Zeitmarken[8].DateTime = value; }
    }

    /// <summary>
    /// Pruefungen[0] holds the strength-stage rest preset. Pruefungen[1] holds the strength test,
    /// [2] the drain test, [3] the rest before tightness and [4] the tightness test. Vorgabe.Dauer
    /// is in seconds, as the hhh:mm:ss display and values such as 5 * 60 show.
    /// </summary>
    private int Festigkeitsruhezeit
    {
      get { return data.Pruefungen[0].Vorgabe.Dauer; }
      set { data.Pruefungen[0].Vorgabe.Dauer = value; }
    }

    /// <summary>
    /// Only the NORDELIX3 evaluation row 1 fills this value. No calculation here derives it.
    /// </summary>
    private double Festigkeitsruhedruck
    {
      get { return data.Pruefungen[0].Vorgabe.Druck; }
      set { data.Pruefungen[0].Vorgabe.Druck = value; }
    }

    /// <summary>
    /// Strength test duration in seconds. AktualisiereFestigkeitspruefzeit overwrites it for rules
    /// 472 and 473, and ErmittleFestigkeitsbewertung compares the measured span against it.
    /// </summary>
    private int Festigkeitspruefzeit
    {
      get { return data.Pruefungen[1].Vorgabe.Dauer; }
      set { data.Pruefungen[1].Vorgabe.Dauer = value; }
    }

    /// <summary>
    /// This preset is in the pressure sensor's unit. ErmittleFestigkeitsbewertung flags ausserhalb
    /// when the pressure at the strength start is below it.
    /// </summary>
    private double Festigkeitspruefdruck
    {
      get { return data.Pruefungen[1].Vorgabe.Druck; }
      set { data.Pruefungen[1].Vorgabe.Druck = value; }
    }

    /// <summary>
    /// In min/max mode this holds the earlier of the two extremes returned by ErmittleExtremwerte,
    /// which is not necessarily the minimum. Otherwise it holds the pressure at the strength start.
    /// </summary>
    private double Festigkeitsminimaldruck
    {
      get { return data.Pruefungen[1].Wert[0].Beginn; }
      set { data.Pruefungen[1].Wert[0].Beginn = value; }
    }

    /// <summary>
    /// The counterpart of the value above. It is the later extreme in min/max mode, or otherwise
    /// the pressure at the strength end.
    /// </summary>
    private double Festigkeitsmaximaldruck
    {
      get { return data.Pruefungen[1].Wert[0].Ende; }
      set { data.Pruefungen[1].Wert[0].Ende = value; }
    }

    /// <summary>
    /// Computed as Festigkeitsmaximaldruck minus Festigkeitsminimaldruck. In min/max mode that is
    /// later extreme minus earlier extreme, so a falling pressure gives a negative value.
    /// </summary>
    private double GemesseneFestigkeitsdruckaenderung
    {
      get { return data.Pruefungen[1].Wert[0].Aenderung; }
      set { data.Pruefungen[1].Wert[0].Aenderung = value; }
    }

    /// <summary>
    /// Compared by absolute value with the measured change in ErmittleFestigkeitsbewertung, so the
    /// sign of either value does not matter there.
    /// </summary>
    private double ZulaessigeFestigkeitsdruckaenderung
    {
      get { return data.Pruefungen[1].Wert[0].Zulaessig; }
      set { data.Pruefungen[1].Wert[0].Zulaessig = value; }
    }

    /// <summary>
    /// Strength temperatures sit in Wert[1] of the same test. They are read only at the start and
    /// end time marks and are not subtracted.
    /// </summary>
    private double Festigkeitsstarttemperatur
    {
      get { return data.Pruefungen[1].Wert[1].Beginn; }
      set { data.Pruefungen[1].Wert[1].Beginn = value; }
    }

    private double Festigkeitsendtemperatur
    {
      get { return data.Pruefungen[1].Wert[1].Ende; }
      set { data.Pruefungen[1].Wert[1].Ende = value; }
    }

    /// <summary>
    /// Bewertung flags are stored as an int in the record and combined with |. Each Ermittle*
    /// method rebuilds them from Bewertung.leer.
    /// </summary>
    private Bewertung Festigkeitstestbewertung
    {
      get { return (Bewertung)data.Pruefungen[1].Bewertung; }
      set { data.Pruefungen[1].Bewertung = (int)value; }
    }

    /// <summary>
    /// Drain pressures are read at Ablasstestbeginn and at Dichtheitstestbeginn, in the sensor
    /// unit. Display entries convert them to mbar.
    /// </summary>
    private double Ablassstartdruck
    {
      get { return data.Pruefungen[2].Wert[0].Beginn; }
      set { data.Pruefungen[2].Wert[0].Beginn = value; }
    }

    private double Ablassenddruck
    {
      get { return data.Pruefungen[2].Wert[0].Ende; }
      set { data.Pruefungen[2].Wert[0].Ende = value; }
    }

    private double GemesseneAblassdruckaenderung
    {
      get { return data.Pruefungen[2].Wert[0].Aenderung; }
      set { data.Pruefungen[2].Wert[0].Aenderung = value; }
    }

    /// <summary>
    /// Set to NaN by both RLBK imports, which carry no volume. NORDELIX3 stores it as Zusatzwert 0.
    /// </summary>
    private double GemessenesAblassvolumen
    {
      get { return data.Pruefungen[2].Wert[1].Aenderung; }
      set { data.Pruefungen[2].Wert[1].Aenderung = value; }
    }

    /// <summary>
    /// Tightness rest duration in seconds. AktualisiereDichheitsruhezeit overwrites it for rules
    /// 470 to 474.
    /// </summary>
    private int Dichtheitsruhezeit
    {
      get { return data.Pruefungen[3].Vorgabe.Dauer; }
      set { data.Pruefungen[3].Vorgabe.Dauer = value; }
    }

    /// <summary>
    /// This is the pressure read at the Ruhephase mark. It shares Pruefungen[3] with the rest time
    /// preset.
    /// </summary>
    private double Dichtheitsruhedruckwert
    {
      get { return data.Pruefungen[3].Vorgabe.Druck; }
      set { data.Pruefungen[3].Vorgabe.Druck = value; }
    }

    /// <summary>
    /// Tightness test duration in seconds. It is derived from the total volume for several rules in
    /// AktualisiereDichheitspruefzeit.
    /// </summary>
    private int Dichtheitspruefzeit
    {
      get { return data.Pruefungen[4].Vorgabe.Dauer; }
      set { data.Pruefungen[4].Vorgabe.Dauer = value; }
    }

    /// <summary>
    /// Tightness preset pressure in the pressure sensor's unit. It is converted from 3 or 3.5 bar
    /// for rules 470 to 474.
    /// </summary>
    private double Dichtheitspruefdruck
    {
      get { return data.Pruefungen[4].Vorgabe.Druck; }
      set { data.Pruefungen[4].Vorgabe.Druck = value; }
    }

    /// <summary>
    /// Start of the tightness stage, in the sensor unit. It is read at Verlaengerung when an
    /// extension is present; in min/max mode it is the earlier extreme.
    /// </summary>
    private double Dichtheitsstartdruck
    {
      get { return data.Pruefungen[4].Wert[0].Beginn; }
      set { data.Pruefungen[4].Wert[0].Beginn = value; }
    }

    private double Dichtheitsenddruck
    {
      get { return data.Pruefungen[4].Wert[0].Ende; }
      set { data.Pruefungen[4].Wert[0].Ende = value; }
    }

    /// <summary>
    /// Kept in the pressure sensor's unit in both modes. In the precision mode it is computed from
    /// absolute pressures and converted back to that unit.
    /// </summary>
    private double GemesseneDichtheitsdruckaenderung
    {
      get { return data.Pruefungen[4].Wert[0].Aenderung; }
      set { data.Pruefungen[4].Wert[0].Aenderung = value; }
    }

    /// <summary>
    /// Tightness limit in the sensor unit. Entries 2023 and 10033 show it directly; entries 2024
    /// and 10036 show it converted to mbar.
    /// </summary>
    private double ZulaessigeDichtheitsdruckaenderung
    {
      get { return data.Pruefungen[4].Wert[0].Zulaessig; }
      set { data.Pruefungen[4].Wert[0].Zulaessig = value; }
    }

    private double Dichtheitsstarttemperatur
    {
      get { return data.Pruefungen[4].Wert[1].Beginn; }
      set { data.Pruefungen[4].Wert[1].Beginn = value; }
    }

    private double Dichtheitsendtemperatur
    {
      get { return data.Pruefungen[4].Wert[1].Ende; }
      set { data.Pruefungen[4].Wert[1].Ende = value; }
    }

    /// <summary>
    /// End temperature minus start temperature of the tightness stage. It is scaled by the
    /// Verlegeart 2 share in Dichtheitstemperaturaenderungsanteil.
    /// </summary>
    private double Dichtheitstemperaturaenderung
    {
      get { return data.Pruefungen[4].Wert[1].Aenderung; }
      set { data.Pruefungen[4].Wert[1].Aenderung = value; }
    }

    private Bewertung Dichtheitstestbewertung
    {
      get { return (Bewertung)data.Pruefungen[4].Bewertung; }
      set { data.Pruefungen[4].Bewertung = (int)value; }
    }

    /// <summary>
    /// Zusatzwert 0 and 1 hold the temperature-caused and the corrected pressure change. Both are
    /// stored in the pressure sensor's unit and shown in mbar through DruckwertInMbar.
    /// </summary>
    private double UmweltbedingteDruckaenderung
    {
      get { return data.Zusatzwert[0]; }
      set { data.Zusatzwert[0] = value; }
    }

    private double TatsaechlicheDruckaenderung
    {
      get { return data.Zusatzwert[1]; }
      set { data.Zusatzwert[1] = value; }
    }

    /// <summary>
    /// Air pressure in mbar. It is reset to 1013.25 on RLBK imports and whenever
    /// AktualisierePruefungsvorgaben finds it not positive.
    /// </summary>
    private double AtmosphaerischerDruck
    {
      get { return data.Zusatzwert[2]; }
      set { data.Zusatzwert[2] = value; }
    }

    /// <summary>
    /// Entered as a percentage through entry 2012. RLBK2 stores it in tenths: 12.5 is written as
    /// 125.
    /// </summary>
    private double FreiliegendVonHand
    {
      get { return data.Zusatzwert[3]; }
      set { data.Zusatzwert[3] = value; }
    }

    #region Specialization DORREVAN K2

    /// <summary>
    /// Init picks the RLBK3 variation for device class N7 and RLBK2 otherwise. Both give a
    /// single-section layout through Abschnittmodus. The rule code is decoded before anything that
    /// depends on it.
    /// </summary>
    public override void ConvertFrom_RLBK2(RLBK2 spec)
    {
      Init(spec.DevClass == DeviceClass.N7 ? Variation.RLBK3 : Variation.RLBK2);
      data.Typ = TestType.G469;

      // When bit 0x04 of the options byte is set, the upper four bits hold a rule index from 0 to
      // 7. Example: 0x25 has 0x04 set, and (0x25 & 0xf0) >> 4 = 2 selects 469; its bit 0x01 also
      // marks absolute pressure. Indices 8 to 15 fall back to 468.
      byte b = spec.G469_Options;
      if ((b & 0x04) > 0)
      {
        b &= 0xf0;
        b >>= 4;
        switch (b)
        {
          case 0:
            data.Vorschrift = 468;
            break;
          case 1:
            data.Vorschrift = 467;
            break;
          case 2:
            data.Vorschrift = 469;
            break;
          case 3:
            data.Vorschrift = 470;
            break;
          case 4:
            data.Vorschrift = 471;
            break;
          case 5:
            data.Vorschrift = 472;
            break;
          case 6:
            data.Vorschrift = 473;
            break;
          case 7:
            data.Vorschrift = 474;
            break;
          default:
            data.Vorschrift = 468;
            break;
        }
      }
      else
      {
        // Without bit 0x04 only bit 0x02 is used: set gives 468, clear gives 469. ConvertTo_RLBK2
        // always sets 0x04 and sets 0x02 for every rule but 469, so both readers recover the same
        // rule.
        data.Vorschrift = (b & 0x02) > 0 ? 468 : 469;
      }

      // A fresh section is filled only with the fields whose bit in G469_ValidFlag is set; the
      // others keep the defaults of a new Pipe.Data. Nennweite, Durchmesser, Wanddicke and
      // RohrFrei arrive in tenths, while Laenge, Pruefdruck and ZulDeltaP arrive in hundredths.
      // Example: G469_Laenge 1250 becomes 12.5.
      var section = new Section(new Pipe.Data()) { Benutzt = true };
      b = spec.G469_ValidFlag;
      if ((b & 0x01) > 0)
      {
        section.Nennweite = ((double)spec.G469_Nennweite) / 10;
      }

      if ((b & 0x02) > 0)
      {
        section.Durchmesser = ((double)spec.G469_Durchmesser) / 10;
      }

      if ((b & 0x04) > 0)
      {
        section.Wanddicke = ((double)spec.G469_Wanddicke) / 10;
      }

      if ((b & 0x08) > 0)
      {
        section.Laenge = ((double)spec.G469_Laenge) / 100;
      }

      if ((b & 0x10) > 0)
      {
        // The RLBK2 layout carries only tightness presets. Strength presets and evaluation values
        // stay as Init left them.
        Dichtheitspruefdruck = ((double)spec.G469_Pruefdruck) / 100;
      }

      if ((b & 0x20) > 0)
      {
        ZulaessigeDichtheitsdruckaenderung = ((double)spec.G469_ZulDeltaP) / 100;
      }

      if ((b & 0x40) > 0)
      {
        FreiliegendVonHand = ((double)spec.G469_RohrFrei) / 10;
      }

      // The date is taken only when bit 0x80 is set. Otherwise data.Datum keeps its previous
      // value.
      if ((b & 0x80) > 0)
      {
        data.Datum = spec.G469_Datum;
      }

      // Only section 0 is filled, matching the single section this format holds.
      data.Abschnittdaten[0].CopyFrom(section.Data);

      Drucksensor = spec.G469_SensorP;
      // The options byte is read again from spec because b was overwritten while decoding the
      // rule.
      IstAbsolutdruck = (spec.G469_Options & 0x01) > 0;
      Temperatursensor = spec.G469_SensorT;
      AtmosphaerischerDruck = 1013.25;
      GemessenesAblassvolumen = double.NaN;

      // The text block is a run of NUL-separated strings. Each NUL moves b to the next text, and
      // bytes after the third text are dropped. Example: 'A','B',0,'C',0,0,'D' gives "AB" and "C";
      // 'D' is lost because b is 3 by then, and the third text stays null.
      b = 0;
      string[] texts = new string[3];
      byte[] chars = spec.G469_Text;
      var length = chars.Length;
      for (int i = 0; i < length; i++)
      {
        if (chars[i] == 0)
        {
          b++;
        }
        else if (b < 3)
        {
          // Each byte becomes the char with the same code, so only codes 0 to 255 occur. Appending
          // to a null slot yields a new string, so a text with no bytes stays null.
          texts[b] += ((char)chars[i]).ToString();
        }
      }

      data.Texte.Auftraggeber = texts[0];
      data.Texte.Pruefobjekt = texts[1];
      data.Texte.Projektleitung = texts[2];

      // Runs after the rule, presets and section are set, because the AddPages* methods consult
      // the rule code through MitFestigkeitstest and IstPraezisionsverfahren.
      FillPages();
    }

    /// <summary>
    /// Returns false when an exception occurs or the texts do not fit. In both cases spec keeps
    /// whatever was written before that point.
    /// </summary>
    public override bool ConvertTo_RLBK2(RLBK2 spec)
    {
      try
      {
        spec.Variante = NORDELIX.DL.Specialization.Variation.RLBK2;
        spec.SubTyp = TestTypeRLBK2.G469;

        byte b = 0;

        // A rule outside 467 to 474 leaves b at 0, which ConvertFrom_RLBK2 reads back as 468.
        switch (data.Vorschrift)
        {
          case 468:
            b = 0;
            break;
          case 467:
            b = 1;
            break;
          case 469:
            b = 2;
            break;
          case 470:
            b = 3;
            break;
          case 471:
            b = 4;
            break;
          case 472:
            b = 5;
            break;
          case 473:
            b = 6;
            break;
          case 474:
            b = 7;
            break;
        }
        // Example: rule 472 is index 5, shifted to 0x50. A gauge sensor adds nothing; 472 is not
        // 469, so 0x02 is added to give 0x52, and bit 0x04 then gives 0x56.
        b <<= 4;

        if (IstAbsolutdruck)
        {
          b |= 0x01;
        }
        if (data.Vorschrift != 469)
        {
          b |= 0x02;
        }
        b |= 0x04;

        spec.G469_Options = b;
        spec.G469_SensorP = Drucksensor;
        spec.G469_SensorT = Temperatursensor;

        // b is reused as the validity byte. Each field below sets its bit only when written with a
        // positive value.
        b = 0;
        // Only section 0 is written, as this layout holds a single section.
        var section = new Section(data.Abschnittdaten[0]);

        spec.G469_Nennweite = 0;
        // Each value is stored as a rounded scaled integer, and its field is 0 when the value is
        // not positive. Example: a diameter of 114.3 becomes 1143 with bit 0x02 set. A clear bit
        // makes ConvertFrom_RLBK2 keep the section default.
        if (NORDELIX.Sys.Core.IsPositiveFloat(section.Nennweite))
        {
          b |= 0x01;
          spec.G469_Nennweite = (ushort)Math.Round(section.Nennweite * 10);
        }

        spec.G469_Durchmesser = 0;
        if (NORDELIX.Sys.Core.IsPositiveFloat(section.Durchmesser))
        {
          b |= 0x02;
          spec.G469_Durchmesser = (ushort)Math.Round(section.Durchmesser * 10);
        }

        spec.G469_Wanddicke = 0;
        if (NORDELIX.Sys.Core.IsPositiveFloat(section.Wanddicke))
        {
          b |= 0x04;
          spec.G469_Wanddicke = (ushort)Math.Round(section.Wanddicke * 10);
        }

        spec.G469_Laenge = 0;
        if (NORDELIX.Sys.Core.IsPositiveFloat(section.Laenge))
        {
          b |= 0x08;
          spec.G469_Laenge = (ushort)Math.Round(section.Laenge * 100);
        }

        // Pressure and limit are scaled by 100, so 3.5 becomes 350. Only the tightness values are
        // written; this layout has no strength fields.
        spec.G469_Pruefdruck = 0;
        if (NORDELIX.Sys.Core.IsPositiveFloat(Dichtheitspruefdruck))
        {
          b |= 0x10;
          spec.G469_Pruefdruck = (ushort)Math.Round(Dichtheitspruefdruck * 100);
        }

        spec.G469_ZulDeltaP = 0;
        if (NORDELIX.Sys.Core.IsPositiveFloat(ZulaessigeDichtheitsdruckaenderung))
        {
          b |= 0x20;
          spec.G469_ZulDeltaP = (ushort)Math.Round(ZulaessigeDichtheitsdruckaenderung * 100);
        }

        spec.G469_RohrFrei = 0;
        if (NORDELIX.Sys.Core.IsPositiveFloat(FreiliegendVonHand))
        {
          b |= 0x40;
          spec.G469_RohrFrei = (ushort)Math.Round(FreiliegendVonHand * 10);
        }

        // The date is always written, but its validity bit is set only when it is not earlier than
        // S104.BaseDateTime.
        spec.G469_Datum = data.Datum;
        if (data.Datum.CompareTo(S104.BaseDateTime) >= 0)
        {
          b |= 0x80;
        }

        spec.G469_ValidFlag = b;

        // The three texts are packed NUL-terminated into 222 bytes. index keeps counting past the
        // end so that overflow can be reported. Example: lengths 100, 80 and 50 need 233 bytes, so
        // the truncated block is still stored but the method returns false.
        int index = 0;
        string[] texts = new string[] { data.Texte.Auftraggeber, data.Texte.Pruefobjekt, data.Texte.Projektleitung };
        byte[] chars = new byte[222];
        var length = chars.Length;
        for (int i = 0; i < texts.Length; i++)
        {
          for (int j = 0; j < texts[i].Length; j++)
          {
            if (index < length)
            {
              // Convert.ToByte throws for a char above 255, and the catch turns that into a false
              // result.
              chars[index] = Convert.ToByte(texts[i][j]);
            }
            index++;
          }
          if (index < length)
          {
            chars[index] = 0;
          }
          index++;
        }
        spec.G469_Text = chars;

        // True only when every text and its terminator fit, so index at most 222.
        return index <= length;
      }
      catch
      {
      }
      return false;
    }

    /// <summary>
    /// Builds the two RLBK2 pages: general entries, and test parameters limited to the
    /// single-section geometry and tightness presets. Entry 2024 replaces 2023 for rule 469. Both
    /// edit the same limit; 2024 works in mbar, 2023 in the sensor unit.
    /// </summary>
    protected override void AddPagesRLBK2()
    {
      ParamPage page;

      page = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein, true, ""));

      AddToPage(page, 1001);
      AddToPage(page, 1002);
      AddToPage(page, 1005);
      AddToPage(page, 1003);

      page = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter, true, ""));

      AddToPage(page, 2002);
      AddToPage(page, 2003);
      AddToPage(page, 2006);
      AddToPage(page, 2008);
      AddToPage(page, 2009);
      AddToPage(page, 2010);
      AddToPage(page, 2011);
      AddToPage(page, 2012);
      AddToPage(page, 2019);
      AddToPage(page, IstPraezisionsverfahren ? 2024 : 2023);
    }
    #endregion


    #region Specialization DORREVAN K4

    /// <summary>
    /// RLBK4 Verfahren codes 35 to 41 cover rules 468, 467 and 470 to 474 in that order, and code
    /// 51 is 469. Example: 37 becomes 470. Any other code falls back to 468, which ConvertTo_RLBK4
    /// writes back as 35.
    /// </summary>
    public override void ConvertFrom_RLBK4(RLBK4 spec)
    {
      Init(Variation.RLBK4);
      data.Typ = TestType.G469;

      switch (spec.Verfahren)
      {
        case 35:
          data.Vorschrift = 468;
          break;
        case 36:
          data.Vorschrift = 467;
          break;
        case 37:
          data.Vorschrift = 470;
          break;
        case 38:
          data.Vorschrift = 471;
          break;
        case 39:
          data.Vorschrift = 472;
          break;
        case 40:
          data.Vorschrift = 473;
          break;
        case 41:
          data.Vorschrift = 474;
          break;
        case 51:
          data.Vorschrift = 469;
          break;
        default:
          data.Vorschrift = 468;
          break;
      }
      // Pruefart is copied unchanged. ConvertTo_RLBK4 writes it back as a byte.
      data.Pruefart = spec.Pruefart;

      Drucksensor = spec.Sensor1;
      Temperatursensor = spec.Sensor2;
      Luftdrucksensor = spec.Sensor3;
      // Option 1 is absolute pressure, option 32 an inverted result display and option 64 the
      // minimum test time. ConvertTo_RLBK4 writes the same three options.
      IstAbsolutdruck = spec.GetOption(1);
      ErgebnisAnzeigen = !spec.GetOption(32);
      IstMindestpruefzeit = spec.GetOption(64);

      // The rule was decoded above, so MitFestigkeitstest is already valid here. For a strength
      // rule the main fields carry the strength presets and the G469_* fields carry the tightness
      // presets; for other rules the main fields carry tightness and the strength presets are
      // cleared to 0 and NaN.
      if (MitFestigkeitstest)
      {
        Festigkeitsruhezeit = Core.LongwordToSeconds(spec.Beruhigungszeit);
        Festigkeitspruefzeit = Core.LongwordToSeconds(spec.Pruefzeit);
        Festigkeitspruefdruck = Core.LongwordToDouble(spec.Pruefdruck);
        ZulaessigeFestigkeitsdruckaenderung = Core.LongwordToDouble(spec.ZulAenderung);

        Dichtheitsruhezeit = Core.LongwordToSeconds(spec.G469_Ruhezeit2);
        Dichtheitspruefzeit = Core.LongwordToSeconds(spec.G469_Pruefzeit2);
        Dichtheitspruefdruck = Core.LongwordToDouble(spec.Zusatzwert);
        ZulaessigeDichtheitsdruckaenderung = Core.LongwordToDouble(spec.G469_ZulAenderung2);
      }
      else
      {
        Festigkeitsruhezeit = 0;
        Festigkeitspruefzeit = 0;
        Festigkeitspruefdruck = double.NaN;
        ZulaessigeFestigkeitsdruckaenderung = double.NaN;

        Dichtheitsruhezeit = Core.LongwordToSeconds(spec.Beruhigungszeit);
        Dichtheitspruefzeit = Core.LongwordToSeconds(spec.Pruefzeit);
        Dichtheitspruefdruck = Core.LongwordToDouble(spec.Pruefdruck);
        ZulaessigeDichtheitsdruckaenderung = Core.LongwordToDouble(spec.ZulAenderung);
      }

      // RLBK4 carries no air pressure or drain volume, so the default pressure and NaN are set
      // here.
      AtmosphaerischerDruck = 1013.25;
      GemessenesAblassvolumen = double.NaN;

      // Eight sections are converted whether or not they are used; Benutzt comes from the
      // converted section data.
      for (int i = 0; i < 8; i++)
      {
        var section = new Section(data.Abschnittdaten[i]);
        section.ConvertFrom(spec.GetAbschnitt(i));
        data.Abschnittdaten[i].CopyFrom(section.Data);
      }

      // Texts come last, then FillPages, which needs the rule set above.
      ConvertFrom_RLBK4_Texts(spec);
      FillPages();
    }

    /// <summary>
    /// Reset clears spec first, so fields not written below do not keep older values. The result of
    /// the text conversion decides the return value, and an exception gives false.
    /// </summary>
    public override bool ConvertTo_RLBK4(RLBK4 spec)
    {
      try
      {
        spec.Reset();
        spec.Variante = NORDELIX.DL.Specialization.Variation.RLBK4;
        spec.Typ = TestTypeRLBK4.G469;

        // This mapping mirrors ConvertFrom_RLBK4. An unknown rule is written as 35, which reads
        // back as 468.
        switch (data.Vorschrift)
        {
          case 468:
            spec.Verfahren = 35;
            break;
          case 467:
            spec.Verfahren = 36;
            break;
          case 470:
            spec.Verfahren = 37;
            break;
          case 471:
            spec.Verfahren = 38;
            break;
          case 472:
            spec.Verfahren = 39;
            break;
          case 473:
            spec.Verfahren = 40;
            break;
          case 474:
            spec.Verfahren = 41;
            break;
          case 469:
            spec.Verfahren = 51;
            break;
          default:
            spec.Verfahren = 35;
            break;
        }
        spec.Pruefart = (byte)data.Pruefart;

        spec.Sensor1 = Drucksensor;
        spec.Sensor2 = Temperatursensor;
        spec.Sensor3 = Luftdrucksensor;
        spec.SetOption(1, IstAbsolutdruck);
        spec.SetOption(32, !ErgebnisAnzeigen);
        spec.SetOption(64, IstMindestpruefzeit);

        // The same split as in ConvertFrom_RLBK4: a strength rule puts its strength presets in the
        // main fields and its tightness presets in the G469_* fields.
        if (MitFestigkeitstest)
        {
          spec.Beruhigungszeit = Core.SecondsToLongword(Festigkeitsruhezeit);
          spec.Pruefzeit = Core.SecondsToLongword(Festigkeitspruefzeit);
          spec.Pruefdruck = Core.DoubleToLongword(Festigkeitspruefdruck);
          spec.ZulAenderung = Core.DoubleToLongword(ZulaessigeFestigkeitsdruckaenderung);

          spec.G469_Ruhezeit2 = Core.SecondsToLongword(Dichtheitsruhezeit);
          spec.G469_Pruefzeit2 = Core.SecondsToLongword(Dichtheitspruefzeit);
          spec.Zusatzwert = Core.DoubleToLongword(Dichtheitspruefdruck);
          spec.G469_ZulAenderung2 = Core.DoubleToLongword(ZulaessigeDichtheitsdruckaenderung);
        }
        else
        {
          spec.Beruhigungszeit = Core.SecondsToLongword(Dichtheitsruhezeit);
          spec.Pruefzeit = Core.SecondsToLongword(Dichtheitspruefzeit);
          spec.Pruefdruck = Core.DoubleToLongword(Dichtheitspruefdruck);
          spec.ZulAenderung = Core.DoubleToLongword(ZulaessigeDichtheitsdruckaenderung);
        }

        // Anzahl counts used sections, and Gesamtvolumen sums their volumes. An invalid volume
        // counts as 0 and negative ones are clamped to 0. Example: used sections with 1.2, NaN and
        // -0.3 give a count of 3 and a volume of 1.2.
        spec.Anzahl = 0;
        double v = 0;
        for (int i = 0; i < 8; i++)
        {
          var section = spec.GetAbschnitt(i);
          var test = new Section(data.Abschnittdaten[i]);
          test.ConvertTo(section);
          spec.SetAbschnitt(i, section);

          if (test.Benutzt)
          {
            spec.Anzahl++;
            v += Math.Max(0, NORDELIX.Sys.Core.Validate(test.Volumen, 0));
          }
        }
        spec.Gesamtvolumen = Core.DoubleToLongword(v);

        return ConvertTo_RLBK4_Texts(TexteFuerRLBK4, spec);
      }
      catch
      {
      }
      return false;
    }

    /// <summary>
    /// Strength entries 2013 to 2018 are added only for strength rules. The sections page replaces
    /// the single-section geometry used by RLBK2.
    /// </summary>
    protected override void AddPagesRLBK4()
    {
      ParamPage page;

      page = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein, true, ""));

      AddToPage(page, 1005);
      AddToPage(page, 1002);
      AddToPage(page, 1004);
      AddToPage(page, 1003);
      AddToPage(page, 1006);
      AddToPage(page, 1009);
      AddToPage(page, 1007);
      AddToPage(page, 1008);
      AddToPage(page, 1010);
      AddToPage(page, 1011);
      AddToPage(page, 1012);
      AddToPage(page, 1013);

      page = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter, true, ""));

      AddToPage(page, 2002);
      AddToPage(page, 2003);
      AddToPage(page, 2004);
      AddToPage(page, 2006);
      if (MitFestigkeitstest)
      {
        AddToPage(page, 2013);
        AddToPage(page, 2014);
        AddToPage(page, 2015);
        AddToPage(page, 2016);
        AddToPage(page, 2017);
        AddToPage(page, 2018);
      }
      AddToPage(page, 2019);
      AddToPage(page, 2020);
      AddToPage(page, 2021);
      AddToPage(page, 2022);
      AddToPage(page, IstPraezisionsverfahren ? 2024 : 2023);
      AddToPage(page, 2025);

      page = AddSectionsPage();
      AddToPage(page, 3011);
      AddToPage(page, 3012);
    }
    #endregion

    #region Specialization NORDELIX3

    /// <summary>
    /// No Init call here; the variation comes from the record version. Version 2 or later becomes
    /// RLBK4 and older records become Auswertung. The common fields are read before the rule.
    /// </summary>
    public override void ConvertFrom_NORDELIX3(ProtocolData spec)
    {
      int i;

      data.Variante = spec.Version >= 2 ? Variation.RLBK4 : Variation.Auswertung;
      data.Typ = TestType.G469;

      ConvertFrom_NORDELIX3_Common(spec);

      // Verfahren 0 to 7 uses the same order as the RLBK2 rule index. Example: 3 becomes 470, and
      // unknown values become 468.
      switch (spec.Verfahren)
      {
        case 0:
          data.Vorschrift = 468;
          break;
        case 1:
          data.Vorschrift = 467;
          break;
        case 2:
          data.Vorschrift = 469;
          break;
        case 3:
          data.Vorschrift = 470;
          break;
        case 4:
          data.Vorschrift = 471;
          break;
        case 5:
          data.Vorschrift = 472;
          break;
        case 6:
          data.Vorschrift = 473;
          break;
        case 7:
          data.Vorschrift = 474;
          break;
        default:
          data.Vorschrift = 468;
          break;
      }

      // Option bits in this record: 1 = absolute pressure, 32 = ground temperature, 4096 = result
      // hidden (inverted), 8192 = minimum test time, 16384 = extension. ConvertTo_NORDELIX3 writes
      // the same bits.
      IstAbsolutdruck = (spec.Optionen & 1u) != 0;
      MitErdtemperatur = (spec.Optionen & 32u) != 0;
      ErgebnisAnzeigen = (spec.Optionen & 4096u) == 0;
      IstMindestpruefzeit = (spec.Optionen & 8192u) != 0;
      MitVerlaengerung = (spec.Optionen & 16384u) != 0;

      // This is the only format that stores all four sensor numbers, including the volume sensor.
      Drucksensor = spec.Sensor1;
      Temperatursensor = spec.Sensor2;
      Luftdrucksensor = spec.Sensor3;
      Volumensensor = spec.Sensor4;

      // In this record the strength values are the "Vor" fields with index 1, and the tightness
      // values are the "Haupt" fields with index 0.
      Festigkeitsruhezeit = spec.Vorruhezeit;
      Festigkeitspruefzeit = spec.Vorpruefzeit;
      Festigkeitstestbewertung = (Bewertung)spec.Vorbewertung;
      Festigkeitspruefdruck = spec.GetPruefdruck(1);
      ZulaessigeFestigkeitsdruckaenderung = spec.GetZulaessigeAenderung(1);

      Dichtheitsruhezeit = spec.Hauptruhezeit;
      Dichtheitspruefzeit = spec.Hauptpruefzeit;
      Dichtheitstestbewertung = (Bewertung)spec.Hauptbewertung;
      Dichtheitspruefdruck = spec.GetPruefdruck(0);
      ZulaessigeDichtheitsdruckaenderung = spec.GetZulaessigeAenderung(0);

      // Zusatzwert 0 is the drain volume and 1 is the air pressure. ConvertTo_NORDELIX3 writes
      // them in the same order.
      GemessenesAblassvolumen = spec.GetZusatzwert(0);
      AtmosphaerischerDruck = spec.GetZusatzwert(1);

      for (i = 0; i < 8; i++)
      {
        var section = new Section(data.Abschnittdaten[i]);
        section.ConvertFrom(spec.GetAbschnitt(i));
        data.Abschnittdaten[i].CopyFrom(section.Data);
      }

      // Evaluation rows are read only for evaluations. Row 0 holds the corrected change, and rows
      // 1 to 6 hold the rest pressures, strength pressures, strength temperatures, tightness
      // pressures, tightness temperatures and drain pressures. The start value of row 0 is not
      // read back, because Dichtheitstemperaturaenderungsanteil recomputes it.
      if (IstAuswertung)
      {
        UmweltbedingteDruckaenderung = spec.GetEndwert(0);
        TatsaechlicheDruckaenderung = spec.GetDifferenzwert(0);

        Festigkeitsruhedruck = spec.GetStartwert(1);
        Dichtheitsruhedruckwert = spec.GetEndwert(1);

        Festigkeitsminimaldruck = spec.GetStartwert(2);
        Festigkeitsmaximaldruck = spec.GetEndwert(2);
        GemesseneFestigkeitsdruckaenderung = spec.GetDifferenzwert(2);

        Festigkeitsstarttemperatur = spec.GetStartwert(3);
        Festigkeitsendtemperatur = spec.GetEndwert(3);

        Dichtheitsstartdruck = spec.GetStartwert(4);
        Dichtheitsenddruck = spec.GetEndwert(4);
        GemesseneDichtheitsdruckaenderung = spec.GetDifferenzwert(4);

        Dichtheitsstarttemperatur = spec.GetStartwert(5);
        Dichtheitsendtemperatur = spec.GetEndwert(5);
        Dichtheitstemperaturaenderung = spec.GetDifferenzwert(5);

        Ablassstartdruck = spec.GetStartwert(6);
        Ablassenddruck = spec.GetEndwert(6);
        GemesseneAblassdruckaenderung = spec.GetDifferenzwert(6);

        // Record phase 1 is the strength rest, 3 the strength test, 4 the rest, 5 the drain test
        // and 6 the tightness test. Slot 0 is not read from the record.
        Festigkeitsruhephase = spec.GetPhasenbeginn(1);
        Festigkeitstestbeginn = spec.GetPhasenbeginn(3);
        Festigkeitstestende = spec.GetPhasenende(3);
        Ruhephase = spec.GetPhasenbeginn(4);
        Ablasstestbeginn = spec.GetPhasenbeginn(5);
        // With an extension under rules 473/474, the tightness test begins where record phase 5
        // begins and the extension at phase 6. Otherwise phase 6 is the tightness test. This
        // mirrors the phase 5/6 writing in ConvertTo_NORDELIX3.
        Dichtheitstestbeginn = VerlaengerungMoeglich && MitVerlaengerung ? spec.GetPhasenbeginn(5) : spec.GetPhasenbeginn(6);
        // Phase 6 always supplies the extension mark and the tightness end, whether or not an
        // extension exists.
        Verlaengerung = spec.GetPhasenbeginn(6);
        Dichtheitstestende = spec.GetPhasenende(6);

        // Phase lines are converted after every time mark is set.
        ConvertFrom_NORDELIX3_PhaseLines(spec);
      }
      // Pages are rebuilt at the end, also when the record is not an evaluation.
      FillPages();
    }

    /// <summary>
    /// Only proceeds when ConvertTo_NORDELIX3_Common succeeds. A failure there or an exception
    /// gives false, possibly with spec partly written.
    /// </summary>
    public override bool ConvertTo_NORDELIX3(ProtocolData spec)
    {
      try
      {
        if (ConvertTo_NORDELIX3_Common(spec))
        {
          // This mirrors the Verfahren mapping of ConvertFrom_NORDELIX3, with unknown rules
          // written as 0.
          switch (data.Vorschrift)
          {
            case 468:
              spec.Verfahren = 0;
              break;
            case 467:
              spec.Verfahren = 1;
              break;
            case 469:
              spec.Verfahren = 2;
              break;
            case 470:
              spec.Verfahren = 3;
              break;
            case 471:
              spec.Verfahren = 4;
              break;
            case 472:
              spec.Verfahren = 5;
              break;
            case 473:
              spec.Verfahren = 6;
              break;
            case 474:
              spec.Verfahren = 7;
              break;
            default:
              spec.Verfahren = 0;
              break;
          }

          // Optionen is only OR-ed into here. Clearing bits for false flags relies on
          // ConvertTo_NORDELIX3_Common having set the starting value.
          if (IstAbsolutdruck)
          {
            spec.Optionen |= 1u;
          }
          if (!ErgebnisAnzeigen)
          {
            spec.Optionen |= 4096u;
          }
          if (MitErdtemperatur)
          {
            spec.Optionen |= 32u;
          }
          if (IstMindestpruefzeit)
          {
            spec.Optionen |= 8192u;
          }
          if (MitVerlaengerung)
          {
            spec.Optionen |= 16384u;
          }

          // All four sensor numbers are written, so a volume sensor survives a round trip in this
          // format only.
          spec.Sensor1 = Drucksensor;
          spec.Sensor2 = Temperatursensor;
          spec.Sensor3 = Luftdrucksensor;
          spec.Sensor4 = Volumensensor;

          // The strength values use the "Vor" fields and index 1, and the tightness values use the
          // "Haupt" fields and index 0, as the reader expects.
          spec.Vorruhezeit = Festigkeitsruhezeit;
          spec.Vorpruefzeit = Festigkeitspruefzeit;
          spec.Vorbewertung = (byte)Festigkeitstestbewertung;
          spec.SetPruefdruck(1, Festigkeitspruefdruck);
          spec.SetZulaessigeAenderung(1, ZulaessigeFestigkeitsdruckaenderung);

          spec.Hauptruhezeit = Dichtheitsruhezeit;
          spec.Hauptpruefzeit = Dichtheitspruefzeit;
          spec.Hauptbewertung = (byte)Dichtheitstestbewertung;
          spec.SetPruefdruck(0, Dichtheitspruefdruck);
          spec.SetZulaessigeAenderung(0, ZulaessigeDichtheitsdruckaenderung);

          spec.SetZusatzwert(0, GemessenesAblassvolumen);
          spec.SetZusatzwert(1, AtmosphaerischerDruck);

          // Comes from AnzahlBenutzterAbschnitte, which is 1 in single-section mode even when
          // eight sections are written below.
          spec.Abschnittanzahl = AnzahlBenutzterAbschnitte;
          for (int i = 0; i < 8; i++)
          {
            var section = spec.GetAbschnitt(i);
            new Section(data.Abschnittdaten[i]).ConvertTo(section);
            spec.SetAbschnitt(i, section);
          }

          if (IstAuswertung)
          {
            // The start value of row 0 gets the temperature share, which is NaN for every rule but
            // 469. The reader does not read this start value back.
            spec.SetStartwert(0, Dichtheitstemperaturaenderungsanteil);
            spec.SetEndwert(0, UmweltbedingteDruckaenderung);
            spec.SetDifferenzwert(0, TatsaechlicheDruckaenderung);

            spec.SetStartwert(1, Festigkeitsruhedruck);
            spec.SetEndwert(1, Dichtheitsruhedruckwert);

            spec.SetStartwert(2, Festigkeitsminimaldruck);
            spec.SetEndwert(2, Festigkeitsmaximaldruck);
            spec.SetDifferenzwert(2, GemesseneFestigkeitsdruckaenderung);

            spec.SetStartwert(3, Festigkeitsstarttemperatur);
            spec.SetEndwert(3, Festigkeitsendtemperatur);

            spec.SetStartwert(4, Dichtheitsstartdruck);
            spec.SetEndwert(4, Dichtheitsenddruck);
            spec.SetDifferenzwert(4, GemesseneDichtheitsdruckaenderung);

            spec.SetStartwert(5, Dichtheitsstarttemperatur);
            spec.SetEndwert(5, Dichtheitsendtemperatur);
            spec.SetDifferenzwert(5, Dichtheitstemperaturaenderung);

            spec.SetStartwert(6, Ablassstartdruck);
            spec.SetEndwert(6, Ablassenddruck);
            spec.SetDifferenzwert(6, GemesseneAblassdruckaenderung);

            // Phase 1 ends where the strength test begins. Its print setting is taken from time
            // mark slot 1. Phase 2 is not written.
            spec.SetPhasenbeginn(1, Festigkeitsruhephase);
            spec.SetPhasenende(1, Festigkeitstestbeginn);
            spec.SetPhasenstrich(1, data.Zeitmarken[1].Print);

            // Phase 3 is the strength test, from Festigkeitstestbeginn to Festigkeitstestende.
            spec.SetPhasenbeginn(3, Festigkeitstestbeginn);
            spec.SetPhasenende(3, Festigkeitstestende);

            // The rest ends where the drain test begins for rule 469, and at the tightness start
            // otherwise.
            spec.SetPhasenbeginn(4, Ruhephase);
            spec.SetPhasenende(4, MitAblasstest ? Ablasstestbeginn : Dichtheitstestbeginn);

            // Phase 5 spans the drain test for 469; otherwise it starts at the tightness start.
            spec.SetPhasenbeginn(5, MitAblasstest ? Ablasstestbeginn : Dichtheitstestbeginn);
            spec.SetPhasenende(5, VerlaengerungMoeglich && MitVerlaengerung ? Verlaengerung : Dichtheitstestbeginn);

            // Uses MitVerlaengerung alone, unlike the line above, which also checks
            // VerlaengerungMoeglich. Both must be kept in step with ConvertFrom_NORDELIX3 line
            // 946.
            spec.SetPhasenbeginn(6, MitVerlaengerung ? Verlaengerung : Dichtheitstestbeginn);
            spec.SetPhasenende(6, Dichtheitstestende);

            // Phase 7 is written from Verlaengerung to Dichtheitstestende whether or not an
            // extension took place.
            spec.SetPhasenbeginn(7, Verlaengerung);
            spec.SetPhasenende(7, Dichtheitstestende);
          }

          // Returns true only on this path; any exception above gives false instead.
          return true;
        }
      }
      catch
      {
      }
      return false;
    }

    /// <summary>
    /// Evaluation layout: general and parameter pages, the sections page, then page 10000 with
    /// evaluation results. Strength and drain groups appear only for their rules, and the extension
    /// entries only for rules 473 and 474.
    /// </summary>
    protected override void AddPagesAuswertung()
    {
      ParamPage page;

      page = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein, true, ""));

      AddToPage(page, 1005);
      AddToPage(page, 1002);
      AddToPage(page, 1004);
      AddToPage(page, 1003);
      AddToPage(page, 1006);
      AddToPage(page, 1009);
      AddToPage(page, 1007);
      AddToPage(page, 1008);
      AddToPage(page, 1010);
      AddToPage(page, 1011);
      AddToPage(page, 1012);
      AddToPage(page, 1013);

      page = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter, true, ""));

      AddToPage(page, 2002);
      AddToPage(page, 2003);
      AddToPage(page, 2004);
      AddToPage(page, 2005);
      AddToPage(page, 2006);
      // The drain volume sensor entry exists only for 469, the only rule with a drain test.
      if (MitVolumensensor)
      {
        AddToPage(page, 2007);
      }

      page = AddSectionsPage();
      AddToPage(page, 3011);
      AddToPage(page, 3012);

      page = Pages.CreatePage(10000, Localization.Text(IDS.Auswertung, true, ""));

      if (MitFestigkeitstest)
      {
        AddToPage(page, 10001);
        AddToPage(page, 10003);
        AddToPage(page, 10004);
        AddToPage(page, 10006);
        AddToPage(page, 10007);
        AddToPage(page, 10008);
        AddToPage(page, 10009);
        AddToPage(page, 10010);
        AddToPage(page, 10011);
        AddToPage(page, 10012);
        AddToPage(page, 10013);
        AddToPage(page, 10014);
      }

      if (MitAblasstest)
      {
        AddToPage(page, 10037);
        AddToPage(page, 10038);
        AddToPage(page, 10040);
        AddToPage(page, 10041);
      }

      AddToPage(page, 10015);
      AddToPage(page, 10016);
      AddToPage(page, 10017);
      if (VerlaengerungMoeglich)
      {
        AddToPage(page, 10018);
        AddToPage(page, 10019);
      }
      AddToPage(page, 10020);
      AddToPage(page, 10021);
      AddToPage(page, 10022);
      // Precision rule 469 shows the temperature influence, outside temperature, temperature
      // change and line temperature. Other rules show only the plain temperature.
      if (IstPraezisionsverfahren)
      {
        AddToPage(page, 10023);
        AddToPage(page, 10024);
        AddToPage(page, 10025);
        AddToPage(page, 10026);
      }
      else
      {
        AddToPage(page, 10024);
      }
      AddToPage(page, 10028);
      // Rule 469 lists the full pressure chain: air pressure, absolute pressure, measured change,
      // temperature-caused change, corrected change and the mbar limit. Other rules list the
      // measured change and the limit in the sensor unit.
      if (IstPraezisionsverfahren)
      {
        AddToPage(page, 10029);
        AddToPage(page, 10030);
        AddToPage(page, 10031);
        AddToPage(page, 10032);
        AddToPage(page, 10034);
        AddToPage(page, 10035);
        AddToPage(page, 10036);
      }
      else
      {
        AddToPage(page, 10032);
        AddToPage(page, 10033);
      }
    }
    #endregion

    /// <summary>
    /// Evaluation and RLBK4 records use up to eight sections. RLBK2/RLBK3 and any other variation
    /// use a single section.
    /// </summary>
    public override Pipe.Mode Abschnittmodus
    {
      get
      {
        switch (data.Variante)
        {
          case Variation.Auswertung:
          case Variation.RLBK4:
            return Pipe.Mode.Multi;
          default:
            return Pipe.Mode.Single;
        }
      }
    }

    /// <summary>
    /// In single mode this always reports 1, even if section 0 is not marked used, and that count
    /// is what ConvertTo_NORDELIX3 stores.
    /// </summary>
    public override int AnzahlBenutzterAbschnitte
    {
      get
      {
        switch (Abschnittmodus)
        {
          case Pipe.Mode.Multi:
            return base.AnzahlBenutzterAbschnitte;
          default:
            return 1;
        }
      }
    }

    /// <summary>
    /// The limit of 8 matches the fixed eight-section loops of the RLBK4 and NORDELIX3 conversions.
    /// </summary>
    public override int AnzahlMaximalerAbschnitte
    {
      get
      {
        switch (Abschnittmodus)
        {
          case Pipe.Mode.Multi:
            return 8;
          default:
            return 1;
        }
      }
    }

    /// <summary>
    /// Each section gets a back reference to this protocol and geometry entries 3102 to 3109. The
    /// temperature page holds twenty entries in four blocks of five (5001–5005, 5006–5010,
    /// 5011–5015, 5016–5020). They are added column by column: the first entry of each block, then
    /// the second, and so on.
    /// </summary>
    protected override Pipe.Section ErstelleAbschnitt(Pipe.Data data)
    {
      var section = new Section(data) { Protokoll = this };

      section.AddToPage(3102);
      section.AddToPage(3103);
      section.AddToPage(3104);
      section.AddToPage(3105);
      section.AddToPage(3106);
      section.AddToPage(3107);
      section.AddToPage(3108);
      section.AddToPage(3109);

      ParamPage page;

      page = new ParamPage { ID = 5000, Title = Localization.Text(IDS.Temperatur) };

      section.AddToPage(5001, page);
      section.AddToPage(5006, page);
      section.AddToPage(5011, page);
      section.AddToPage(5016, page);

      section.AddToPage(5002, page);
      section.AddToPage(5007, page);
      section.AddToPage(5012, page);
      section.AddToPage(5017, page);

      section.AddToPage(5003, page);
      section.AddToPage(5008, page);
      section.AddToPage(5013, page);
      section.AddToPage(5018, page);

      section.AddToPage(5004, page);
      section.AddToPage(5009, page);
      section.AddToPage(5014, page);
      section.AddToPage(5019, page);

      section.AddToPage(5005, page);
      section.AddToPage(5010, page);
      section.AddToPage(5015, page);
      section.AddToPage(5020, page);

      // The page is kept on the section so the section can show or hide its temperature entries
      // itself.
      section.Erdtemperaturseite = page;

      return section;
    }

    #region Abschnitte

    /// <summary>
    /// Single-section geometry is read from section 0 through entries 2009 to 2011. A negative or
    /// NaN value is reported as NaN, because NaN.CompareTo(0) is negative. With no sections the
    /// getter returns NaN and the setter does nothing.
    /// </summary>
    private double Einzeldurchmesser
    {
      get
      {
        if (Abschnitte.Count > 0)
        {
          var d = Abschnitte[0].Durchmesser;
          if (d.CompareTo(0) >= 0)
          {
            return d;
          }
        }
        return double.NaN;
      }
      set
      {
        if (Abschnitte.Count > 0)
        {
          Abschnitte[0].Durchmesser = value;
        }
      }
    }

    private double Einzelwanddicke
    {
      get
      {
        if (Abschnitte.Count > 0)
        {
          // The cast to this namespace's Section is needed because the base list holds
          // Pipe.Section items, which ErstelleAbschnitt creates as Section instances.
          var w = ((Section)Abschnitte[0]).Wanddicke;
          if (w.CompareTo(0) >= 0)
          {
            return w;
          }
        }
        return double.NaN;
      }
      set
      {
        if (Abschnitte.Count > 0)
        {
          ((Section)Abschnitte[0]).Wanddicke = value;
        }
      }
    }

    private double Einzelnennweite
    {
      get
      {
        if (Abschnitte.Count > 0)
        {
          var n = ((Section)Abschnitte[0]).Nennweite;
          if (n.CompareTo(0) >= 0)
          {
            return n;
          }
        }
        return double.NaN;
      }
      set
      {
        if (Abschnitte.Count > 0)
        {
          ((Section)Abschnitte[0]).Nennweite = value;
        }
      }
    }
    #endregion

    /// <summary>
    /// Indices into data.Zeitmarken, matching the slots used by the time mark accessors.
    /// SuchePhasen and AktualisiereZeitmarkenverfuegbarkeit address the marks through these
    /// constants.
    /// </summary>
    public static class Phasenindex
    {
      public const int Druckaufbau = 0;
      public const int Festigkeitsruhephase = 1;
      public const int Festigkeitspruefung = 2;
      public const int Druckabsenkung = 3;
      public const int Ruhephase = 4;
      public const int Ablasstest = 5;
      public const int Dichtheitspruefung = 6;
      public const int Verlaengerung = 7;
      public const int Druckablass = 8;
    }
    #endregion

    /// <summary>
    /// Runs after geometry edits. The test time depends on the total volume, and the temperature
    /// correction depends on volume shares, so both are recomputed and their entries refreshed only
    /// when a value changed.
    /// </summary>
    protected override void AktualisierePruefungsparameter()
    {
      if (AktualisiereDichheitspruefzeit())
      {
        UpdateEntry(2021);
        UpdateEntry(10022);
      }

      if (AktualisiereUmweltdruckaenderung())
      {
        UpdateEntry(10034);
      }
      if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
      {
        UpdateEntry(10035);
      }
    }

    /// <summary>
    /// Slots 1 and 4 are both rest phases and share a title. Slot 0 and unknown slots return an
    /// empty string.
    /// </summary>
    public override string Zeitmarkentitel(int index)
    {
      switch (index)
      {
        case 1:
        case 4:
          return Localization.Text(IDS.Beruhigungsphase);
        case 2:
          return $"{Localization.Text(IDS.Vorpruefung)}";
        case 3:
          return $"{Localization.Text(IDS.Vorpruefung)} ({Localization.Text(IDS.Ende)})";
        case 5:
          return $"{Localization.Text(IDS.Ablasstest)}";
        case 6:
          return $"{Localization.Text(IDS.Hauptpruefung)}";
        case 7:
          return $"{Localization.Text(IDS.Verlaengerung)}";
        case 8:
          return $"{Localization.Text(IDS.Hauptpruefung)} ({Localization.Text(IDS.Ende)})";
        default:
          return "";
      }
    }

    /// <summary>
    /// Links each time mark slot to the evaluation entry that edits it. Slot 1 has a title but no
    /// entry, so it returns -1 like slot 0 and unknown slots.
    /// </summary>
    public override int ZeitmarkenParamID(int index)
    {
      switch (index)
      {
        case 1:
          return -1;
        case 4:
          return 10013;
        case 2:
          return 10003;
        case 3:
          return 10004;
        case 5:
          return 10038;
        case 6:
          return 10017;
        case 7:
          return 10019;
        case 8:
          return 10020;
        default:
          return -1;
      }
    }

    /// <summary>
    /// Marks are first reset and then enabled per stage. The strength slots 1 to 3 are enabled only
    /// with a strength test, slot 5 only for 469 and slot 7 only with an active extension. Slots 4,
    /// 6 and 8 are always enabled, and slot 0 never is.
    /// </summary>
    protected override void AktualisiereZeitmarkenverfuegbarkeit()
    {
      ResetZeitmarkenverfuegbarkeit();

      if (MitFestigkeitstest)
      {
        data.Zeitmarken[Phasenindex.Festigkeitsruhephase].Available = true;

        data.Zeitmarken[Phasenindex.Festigkeitspruefung].Available = true;
        data.Zeitmarken[Phasenindex.Druckabsenkung].Available = true;
      }

      data.Zeitmarken[Phasenindex.Ruhephase].Available = true;
      if (MitAblasstest)
      {
        data.Zeitmarken[Phasenindex.Ablasstest].Available = true;
      }

      data.Zeitmarken[Phasenindex.Dichtheitspruefung].Available = true;
      if (VerlaengerungMoeglich && MitVerlaengerung)
      {
        data.Zeitmarken[Phasenindex.Verlaengerung].Available = true;
      }
      data.Zeitmarken[Phasenindex.Druckablass].Available = true;

      ValidiereZeitmarkennummern();
    }

    /// <summary>
    /// Prefers phases reported by the device and otherwise builds them from measurement marks.
    /// Every mark is disabled first, so with neither source all marks stay disabled and no time
    /// changes.
    /// </summary>
    protected override void SuchePhasen()
    {
      List<TestPhase> phases = null;
      if (device.PhasenVorhanden)
      {
        phases = device.Phasen;
      }
      else if (device.MesswerteVorhanden)
      {
        phases = ErstellePhasenlisteAusMessdatenmarken();
      }

      var n = data.Zeitmarken.Count;
      for (int i = 0; i < n; i++)
      {
        data.Zeitmarken[i].Enabled = false;
      }

      if (phases != null)
      {
        // Slots 0, 1 and 4 fall back to the measurement start, so a rest phase missing from the
        // list still leaves a usable time. MitVerlaengerung is cleared and set again only if an
        // extension phase is found.
        Druckaufbau = device.Messwertanfang;
        Festigkeitsruhephase = device.Messwertanfang;
        Ruhephase = device.Messwertanfang;
        MitVerlaengerung = false;

        // r counts rest phases. The first goes to the strength rest slot when the rule has a
        // strength test, otherwise to the main rest slot; the second always goes to the main rest
        // slot, and later ones are ignored. Example for 472: Ruhe, Festigkeitspruef,
        // Druckabsenkung, Ruhe, Hauptpruefung fills slots 1, 2, 3, 4 and 6.
        int r = 0;
        int n1 = phases.Count;
        for (int i1 = 0; i1 < n1; i1++)
        {
          var phase = phases[i1];

          switch (phase.Kind)
          {
            case TestPhaseKind.Ruhe:
              r++;
              switch (r)
              {
                case 1:
                  if (MitFestigkeitstest)
                  {
                    data.Zeitmarken[Phasenindex.Festigkeitsruhephase].Enabled = true;
                    data.Zeitmarken[Phasenindex.Festigkeitsruhephase].Time = phase.Time;
                  }
                  else
                  {
                    data.Zeitmarken[Phasenindex.Ruhephase].Enabled = true;
                    data.Zeitmarken[Phasenindex.Ruhephase].Time = phase.Time;
                  }
                  break;
                case 2:
                  data.Zeitmarken[Phasenindex.Ruhephase].Enabled = true;
                  data.Zeitmarken[Phasenindex.Ruhephase].Time = phase.Time;
                  break;
              }
              break;
            case TestPhaseKind.Festigkeitspruef:
              data.Zeitmarken[Phasenindex.Festigkeitspruefung].Enabled = true;
              data.Zeitmarken[Phasenindex.Festigkeitspruefung].Time = phase.Time;
              break;
            case TestPhaseKind.Druckabsenkung:
              data.Zeitmarken[Phasenindex.Druckabsenkung].Enabled = true;
              data.Zeitmarken[Phasenindex.Druckabsenkung].Time = phase.Time;
              break;
            case TestPhaseKind.Ablasstest:
              data.Zeitmarken[Phasenindex.Ablasstest].Enabled = true;
              data.Zeitmarken[Phasenindex.Ablasstest].Time = phase.Time;
              break;
            case TestPhaseKind.Hauptpruefung:
              data.Zeitmarken[Phasenindex.Dichtheitspruefung].Enabled = true;
              data.Zeitmarken[Phasenindex.Dichtheitspruefung].Time = phase.Time;
              break;
            case TestPhaseKind.Verlaengerung:
              MitVerlaengerung = true;
              data.Zeitmarken[Phasenindex.Verlaengerung].Enabled = true;
              data.Zeitmarken[Phasenindex.Verlaengerung].Time = phase.Time;
              break;
            // When no extension has been enabled yet, slot 7 also gets the Druckablass time, so an
            // extension start never lags behind the end. An extension phase listed later still
            // overwrites it. Ende phases are not stored.
            case TestPhaseKind.Druckablass:
              data.Zeitmarken[Phasenindex.Druckablass].Enabled = true;
              data.Zeitmarken[Phasenindex.Druckablass].Time = phase.Time;
              if (!data.Zeitmarken[Phasenindex.Verlaengerung].Enabled)
              {
                data.Zeitmarken[Phasenindex.Verlaengerung].Time = phase.Time;
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// The i-th measurement mark gets a fixed phase kind that depends on the rule, and phases are
    /// numbered from 1. Marks beyond the rule's sequence are ignored, and fewer marks give a
    /// shorter list. Example for 474 with four marks: Ruhe, Hauptpruefung, Verlaengerung and
    /// Druckablass, with no Ende.
    /// </summary>
    private List<TestPhase> ErstellePhasenlisteAusMessdatenmarken()
    {
      var marken = device.HoleMessdatenmarken();
      var result = new List<TestPhase>();

      var pruefvorschrift = Pruefvorschrift;

      switch (pruefvorschrift)
      {
        // Rule 469 has a drain test between the rest and the main test, which fills slot 5 in
        // SuchePhasen.
        case 469:
          int n1 = marken.Count;
          for (int i1 = 0; i1 < n1; i1++)
          {
            var n = i1 + 1;
            switch (i1)
            {
              case 0:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ruhe, Time = marken[i1] });
                break;
              case 1:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ablasstest, Time = marken[i1] });
                break;
              case 2:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Hauptpruefung, Time = marken[i1] });
                break;
              case 3:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Druckablass, Time = marken[i1] });
                break;
              case 4:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ende, Time = marken[i1] });
                break;
            }
          }
          break;
        // Rules 467 and 472 share a sequence with a strength stage. Its two rest marks become the
        // strength rest and the main rest in SuchePhasen.
        case 467:
        case 472:
          int n2 = marken.Count;
          for (int i2 = 0; i2 < n2; i2++)
          {
            var n = i2 + 1;
            switch (i2)
            {
              case 0:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ruhe, Time = marken[i2] });
                break;
              case 1:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Festigkeitspruef, Time = marken[i2] });
                break;
              case 2:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Druckabsenkung, Time = marken[i2] });
                break;
              case 3:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ruhe, Time = marken[i2] });
                break;
              case 4:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Hauptpruefung, Time = marken[i2] });
                break;
              case 5:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Druckablass, Time = marken[i2] });
                break;
              case 6:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ende, Time = marken[i2] });
                break;
            }
          }
          break;
        // Rule 474 has no strength stage but adds an extension after the main test.
        case 474:
          int n3 = marken.Count;
          for (int i3 = 0; i3 < n3; i3++)
          {
            var n = i3 + 1;
            switch (i3)
            {
              case 0:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ruhe, Time = marken[i3] });
                break;
              case 1:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Hauptpruefung, Time = marken[i3] });
                break;
              case 2:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Verlaengerung, Time = marken[i3] });
                break;
              case 3:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Druckablass, Time = marken[i3] });
                break;
              case 4:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ende, Time = marken[i3] });
                break;
            }
          }
          break;
        // Rule 473 combines the strength stage of 467/472 with the extension of 474, giving eight
        // marks.
        case 473:
          int n4 = marken.Count;
          for (int i4 = 0; i4 < n4; i4++)
          {
            var n = i4 + 1;
            switch (i4)
            {
              case 0:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ruhe, Time = marken[i4] });
                break;
              case 1:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Festigkeitspruef, Time = marken[i4] });
                break;
              case 2:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Druckabsenkung, Time = marken[i4] });
                break;
              case 3:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ruhe, Time = marken[i4] });
                break;
              case 4:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Hauptpruefung, Time = marken[i4] });
                break;
              case 5:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Verlaengerung, Time = marken[i4] });
                break;
              case 6:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Druckablass, Time = marken[i4] });
                break;
              case 7:
                result.Add(new TestPhase(null) { Number = n, Kind = TestPhaseKind.Ende, Time = marken[i4] });
                break;
            }
          }
          break;
        default:
          // alle übrigen Prüfvorschriften: G 468, G 470, G 471
          int n0 = marken.Count;
          for (int i = 0; i < n0; i++)
          {
            var n5 = i + 1;
            switch (i)
            {
              case 0:
                result.Add(new TestPhase(null) { Number = n5, Kind = TestPhaseKind.Ruhe, Time = marken[i] });
                break;
              case 1:
                result.Add(new TestPhase(null) { Number = n5, Kind = TestPhaseKind.Hauptpruefung, Time = marken[i] });
                break;
              case 2:
                result.Add(new TestPhase(null) { Number = n5, Kind = TestPhaseKind.Druckablass, Time = marken[i] });
                break;
              case 3:
                result.Add(new TestPhase(null) { Number = n5, Kind = TestPhaseKind.Ende, Time = marken[i] });
                break;
            }
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Rules 467, 472 and 473 have a strength test. This decides the field layout in RLBK4, the
    /// pages, the available time marks and the strength evaluation.
    /// </summary>
    public bool MitFestigkeitstest
    {
      get { return data.Vorschrift == 467 || data.Vorschrift == 473 || data.Vorschrift == 472; }
    }

    /// <summary>
    /// For rules 467, 472, 473 and 474 the start and end pressures of both stages come from
    /// ErmittleExtremwerte instead of readings at the marks. In this mode a rising tightness
    /// pressure is not flagged as Druckanstieg.
    /// </summary>
    public bool ModusMinMaxDruck
    {
      get { return data.Vorschrift == 467 || data.Vorschrift == 473 || data.Vorschrift == 472 || data.Vorschrift == 474; }
    }

    /// <summary>
    /// Rule 469 alone uses the volume sensor, the drain test and the precision calculation, so the
    /// three properties agree.
    /// </summary>
    public bool MitVolumensensor
    {
      get { return data.Vorschrift == 469; }
    }

    public bool MitAblasstest
    {
      get { return data.Vorschrift == 469; }
    }

    public bool IstPraezisionsverfahren
    {
      get { return data.Vorschrift == 469; }
    }

    /// <summary>
    /// Rules 473 and 474 allow an extension. Some checks combine this with MitVerlaengerung, while
    /// others read MitVerlaengerung alone.
    /// </summary>
    public bool VerlaengerungMoeglich
    {
      get { return data.Vorschrift == 473 || data.Vorschrift == 474; }
    }

    /// <summary>
    /// Returns at least 'mindestens' decimals, raised to the pressure or air pressure sensor's own
    /// digits when that sensor reports mbar, compared without case. Example: minimum 2 with a
    /// pressure sensor in mbar showing 3 digits gives 3; a sensor in bar is ignored.
    /// </summary>
    private int KommasMBarAnzeige(int mindestens)
    {
      var n = mindestens;
      if (device.Sensoren.Available(Drucksensor) && string.Compare(device.Sensoren.UnitOfNumber(Drucksensor, ""), "mbar", true) == 0)
      {
        n = Math.Max(n, device.Sensoren.DigitsOfNumber(Drucksensor, -1));
      }
      if (device.Sensoren.Available(Luftdrucksensor) && string.Compare(device.Sensoren.UnitOfNumber(Luftdrucksensor, ""), "mbar", true) == 0)
      {
        n = Math.Max(n, device.Sensoren.DigitsOfNumber(Luftdrucksensor, -1));
      }
      return n;
    }

    /// <summary>
    /// Scans the rows from von to bis inclusive and keeps the first-seen minimum and maximum with
    /// their times. The two are returned in time order: val1 is the earlier extreme and val2 the
    /// later one. Example: 100 at 10:00, 95 at 10:05 and 102 at 10:10 give 95 and then 102. If the
    /// maximum came first, val1 is the maximum.
    /// </summary>
    private void ErmittleExtremwerte(int sensor, DateTime von, DateTime bis, out double val1, out double val2)
    {
      val1 = double.NaN;
      val2 = double.NaN;

      var channel = device.ChannelindexOfNumber(sensor);
      // Both outputs stay NaN when there are no measurements, the sensor has no channel, the phase
      // is not determined, an index is not found or an exception occurs.
      if (device.MesswerteVorhanden && channel >= 0 && PhaseIstBestimmt(von, bis))
      {
        try
        {
          var n1 = device.Messdaten.IndexOf(von, false);
          var n2 = device.Messdaten.IndexOf(bis, false);
          if (n1 >= 0 && n2 >= 0)
          {
            var ch = device.Channels[channel];
            var mr = device.Messdaten[n1];
            var val = ch.AdjustValue(mr.GetVal(channel));
            // The first row seeds both extremes. An invalid first value is replaced by the first
            // valid one, because the loop accepts any valid value while min or max is invalid.
            var min = val;
            var tmin = mr.Time;
            var max = val;
            var tmax = mr.Time;
            for (int n = n1 + 1; n <= n2; n++)
            {
              mr = device.Messdaten[n];
              val = ch.AdjustValue(mr.GetVal(channel));
              if (NORDELIX.Sys.Core.IsValid(val))
              {
                if (!NORDELIX.Sys.Core.IsValid(min) || val.CompareTo(min) < 0)
                {
                  min = val;
                  tmin = mr.Time;
                }
                if (!NORDELIX.Sys.Core.IsValid(max) || val.CompareTo(max) > 0)
                {
                  max = val;
                  tmax = mr.Time;
                }
              }
            }
            // When both extremes share a time, or the minimum comes first, val1 is the minimum.
            val1 = tmin.Compare(tmax) > 0 ? max : min;
            val2 = tmin.Compare(tmax) > 0 ? min : max;
          }
        }
        catch
        {
          return;
        }
      }
    }

    /// <summary>
    /// For rules 472 and 473 the strength pressure is set to 6 mbar converted into the pressure
    /// sensor's unit. Example: for a sensor in bar it becomes 0.006. Other rules keep the stored
    /// value and report no change.
    /// </summary>
    private bool AktualisiereFestigkeitspruefdruck()
    {
      double val;
      switch (data.Vorschrift)
      {
        case 472:
        case 473:
          var unit = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
          val = Core.Druckumrechnung(6, "mbar", unit);
          var change = Festigkeitspruefdruck.CompareTo(val) != 0;
          Festigkeitspruefdruck = val;
          return change;
      }
      return false;
    }

    /// <summary>
    /// Sets 5 minutes for rules 472 and 473 and keeps the stored time otherwise. Returns whether
    /// the value differs from before.
    /// </summary>
    private bool AktualisiereFestigkeitsruhezeit()
    {
      var t = Festigkeitsruhezeit;
      var u = t;

      switch (data.Vorschrift)
      {
        case 472:
          u = 5 * 60;
          break;
        case 473:
          u = 5 * 60;
          break;
      }
      Festigkeitsruhezeit = u;
      return u != t;
    }

    /// <summary>
    /// Sets 60 minutes for 472 and 5 minutes for 473 and keeps the stored time otherwise.
    /// </summary>
    private bool AktualisiereFestigkeitspruefzeit()
    {
      var t = Festigkeitspruefzeit;
      var u = t;

      switch (data.Vorschrift)
      {
        case 472:
          u = 60 * 60;
          break;
        case 473:
          u = 5 * 60;
          break;
      }
      Festigkeitspruefzeit = u;
      return u != t;
    }

    /// <summary>
    /// For rules 472 and 473 the limit is 10 mbar in the sensor unit. Other rules keep the stored
    /// limit.
    /// </summary>
    private bool AktualisiereZulaessigeFestigkeitsdruckaenderung()
    {
      double val;
      switch (data.Vorschrift)
      {
        case 472:
        case 473:
          var unit = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
          val = Core.Druckumrechnung(10, "mbar", unit);
          var change = ZulaessigeFestigkeitsdruckaenderung.CompareTo(val) != 0;
          ZulaessigeFestigkeitsdruckaenderung = val;
          return change;
      }
      return false;
    }

    /// <summary>
    /// In min/max mode the extremes between the strength marks are used. Otherwise readings are
    /// taken at the two marks, with the stored value passed to HoleWert as the fallback. Both
    /// values are written only when either differs, and the difference is refreshed in any case.
    /// </summary>
    private bool AktualisiereFestigkeitsdruckwerte()
    {
      double v1, v2;
      if (ModusMinMaxDruck)
      {
        ErmittleExtremwerte(Drucksensor, Festigkeitstestbeginn, Festigkeitstestende, out v1, out v2);
      }
      else
      {
        v1 = device.HoleWert(Drucksensor, Festigkeitstestbeginn, Festigkeitsminimaldruck);
        v2 = device.HoleWert(Drucksensor, Festigkeitstestende, Festigkeitsmaximaldruck);
      }
      var change = (Festigkeitsminimaldruck.CompareTo(v1) != 0) || (Festigkeitsmaximaldruck.CompareTo(v2) != 0);
      if (change)
      {
        Festigkeitsminimaldruck = v1;
        Festigkeitsmaximaldruck = v2;
      }
      change |= AktualisiereGemesseneFestigkeitsdruckaenderung();
      return change;
    }

    /// <summary>
    /// Maximum minus minimum through BildeDifferenz, which receives the stored value and reports
    /// through b whether the result changed.
    /// </summary>
    private bool AktualisiereGemesseneFestigkeitsdruckaenderung()
    {
      bool b;
      GemesseneFestigkeitsdruckaenderung = BildeDifferenz(Festigkeitsmaximaldruck, Festigkeitsminimaldruck, GemesseneFestigkeitsdruckaenderung, out b);
      return b;
    }

    /// <summary>
    /// Reads the temperatures at the strength marks. Unlike the pressure readers, it passes no
    /// previous value and always stores the result.
    /// </summary>
    private bool AktualisiereFestigkeitstemperaturwerte()
    {
      var t = Festigkeitstestbeginn;
      double v = device.HoleWert(Temperatursensor, t);
      var change = v.CompareTo(Festigkeitsstarttemperatur) != 0;
      Festigkeitsstarttemperatur = v;

      t = Festigkeitstestende;
      v = device.HoleWert(Temperatursensor, t);
      change = change || (v.CompareTo(Festigkeitsendtemperatur) != 0);
      Festigkeitsendtemperatur = v;
      return change;
    }

    #region Dichtheitstest

    /// <summary>
    /// Rest times: 15 minutes for 471, 473 and 474, 60 minutes for 470 and 2 hours for 472. Rules
    /// 467, 468 and 469 keep the stored time.
    /// </summary>
    private bool AktualisiereDichheitsruhezeit()
    {
      var t = Dichtheitsruhezeit;
      var u = t;

      switch (data.Vorschrift)
      {
        case 471:
          u = 15 * 60;
          break;
        case 473:
          u = 15 * 60;
          break;
        case 474:
          u = 15 * 60;
          break;
        case 470:
          u = 60 * 60;
          break;
        case 472:
          u = 2 * 60 * 60;
          break;
      }
      Dichtheitsruhezeit = u;
      return u != t;
    }

    /// <summary>
    /// Presets are 3.5 bar for 470 and 471 and 3 bar for 472 to 474, converted into the pressure
    /// sensor's unit. Other rules keep the stored pressure and return false.
    /// </summary>
    private bool AktualisiereDichtheitspruefdruck()
    {
      var unit = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
      double val;
      bool change = false;
      switch (data.Vorschrift)
      {
        case 470:
        case 471:
          val = Core.Druckumrechnung(3.5, "bar", unit);
          change = Dichtheitspruefdruck.CompareTo(val) != 0;
          Dichtheitspruefdruck = val;
          break;
        case 472:
        case 473:
        case 474:
          val = Core.Druckumrechnung(3, "bar", unit);
          change = Dichtheitspruefdruck.CompareTo(val) != 0;
          Dichtheitspruefdruck = val;
          break;
      }
      return change;
    }

    /// <summary>
    /// Derives the test time in seconds from the rule and the total volume v. u starts at 0, so a
    /// rule without a case yields 0.
    /// </summary>
    private bool AktualisiereDichheitspruefzeit()
    {
      var t = Dichtheitspruefzeit;
      var u = 0;
      var v = Gesamtvolumen;

      switch (data.Vorschrift)
      {
        case 468:
        case 467:
          // For 467 and 468: 30 minutes per volume unit, rounded up to whole minutes. Example: v =
          // 2.5 gives 75 minutes or 4500 s. The result is at least 2 hours when a positive
          // Verlegeart 2 share exists, otherwise at least 30 minutes, so 2.5 with such a share
          // gives 7200 s.
          u = NORDELIX.Sys.Core.IsPositiveFloat(v) ? (int)Math.Round(Math.Ceiling(30 * v) * 60) : 0;
          u = NORDELIX.Sys.Core.IsPositiveFloat(RelativerVolumenanteil(), false) ? Math.Max(u, 2 * 60 * 60) : Math.Max(u, 30 * 60);
          break;
        case 470:
          // For 470: 60 minutes per volume unit, rounded up, and at least 4 hours. Example: v = 5
          // gives 18000 s, which exceeds the minimum of 14400.
          u = NORDELIX.Sys.Core.IsPositiveFloat(v) ? (int)Math.Round(Math.Ceiling(60 * v) * 60) : 0;
          u = Math.Max(u, 4 * 60 * 60);
          break;
        case 472:
          // For 472 the volume selects a band: below 1 gives 1 hour, below 3 gives 3, below 6
          // gives 6, below 12 gives 12, and anything larger 24 hours. A missing or non-positive
          // volume gives 3 hours. Example: v = 4 gives 6 hours, or 21600 s.
          u = NORDELIX.Sys.Core.IsPositiveFloat(v) ? (v.CompareTo(1) < 0 ? 1 : (v.CompareTo(3) < 0 ? 3 : (v.CompareTo(6) < 0 ? 6 : (v.CompareTo(12) < 0 ? 12 : 24)))) : 3;
          u = u * 60 * 60;
          break;
        case 469:
          u = 24 * 60 * 60;
          break;
        case 471:
          u = 15 * 60;
          break;
        case 473:
          u = 15 * 60;
          break;
        case 474:
          u = 15 * 60;
          break;
      }

      // For 467 the computed time replaces the stored one only when the stored time is negative,
      // so an entered time is kept. The return value still reports any difference, so callers
      // refresh the entries.
      if ((t < 0 || data.Vorschrift != 467) && u != t)
      {
        Dichtheitspruefzeit = u;
      }

      return u != t;
    }

    /// <summary>
    /// Reads the pressure at the Ruhephase mark and keeps the stored value when the reading is
    /// invalid.
    /// </summary>
    private bool AktualisiereDichheitsruhedruckwert()
    {
      var v = device.HoleWert(Drucksensor, Ruhephase);
      if (NORDELIX.Sys.Core.IsValid(v))
      {
        var change = v.CompareTo(Dichtheitsruhedruckwert) != 0;
        Dichtheitsruhedruckwert = v;
        return change;
      }
      return false;
    }

    /// <summary>
    /// Converts the tightness start or end pressure into the requested unit. A gauge reading is
    /// taken to mbar, the air pressure of the same step is added, and the sum is converted.
    /// Example: 3000 mbar gauge with 1013.25 mbar air gives 4013.25 mbar absolute. Other steps or
    /// an invalid pressure give NaN.
    /// </summary>
    private double Absolutdruckwert(TestTimeStep timestep, string unit)
    {
      double v = double.NaN;
      switch (timestep)
      {
        case TestTimeStep.Start:
          v = Dichtheitsstartdruck;
          break;
        case TestTimeStep.End:
          v = Dichtheitsenddruck;
          break;
      }

      if (NORDELIX.Sys.Core.IsValid(v))
      {
        var u = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
        if (IstAbsolutdruck)
        {
          v = Core.Druckumrechnung(v, u, unit);
        }
        else
        {
          v = Core.Druckumrechnung(v, u, "mbar");
          v += Luftdruckwert(timestep, "mbar");
          v = Core.Druckumrechnung(v, "mbar", unit);
        }
      }

      return v;
    }

    /// <summary>
    /// The value of entry 2005, which ParamFunc serves from AtmosphaerischerDruck, is read first as
    /// the fallback. It is used when no air sensor number is set or the sensor's reading is
    /// invalid.
    /// </summary>
    private double Luftdruckwert(TestTimeStep timestep, string unit = "mbar")
    {
      var a = GetFloatVal(2005);

      double val;
      if (Luftdrucksensor > 0)
      {
        // The start is the extension mark when MitVerlaengerung is set, matching the time at which
        // the tightness start pressure is read.
        DateTime t = new DateTime();
        switch (timestep)
        {
          case TestTimeStep.Start:
            t = MitVerlaengerung ? Verlaengerung : Dichtheitstestbeginn;
            break;
          case TestTimeStep.End:
            t = Dichtheitstestende;
            break;
        }
        val = device.HoleWert(Luftdrucksensor, t);
        if (NORDELIX.Sys.Core.IsValid(val))
        {
          var u = device.Sensoren.UnitOfNumber(Luftdrucksensor, "mbar");
          val = Core.Druckumrechnung(val, u, unit);
        }
        else
        {
          val = Core.Druckumrechnung(a, "mbar", unit);
        }
      }
      else
      {
        val = Core.Druckumrechnung(a, "mbar", unit);
      }

      return val;
    }

    /// <summary>
    /// Pressures are stored in the sensor unit, and this converts them for the display entries
    /// whose unit is fixed to mbar.
    /// </summary>
    private double DruckwertInMbar(double val)
    {
      return Core.Druckumrechnung(val, device.Sensoren.UnitOfNumber(Drucksensor, "mbar"), "mbar");
    }

    /// <summary>
    /// Starts at the extension mark when there is one. Extremes are used in min/max mode, otherwise
    /// readings at the marks with the stored values as fallbacks. The difference is refreshed even
    /// when the pressures did not change.
    /// </summary>
    private bool AktualisiereDichtheitsdruckwerte()
    {
      double v1, v2;
      var t = MitVerlaengerung ? Verlaengerung : Dichtheitstestbeginn;
      if (ModusMinMaxDruck)
      {
        ErmittleExtremwerte(Drucksensor, t, Dichtheitstestende, out v1, out v2);
      }
      else
      {
        v1 = device.HoleWert(Drucksensor, t, Dichtheitsstartdruck);
        v2 = device.HoleWert(Drucksensor, Dichtheitstestende, Dichtheitsenddruck);
      }
      var change = (Dichtheitsstartdruck.CompareTo(v1) != 0) || (Dichtheitsenddruck.CompareTo(v2) != 0);
      if (change)
      {
        Dichtheitsstartdruck = v1;
        Dichtheitsenddruck = v2;
      }
      change |= AktualisiereGemesseneDichtheitsdruckaenderung();
      return change;
    }

    /// <summary>
    /// Rule 469 compares absolute pressures, in bar with ground temperature and in mbar otherwise.
    /// The stored change is converted into that unit for BildeDifferenz and the result converted
    /// back. Example: gauge 3000 to 2998.5 mbar, with air 1013.25 to 1013.2, gives 4011.7 − 4013.25
    /// = −1.55 mbar. Other rules use end minus start in the sensor unit.
    /// </summary>
    private bool AktualisiereGemesseneDichtheitsdruckaenderung()
    {
      bool change;
      if (IstPraezisionsverfahren)
      {
        var unit = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
        var temperature_unit = MitErdtemperatur ? "bar" : "mbar";

        var v1 = Absolutdruckwert(TestTimeStep.Start, temperature_unit);
        var v2 = Absolutdruckwert(TestTimeStep.End, temperature_unit);

        var v = Core.Druckumrechnung(GemesseneDichtheitsdruckaenderung, unit, temperature_unit);
        v = BildeDifferenz(v2, v1, v, out change);
        GemesseneDichtheitsdruckaenderung = Core.Druckumrechnung(v, temperature_unit, unit);
      }
      else
      {
        GemesseneDichtheitsdruckaenderung = BildeDifferenz(Dichtheitsenddruck, Dichtheitsstartdruck, GemesseneDichtheitsdruckaenderung, out change);
      }
      return change;
    }

    /// <summary>
    /// Requires a positive absolute start pressure in mbar. Otherwise the stored value stays and
    /// false is returned. The result is converted into the pressure sensor's unit, and true is
    /// returned whenever a value was computed, even an equal one.
    /// </summary>
    private bool AktualisiereUmweltdruckaenderung()
    {
      bool change = false;
      var unit = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
      double v = Absolutdruckwert(TestTimeStep.Start, "mbar");

      if (NORDELIX.Sys.Core.IsPositiveFloat(v))
      {
        if (MitErdtemperatur)
        {
          // With ground temperature, volume-weighted mean section temperatures are used, and the
          // whole pressure is scaled. Example: 3013.25 mbar, 10 °C start, 9 °C end gives 3013.25 /
          // 283.15 × -1 ≈ -10.64 mbar.
          var t1 = BerechneDurchschnittlicheErdtemperatur(TestTimeStep.Start, 4);
          var t2 = BerechneDurchschnittlicheErdtemperatur(TestTimeStep.End, 4);
          // Both mean temperatures must pass IsPositiveFloat before 273.15 is added. The start
          // temperature in kelvin is the divisor.
          if (NORDELIX.Sys.Core.IsPositiveFloat(t1) && NORDELIX.Sys.Core.IsPositiveFloat(t2))
          {
            try
            {
              var t = t1 + 273.15;
              v = v / t * (t2 - t1);
              UmweltbedingteDruckaenderung = Core.Druckumrechnung(v, "mbar", unit);
              change = true;
            }
            catch
            {
            }
          }
        }
        else
        {
          var t1 = Dichtheitsstarttemperatur;
          var t2 = Dichtheitsendtemperatur;
          // The measured outside temperatures are checked with IsPositiveFloat before conversion
          // to kelvin. A missing share from RelativerVolumenanteil yields NaN, which is then
          // stored.
          if (NORDELIX.Sys.Core.IsPositiveFloat(t1) && NORDELIX.Sys.Core.IsPositiveFloat(t2))
          {
            try
            {
              // Without ground temperature, the outside temperature change counts only for the
              // buried share of the volume. Example: 50 %, 10 °C to 8 °C, 3000 mbar gives 0.5 × -2
              // = -1 K, so 3000 / 283.15 × -1 ≈ -10.6 mbar.
              t1 = t1 + 273.15;
              t2 = t2 + 273.15;
              var t = RelativerVolumenanteil() / 100 * (t2 - t1);
              v = v / t1 * t;
              UmweltbedingteDruckaenderung = Core.Druckumrechnung(v, "mbar", unit);
              change = true;
            }
            catch
            {
            }
          }
        }
      }
      return change;
    }

    /// <summary>
    /// Sums the volumes of used sections with Verlegeart 2 and returns their percentage of the
    /// total volume, clamped to 0..100. Example: 30 of 120 gives 25. The result is NaN when the
    /// total volume is not positive. Sections that fail the cast are skipped.
    /// </summary>
    private double RelativerVolumenanteil()
    {
      var result = double.NaN;
      var v = 0.0;

      var n = Abschnitte.Count;
      for (int i = 0; i < n; i++)
      {
        try
        {
          var section = (Section)Abschnitte[i];
          if (section.Benutzt && section.Verlegeart == 2)
          {
            if (NORDELIX.Sys.Core.IsPositiveFloat(section.Volumen))
            {
              v += section.Volumen;
            }
          }
        }
        catch
        {
          continue;
        }
      }

      var gv = Gesamtvolumen;
      if (NORDELIX.Sys.Core.IsPositiveFloat(gv, false))
      {
        try
        {
          result = v / gv * 100;
          result = Math.Max(result, 0.0);
          result = Math.Min(result, 100.0);
        }
        catch
        {
          return result;
        }
      }
      return result;
    }

    /// <summary>
    /// Volume-weighted mean of each used section's mean temperature. Example: 10 °C over 2 units
    /// and 12 °C over 3 give (20 + 36) / 5 = 11.2. The divisor is Gesamtvolumen, including sections
    /// without a valid temperature. The result stays NaN until a valid term appears and is rounded
    /// only when digits is 0 or more.
    /// </summary>
    private double BerechneDurchschnittlicheErdtemperatur(TestTimeStep timestep, int digits = -1)
    {
      var result = double.NaN;

      var volume = Gesamtvolumen;

      if (NORDELIX.Sys.Core.IsPositiveFloat(volume, false))
      {
        var n = Abschnitte.Count;
        for (int i = 0; i < n; i++)
        {
          try
          {
            var section = (Section)Abschnitte[i];
            if (section.Benutzt)
            {
              var t = section.BerechneMittlereErdtemperatur(timestep, digits);
              if (NORDELIX.Sys.Core.IsValid(t))
              {
                result = NORDELIX.Sys.Core.Validate(result, 0);
                result += t * NORDELIX.Sys.Core.Validate(section.Volumen, 0);
              }
            }
          }
          catch
          {
            continue;
          }
        }
        if (NORDELIX.Sys.Core.IsValid(result))
        {
          result /= volume;
          if (digits >= 0)
          {
            result = Math.Round(result, digits);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// The mean start temperature plus 273.15 gives kelvin for entry 10027. It stays NaN when no
    /// section has a valid temperature.
    /// </summary>
    private double BerechneAbsoluteLeitungstemperatur()
    {
      double v = this.BerechneDurchschnittlicheErdtemperatur(TestTimeStep.Start, 4);
      if (NORDELIX.Sys.Core.IsValid(v))
      {
        v += 273.15;
      }
      return v;
    }

    /// <summary>
    /// Rule 469 subtracts the temperature-caused change, when valid, from the measured change. Both
    /// are in the sensor unit. Example: −1.55 − (−1.20) = −0.35. Other rules pass the measured
    /// change on, and an invalid measured change gives NaN.
    /// </summary>
    private bool AktualisiereTatsaechlicheDichheitsdruckaenderung()
    {
      double v = GemesseneDichtheitsdruckaenderung;
      if (NORDELIX.Sys.Core.IsValid(v))
      {
        if (IstPraezisionsverfahren && NORDELIX.Sys.Core.IsValid(UmweltbedingteDruckaenderung))
        {
          v -= UmweltbedingteDruckaenderung;
        }
      }
      else
      {
        v = double.NaN;
      }

      var change = v.CompareTo(TatsaechlicheDruckaenderung) != 0;
      TatsaechlicheDruckaenderung = v;
      return change;
    }

    /// <summary>
    /// Rule 469 takes 1.4/1000 of the absolute start pressure, and only while evaluating. Example:
    /// 4013.25 mbar gives about 5.62 mbar, converted into the sensor unit. Outside evaluation the
    /// stored limit stays. Fixed limits are 50 mbar for 468, 470 and 471, 7 mbar for 473 and 474
    /// and 30 mbar for 472. Rule 467 keeps its limit.
    /// </summary>
    private bool AktualisiereZulaessigeDichheitsdruckaenderung(bool evaluation)
    {
      bool change = false;
      var unit = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
      double variable = double.NaN;
      double fix = double.NaN;
      bool set = false;

      switch (data.Vorschrift)
      {
        case 469:
          if (evaluation) // in der Auswertung nach Anfangsdruck
          {
            variable = Absolutdruckwert(TestTimeStep.Start, "mbar");
            if (NORDELIX.Sys.Core.IsValid(variable))
            {
              variable = Math.Abs(variable * 1.4 / 1000);
              variable = Core.Druckumrechnung(variable, "mbar", unit);
              set = true;
            }
          }
          break;
        case 468:
        case 470:
        case 471:
          fix = Core.Druckumrechnung(50, "mbar", unit);
          set = true;
          break;
        case 473:
        case 474:
          fix = Core.Druckumrechnung(7, "mbar", unit);
          set = true;
          break;
        case 472:
          fix = Core.Druckumrechnung(30, "mbar", unit);
          set = true;
          break;
      }

      if (set)
      {
        // Validate takes the computed 469 value when it is valid and falls back to the fixed
        // limit.
        var val = NORDELIX.Sys.Core.Validate(variable, fix);
        change = val.CompareTo(ZulaessigeDichtheitsdruckaenderung) != 0;
        ZulaessigeDichtheitsdruckaenderung = val;
      }
      return change;
    }

    /// <summary>
    /// Reads the outside temperature at the effective tightness start and at the end, with the
    /// stored values as fallbacks. The temperature change is refreshed in any case.
    /// </summary>
    private bool AktualisiereDichtheitstemperaturwerte()
    {
      var t = MitVerlaengerung ? Verlaengerung : Dichtheitstestbeginn;
      double start = device.HoleWert(Temperatursensor, t, Dichtheitsstarttemperatur);
      double end = device.HoleWert(Temperatursensor, Dichtheitstestende, Dichtheitsendtemperatur);
      var change = (Dichtheitsstarttemperatur.CompareTo(start) != 0) || (Dichtheitsendtemperatur.CompareTo(end) != 0);
      if (change)
      {
        Dichtheitsstarttemperatur = start;
        Dichtheitsendtemperatur = end;
      }
      change |= AktualisiereDichtheitstemperaturaenderung();
      return change;
    }

    private bool AktualisiereDichtheitstemperaturaenderung()
    {
      bool change;
      Dichtheitstemperaturaenderung = BildeDifferenz(Dichtheitsendtemperatur, Dichtheitsstarttemperatur, Dichtheitstemperaturaenderung, out change);
      return change;
    }

    /// <summary>
    /// For rule 469 only: the Verlegeart 2 share times the temperature change. Example: 25 % of −2
    /// K is −0.5 K. Every other rule, or a missing share, gives NaN. ConvertTo_NORDELIX3 stores it
    /// as the start value of row 0.
    /// </summary>
    private double Dichtheitstemperaturaenderungsanteil
    {
      get
      {
        switch (data.Vorschrift)
        {
          case 469:
            try
            {
              var t1 = Dichtheitstemperaturaenderung;
              var v = RelativerVolumenanteil();
              if (NORDELIX.Sys.Core.IsValid(t1) && NORDELIX.Sys.Core.IsPositiveFloat(v))
              {
                return v / 100 * t1;
              }
            }
            catch
            {
              break;
            }
            break;
        }
        return double.NaN;
      }
    }

    /// <summary>
    /// For each section, reads its own temperature sensor and its five Werte entries at the
    /// effective tightness start and at the end. Werte[j].Index holds a sensor number. Unavailable
    /// sensors keep their stored values, and stored values serve as fallbacks for the readings.
    /// </summary>
    public bool AktualisiereAbschnitttemperaturen()
    {
      bool change = false;

      var t = MitVerlaengerung ? Verlaengerung : Dichtheitstestbeginn;
      double val;
      int n = Abschnitte.Count;
      for (int i = 0; i < n; i++)
      {
        var abschnitt = (Section)Abschnitte[i];
        if (abschnitt != null)
        {
          if (device.Sensoren.Available(abschnitt.Temperatursensor))
          {
            val = device.HoleWert(abschnitt.Temperatursensor, t, abschnitt.Temperaturstartwert);
            change |= val.CompareTo(abschnitt.Temperaturstartwert) != 0;
            abschnitt.Temperaturstartwert = val;

            val = device.HoleWert(abschnitt.Temperatursensor, Dichtheitstestende, abschnitt.Temperaturendwert);
            change |= val.CompareTo(abschnitt.Temperaturendwert) != 0;
            abschnitt.Temperaturendwert = val;
          }
          // Werte 1 to 5 are used; Werte[0] is not touched here.
          for (int j = 1; j <= 5; j++)
          {
            var wert = abschnitt.Data.Werte[j];
            if (device.Sensoren.Available(wert.Index))
            {
              val = device.HoleWert(wert.Index, t, wert.Wert1);
              change |= val.CompareTo(wert.Wert1) != 0;
              wert.Wert1 = val;

              val = device.HoleWert(wert.Index, Dichtheitstestende, wert.Wert2);
              change |= val.CompareTo(wert.Wert2) != 0;
              wert.Wert2 = val;
            }
          }
        }
      }
      return change;
    }

    #endregion

    #region Ablasstest

    /// <summary>
    /// The drain test ends where the tightness test begins, so the end pressure is read at
    /// Dichtheitstestbeginn. No fallback is passed. The difference is end minus start, so a
    /// pressure drop gives a negative value.
    /// </summary>
    private bool AktualisiereAblassdruckwerte()
    {
      double start = device.HoleWert(Drucksensor, Ablasstestbeginn);
      double end = device.HoleWert(Drucksensor, Dichtheitstestbeginn);
      var change = (Ablassstartdruck.CompareTo(start) != 0) || (Ablassenddruck.CompareTo(end) != 0);
      if (change)
      {
        Ablassstartdruck = start;
        Ablassenddruck = end;
      }

      bool c;
      GemesseneAblassdruckaenderung = BildeDifferenz(Ablassenddruck, Ablassstartdruck, GemesseneAblassdruckaenderung, out c);
      return change || c;
    }

    /// <summary>
    /// Volume drained is the end reading minus the start reading at the same two marks. Without a
    /// volume sensor, or with either reading invalid, the stored volume stays and false is
    /// returned.
    /// </summary>
    private bool AktualisiereAblassvolumen()
    {
      if (Volumensensor > 0)
      {
        var  start = device.HoleWert(Volumensensor, Ablasstestbeginn);
        double end = device.HoleWert(Volumensensor, Dichtheitstestbeginn);
        if (NORDELIX.Sys.Core.IsValid(start) && NORDELIX.Sys.Core.IsValid(end))
        {
          var v = end - start;
          var change = GemessenesAblassvolumen.CompareTo(v) != 0;
          if (change)
          {
            GemessenesAblassvolumen = v;
          }
          return change;
        }
      }
      return false;
    }

    #endregion

    /// <summary>
    /// Order matters here. Tightness pressures and section temperatures come before the
    /// temperature-caused change, which needs the absolute start and the mean temperatures; that
    /// change comes before the corrected change; the 469 limit comes last because it needs the
    /// absolute start pressure. Strength steps run only for strength rules and drain steps only for
    /// 469.
    /// </summary>
    public override void AktualisierePruefungsvorgaben(bool VorschriftGewechselt = true)
    {
      // A missing or non-positive air pressure would break the absolute-pressure chain, so it is
      // reset to 1013.25 mbar first.
      if (!NORDELIX.Sys.Core.IsPositiveFloat(this.AtmosphaerischerDruck, false))
      {
        this.AtmosphaerischerDruck = 1013.25;
      }

      if (MitFestigkeitstest)
      {
        this.AktualisiereFestigkeitspruefdruck();
        this.AktualisiereFestigkeitsruhezeit();
        this.AktualisiereFestigkeitspruefzeit();
        this.AktualisiereFestigkeitsdruckwerte();
        this.AktualisiereFestigkeitstemperaturwerte();
        this.AktualisiereZulaessigeFestigkeitsdruckaenderung();
        this.AktualisiereDichheitsruhedruckwert();
      }
      if (MitAblasstest)
      {
        this.AktualisiereAblassdruckwerte();
        this.AktualisiereAblassvolumen();
      }

      this.AktualisiereDichheitsruhezeit();
      this.AktualisiereDichheitspruefzeit();
      this.AktualisiereDichtheitspruefdruck();
      this.AktualisiereDichtheitsdruckwerte();
      this.AktualisiereDichtheitstemperaturwerte();
      this.AktualisiereAbschnitttemperaturen();
      this.AktualisiereUmweltdruckaenderung();
      this.AktualisiereTatsaechlicheDichheitsdruckaenderung();
      this.AktualisiereZulaessigeDichheitsdruckaenderung(data.Variante == Variation.Auswertung);
    }

    public override bool IstBewertbar
    {
      get { return true; }
    }

    public override int TestSensor
    {
      get { return Drucksensor; }
    }

    /// <summary>
    /// Both stages are rebuilt from scratch, so earlier flags do not persist.
    /// </summary>
    public override void AktualisiereBewertung()
    {
      Festigkeitstestbewertung = ErmittleFestigkeitsbewertung();
      Dichtheitstestbewertung = ErmittleDichtheitsbewertung();
    }

    /// <summary>
    /// Stays Bewertung.leer unless this is an evaluation. Absolute values are compared: measured
    /// −12 against allowed 10 gives groesser. ausserhalb is added when the pressure at the strength
    /// start is below the preset, and zuKurz when the marked span is shorter than the preset
    /// duration.
    /// </summary>
    public Bewertung ErmittleFestigkeitsbewertung()
    {
      var result = Bewertung.leer;

      if (IstAuswertung)
      {
        double v1, v2;

        if (NORDELIX.Sys.Core.IsValid(GemesseneFestigkeitsdruckaenderung) && NORDELIX.Sys.Core.IsValid(ZulaessigeFestigkeitsdruckaenderung))
        {
          v1 = Math.Abs(GemesseneFestigkeitsdruckaenderung);
          v2 = Math.Abs(ZulaessigeFestigkeitsdruckaenderung);
          result |= v1.CompareTo(v2) < 0 ? Bewertung.kleiner : v1.CompareTo(v2) > 0 ? Bewertung.groesser : Bewertung.gleich;
        }

        v1 = device.HoleWert(Drucksensor, Festigkeitstestbeginn);
        v2 = Festigkeitspruefdruck;
        if (NORDELIX.Sys.Core.IsValid(v1) && NORDELIX.Sys.Core.IsValid(v2) && v1.CompareTo(v2) < 0)
        {
          result |= Bewertung.ausserhalb;
        }

        if (PhaseIstBestimmt(Festigkeitstestbeginn, Festigkeitstestende) && Festigkeitspruefzeit >= 0)
        {
          if ((Festigkeitstestende - Festigkeitstestbeginn).TotalSeconds.CompareTo(Festigkeitspruefzeit) < 0)
          {
            result |= Bewertung.zuKurz;
          }
        }
      }

      return result;
    }

    public Bewertung ErmittleDichtheitsbewertung()
    {
      var result = Bewertung.leer;

      if (IstAuswertung)
      {
        double v1, v2;

        // The corrected change is recomputed first, so the rating uses the current measured and
        // temperature values.
        AktualisiereTatsaechlicheDichheitsdruckaenderung();

        if (NORDELIX.Sys.Core.IsValid(TatsaechlicheDruckaenderung))
        {
          // Outside min/max mode a positive corrected change is flagged as Druckanstieg and skips
          // the limit comparison. In min/max mode the change is compared by absolute value like a
          // drop. Example: −0.35 against a limit of 5.62 gives kleiner.
          if (TatsaechlicheDruckaenderung.CompareTo(0) > 0 && !ModusMinMaxDruck)
          {
            result |= Bewertung.Druckanstieg;
          }
          else if (NORDELIX.Sys.Core.IsValid(ZulaessigeDichtheitsdruckaenderung))
          {
            v1 = Math.Abs(TatsaechlicheDruckaenderung);
            v2 = Math.Abs(ZulaessigeDichtheitsdruckaenderung);
            result |= v1.CompareTo(v2) < 0 ? Bewertung.kleiner : v1.CompareTo(v2) > 0 ? Bewertung.groesser : Bewertung.gleich;
          }
        }

        // Records that the temperature correction was applied; Ergebnistext picks a different
        // template because of it.
        if (IstPraezisionsverfahren && NORDELIX.Sys.Core.IsValid(UmweltbedingteDruckaenderung))
        {
          result |= Bewertung.Temperatur;
        }

        v1 = device.HoleWert(Drucksensor, Dichtheitstestbeginn);
        v2 = Dichtheitspruefdruck;
        if (NORDELIX.Sys.Core.IsValid(v1) && NORDELIX.Sys.Core.IsValid(v2) && v1.CompareTo(v2) < 0)
        {
          result |= Bewertung.ausserhalb;
        }

        if (PhaseIstBestimmt(Dichtheitstestbeginn, Dichtheitstestende) && Dichtheitspruefzeit >= 0)
        {
          if ((Dichtheitstestende - Dichtheitstestbeginn).TotalSeconds.CompareTo(Dichtheitspruefzeit) < 0)
          {
            result |= Bewertung.zuKurz;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// The short form checks the strength rating first, and a strength message gets the strength
    /// label appended. The tightness text is used only when the strength test produced none. In the
    /// tightness check, ausserhalb wins over zuKurz, then Druckanstieg counts as tight, then the
    /// limit comparison decides.
    /// </summary>
    public override string Ergebnistext(bool inshort = false)
    {
      string s = "";

      if (inshort)
      {
        if (MitFestigkeitstest)
        {
          var bewertung = Festigkeitstestbewertung;
          if ((bewertung & Bewertung.ausserhalb) > 0)
          {
            s = Localization.Text(IDS.PruefdruckAusserhalbDerPruefvorgabe);
          }
          else if ((bewertung & Bewertung.zuKurz) > 0)
          {
            s = Localization.Text(IDS.PruefzeitNichtEingehalten);
          }
          else if ((bewertung & Bewertung.gleich) == Bewertung.groesser)
          {
            s = Localization.Text(IDS.NachPruefnormUndicht);
          }
        }
        if (string.IsNullOrEmpty(s))
        {
          var bewertung = Dichtheitstestbewertung;

          if ((bewertung & Bewertung.ausserhalb) > 0)
          {
            s = Localization.Text(IDS.PruefdruckAusserhalbDerPruefvorgabe);
          }
          else if ((bewertung & Bewertung.zuKurz) > 0)
          {
            s = Localization.Text(IDS.PruefzeitNichtEingehalten);
          }
          else if ((bewertung & Bewertung.Druckanstieg) > 0)
          {
            s = Localization.Text(IDS.NachPruefnormDicht);
          }
          else
          {
            switch (bewertung & Bewertung.gleich)
            {
              case Bewertung.kleiner:
              case Bewertung.gleich:
                s = Localization.Text(IDS.NachPruefnormDicht);
                break;
              case Bewertung.groesser:
                s = Localization.Text(IDS.NachPruefnormUndicht);
                break;
            }
          }
        }
        else
        {
          s += " (" + Localization.Text(IDS.Vorpruefung) + ")";
        }
      }
      else if (MitFestigkeitstest)
      {
        var b1 = Festigkeitstestbewertung;

        // Maps the comparison to 1 (kleiner or gleich), −1 (groesser) or 0 (no comparison). The
        // two-stage text is chosen from these values.
        var v1 = 0;
        switch (b1 & Bewertung.gleich)
        {
          case Bewertung.kleiner:
            v1 = 1;
            break;
          case Bewertung.gleich:
            v1 = 1;
            break;
          case Bewertung.groesser:
            v1 = -1;
            break;
        }

        // Uses the formatted detail of entry 10009. When it is empty, a 20-dot blank with the unit
        // stands in, so the template always gets a value.
        var s1 = GetDetail(10009);
        if (string.IsNullOrEmpty(s1))
        {
          s1 = $"{new string('.', 20)} {GetUnit(10009)}";
        }

        var b2 = Dichtheitstestbewertung;

        var v2 = 0;
        switch (b2 & Bewertung.gleich)
        {
          case Bewertung.kleiner:
            v2 = 1;
            break;
          case Bewertung.gleich:
            v2 = 1;
            break;
          case Bewertung.groesser:
            v2 = -1;
            break;
        }

        var s2 = GetDetail(10035);
        if (string.IsNullOrEmpty(s2))
        {
          s2 = $"{new string('.', 20)} {GetUnit(10035)}";
        }

        // A failed stage takes precedence. Both tight gives the tight text, and any remaining mix
        // with an unknown rating gets the unknown text with two blanks.
        if (v1 < 0 && v2 < 0)
        {
          s = Localization.Text(IDS.Ergebnis_GuW_VP_HP_undicht);
        }
        else if (v1 < 0)
        {
          s = Localization.Text(IDS.Ergebnis_G469_B3E_VP_undicht);
        }
        else if (v2 < 0)
        {
          s = Localization.Text(IDS.Ergebnis_G469_B3E_HP_undicht);
        }
        else if (v1 > 0 && v2 > 0)
        {
          s = Localization.Text(IDS.Ergebnis_GuW_VP_HP_dicht);
        }
        else
        {
          s = FormatDelphiString(Localization.Text(IDS.Ergebnis_GuW_VP_HP_unbekannt), new string[] { $"{new string('.', 20)}", $"{new string('.', 20)}" });
        }

        // The measured changes of both stages fill the template's placeholders, and the verdict is
        // appended after a space.
        s = FormatDelphiString(Localization.Text(IDS.Ergebnis_G469_B3E), new string[] { s1, s2 }) + " " + s;
      }
      else
      {
        // Single-stage rules use the corrected change of entry 10035. The template with the
        // temperature note is used when the Temperatur flag is set.
        var b = Dichtheitstestbewertung;

        var s1 = this.GetDetail(10035);
        if (string.IsNullOrEmpty(s1))
        {
          s1 = $"{new string('.', 20)} {GetUnit(10035)}";
        }

        s = FormatDelphiString(Localization.Text((b & Bewertung.Temperatur) > 0 ? IDS.Ergebnis_G469_B3E_E : IDS.Ergebnis_G469_B3E_N), new string[] { s1 });
        // No comparison phrase is added when the pressure or duration check failed. A pressure
        // rise without a comparison is reported with the smaller-than phrase.
        if ((b & Bewertung.ausserhalb) == 0 && (b & Bewertung.zuKurz) == 0)
        {
          switch (b & Bewertung.gleich)
          {
            case Bewertung.kleiner:
              s += " " + Localization.Text(IDS.Ergebnis_GuW_Kleiner);
              break;
            case Bewertung.groesser:
              s += " " + Localization.Text(IDS.Ergebnis_GuW_Groesser);
              break;
            case Bewertung.gleich:
              s += " " + Localization.Text(IDS.Ergebnis_GuW_Gleich);
              break;
            default:
              if ((b & Bewertung.Druckanstieg) > 0)
              {
                s += " " + Localization.Text(IDS.Ergebnis_GuW_Kleiner);
              }
              else
              {
                s += " " + FormatDelphiString(Localization.Text(IDS.Ergebnis_GuW_Unbekannt), new string[] { $"{new string('.',20)}", $"{new string('.', 20)}" });
              }
              break;
          }
        }
      }

      return s;
    }

    /// <summary>
    /// Dispatches first on the entry ID, then on the requested function. Unhandled functions and
    /// unknown IDs go to the base class. Set only stores the value; dependent values are recomputed
    /// when the caller asks for Consequence.
    /// </summary>
    public override void ParamFunc(ParamArgs args)
    {
      switch (args.ID)
      {
        #region G 469: Druck- und Temperatursensor

        // Entries 2002 to 2007 select sensors by list index. Get and Set translate between that
        // index and the stored sensor number.
        case 2002: // Drucksensor
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.FixedList;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Drucksensor);
              break;
            case PFCT.Detail:
              args.TextVal = device.Sensoren.TitleOfNumber(Drucksensor);
              break;
            case PFCT.Options:
              args.Options = device.Sensoren.Titles;
              break;
            case PFCT.Get:
              args.IntVal = device.Sensoren.IndexOfNumber(Drucksensor);
              break;
            case PFCT.Set:
              Drucksensor = device.Sensoren.NumberOfIndex(args.IntVal);
              break;
            // Every pressure preset and limit is stored in the pressure sensor's unit, so a new
            // sensor recomputes them all. The order is strength preset, strength values, strength
            // limit, then tightness preset, pressures, temperature-caused change, corrected
            // change, limit and finally the drain values.
            case PFCT.Consequence:
              // Folgen für den Festigkeitstest
              AktualisiereFestigkeitspruefdruck();
              UpdateEntry(2014);
              UpdateEntry(10005);
              AktualisiereFestigkeitsdruckwerte();
              UpdateEntry(10007);
              UpdateEntry(10008);
              UpdateEntry(10009);
              AktualisiereZulaessigeFestigkeitsdruckaenderung();
              UpdateEntry(2017);
              UpdateEntry(10010);
              // Folgen für den Dichtheitstest
              AktualisiereDichtheitspruefdruck();
              UpdateEntry(2019);
              UpdateEntry(10021);
              AktualisiereDichtheitsdruckwerte();
              UpdateEntry(10028);
              UpdateEntry(10030);
              UpdateEntry(10032);
              AktualisiereUmweltdruckaenderung();
              UpdateEntry(10034);
              AktualisiereTatsaechlicheDichheitsdruckaenderung();
              UpdateEntry(10035);
              AktualisiereZulaessigeDichheitsdruckaenderung(data.Variante == Variation.Auswertung);
              UpdateEntry(2023);
              UpdateEntry(10033);
              AktualisiereAblassdruckwerte();
              UpdateEntry(10040);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2003: // Absolutdruck
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.State;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Absolutdruck);
              break;
            case PFCT.Get:
              args.StateVal = IstAbsolutdruck;
              break;
            case PFCT.Set:
              IstAbsolutdruck = args.StateVal;
              break;
            // The absolute pressures of entry 10030 change with this flag, so that entry is
            // refreshed unconditionally. The dependent values follow in chain order.
            case PFCT.Consequence:
              UpdateEntry(10030);
              if (AktualisiereGemesseneDichtheitsdruckaenderung())
              {
                UpdateEntry(10032);
              }
              if (AktualisiereUmweltdruckaenderung())
              {
                UpdateEntry(10034);
              }
              if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
              {
                UpdateEntry(10035);
              }
              AktualisiereZulaessigeDichheitsdruckaenderung(data.Variante == Variation.Auswertung);
              UpdateEntry(2023);
              UpdateEntry(10033);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2004: // Luftdrucksensor
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.FixedList;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Luftdrucksensor);
              break;
            case PFCT.Detail:
              args.TextVal = device.Sensoren.TitleOfNumber(Luftdrucksensor);
              break;
            case PFCT.Options:
              args.Options = device.Sensoren.Titles;
              break;
            case PFCT.Get:
              args.IntVal = device.Sensoren.IndexOfNumber(Luftdrucksensor);
              break;
            case PFCT.Set:
              Luftdrucksensor = device.Sensoren.NumberOfIndex(args.IntVal);
              break;
            case PFCT.Consequence:
              UpdateEntry(10029);
              UpdateEntry(10030);
              if (AktualisiereGemesseneDichtheitsdruckaenderung())
              {
                UpdateEntry(10032);
              }
              if (AktualisiereUmweltdruckaenderung())
              {
                UpdateEntry(10034);
              }
              if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
              {
                UpdateEntry(10035);
              }
              AktualisiereZulaessigeDichheitsdruckaenderung(data.Variante == Variation.Auswertung);
              UpdateEntry(2023);
              UpdateEntry(10033);
              // In evaluations the parameter page is refreshed, because the visibility of entry
              // 2005 depends on whether an air sensor is available.
              if (data.Variante == Variation.Auswertung)
              {
                UpdatePage(2000);
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2005: // Luftdruck
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Luftdruck);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = -1;
              break;
            case PFCT.Unit:
              args.TextVal = "mbar";
              break;
            // The manual air pressure is shown and editable only while no air sensor is available;
            // with a sensor its readings are used instead.
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID) && !device.Sensoren.Available(Luftdrucksensor);
              break;
            case PFCT.Editable:
              args.StateVal = !device.Sensoren.Available(Luftdrucksensor);
              break;
            case PFCT.Get:
              args.FloatVal = AtmosphaerischerDruck;
              break;
            case PFCT.Set:
              AtmosphaerischerDruck = args.FloatVal;
              break;
            case PFCT.Consequence:
              UpdateEntry(10029);
              UpdateEntry(10030);
              if (AktualisiereGemesseneDichtheitsdruckaenderung())
              {
                UpdateEntry(10032);
              }
              if (AktualisiereUmweltdruckaenderung())
              {
                UpdateEntry(10034);
              }
              if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
              {
                UpdateEntry(10035);
              }
              AktualisiereZulaessigeDichheitsdruckaenderung(data.Variante == Variation.Auswertung);
              UpdateEntry(10033);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2006: // Temperatursensor
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.FixedList;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              // For the precision rule this sensor measures the outside temperature, and section
              // temperatures come from the section pages.
              args.TextVal = IstPraezisionsverfahren ? Localization.Text(IDS.Aussentemperatursensor) : Localization.Text(IDS.Temperatursensor);
              break;
            case PFCT.Detail:
              args.TextVal = device.Sensoren.TitleOfNumber(Temperatursensor);
              break;
            case PFCT.Options:
              args.Options = device.Sensoren.Titles;
              break;
            case PFCT.Get:
              args.IntVal = device.Sensoren.IndexOfNumber(Temperatursensor);
              break;
            case PFCT.Set:
              Temperatursensor = device.Sensoren.NumberOfIndex(args.IntVal);
              break;
            case PFCT.Consequence:
              AktualisiereFestigkeitstemperaturwerte();
              UpdateEntry(10011);
              if (AktualisiereDichtheitstemperaturwerte())
              {
                UpdateEntry(10024);
                UpdateEntry(10025);
              }
              if (AktualisiereUmweltdruckaenderung())
              {
                UpdateEntry(10034);
              }
              if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
              {
                UpdateEntry(10035);
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2007: // Sensor Ablassvolumen
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.FixedList;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Ablassvolumensensor);
              break;
            case PFCT.Detail:
              args.TextVal = device.Sensoren.TitleOfNumber(Volumensensor);
              break;
            case PFCT.Options:
              args.Options = device.Sensoren.Titles;
              break;
            case PFCT.Get:
              args.IntVal = device.Sensoren.IndexOfNumber(Volumensensor);
              break;
            case PFCT.Set:
              Volumensensor = device.Sensoren.NumberOfIndex(args.IntVal);
              break;
            // Only the drain volume depends on this sensor, so only entry 10041 may need a
            // refresh.
            case PFCT.Consequence:
              if (AktualisiereAblassvolumen())
              {
                UpdateEntry(10041);
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        #endregion

        #region Abschnitt

        // Length, diameter, wall thickness, nominal size and the exposed share all end in
        // AktualisierePruefungsparameter, because they change the volume and with it the test time
        // and temperature share.
        case 2008: // Gesamtlänge
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Laenge);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID);
              break;
            case PFCT.Digits:
              args.IntVal = 2;
              break;
            case PFCT.Unit:
              args.TextVal = "m";
              break;
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID);
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = this.Gesamtlaenge;
              break;
            case PFCT.Set:
              this.Gesamtlaenge = args.FloatVal;
              break;
            case PFCT.Consequence:
              this.AktualisierePruefungsparameter();
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2009: // Global: Durchmesser
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Durchmesser);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID);
              break;
            case PFCT.Digits:
              args.IntVal = 1;
              break;
            case PFCT.Unit:
              args.TextVal = "mm";
              break;
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID);
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              // Goes through Einzeldurchmesser, so the value belongs to section 0 and reads as NaN
              // when missing or negative.
              args.FloatVal = this.Einzeldurchmesser;
              break;
            case PFCT.Set:
              this.Einzeldurchmesser = args.FloatVal;
              break;
            case PFCT.Consequence:
              this.AktualisierePruefungsparameter();
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2011: // Global: Wanddicke
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Wanddicke);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID);
              break;
            case PFCT.Digits:
              args.IntVal = 1;
              break;
            case PFCT.Unit:
              args.TextVal = "mm";
              break;
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID);
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = this.Einzelwanddicke;
              break;
            case PFCT.Set:
              this.Einzelwanddicke = args.FloatVal;
              break;
            case PFCT.Consequence:
              this.AktualisierePruefungsparameter();
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2010: // Global: Nennweite
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Nennweite);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID);
              break;
            case PFCT.Digits:
              args.IntVal = 1;
              break;
            case PFCT.Unit:
              args.TextVal = "";
              break;
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID);
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = this.Einzelnennweite;
              break;
            case PFCT.Set:
              this.Einzelnennweite = args.FloatVal;
              break;
            case PFCT.Consequence:
              this.AktualisierePruefungsparameter();
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2012: // freiliegender Anteil
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.freiliegend);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID);
              break;
            case PFCT.Digits:
              args.IntVal = 2;
              break;
            case PFCT.Unit:
              args.TextVal = "%";
              break;
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID);
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = this.FreiliegendVonHand;
              break;
            case PFCT.Set:
              this.FreiliegendVonHand = args.FloatVal;
              break;
            case PFCT.Consequence:
              this.AktualisierePruefungsparameter();
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;
        #endregion

        #region Festigkeitstest

        // Category entries are headings: not editable and without a value. The same handler serves
        // the parameter and evaluation page IDs.
        case 2013: // Festigkeitstest
        case 10001:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Category;
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Vorpruefung);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Moving either strength mark changes the range that is read, so pressures, their
        // difference and temperatures are re-read and their entries refreshed.
        case 10003: // Beginn Festigkeitspruefung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.TimeMark;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Beginn);
              break;
            case PFCT.Detail:
              args.TextVal = Festigkeitstestbeginn.ToString("G");
              break;
            case PFCT.Get:
              args.DateTimeVal = Festigkeitstestbeginn;
              break;
            case PFCT.Set:
              this.Festigkeitstestbeginn = args.DateTimeVal;
              break;
            case PFCT.Consequence:
              AktualisiereFestigkeitsdruckwerte();
              UpdateEntry(10007);
              UpdateEntry(10008);
              UpdateEntry(10009);
              AktualisiereFestigkeitstemperaturwerte();
              UpdateEntry(10011);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10004: // Ende Festigkeitspruefung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.TimeMark;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Ende);
              break;
            case PFCT.Detail:
              args.TextVal = Festigkeitstestende.ToString("G");
              break;
            case PFCT.Get:
              args.DateTimeVal = Festigkeitstestende;
              break;
            case PFCT.Set:
              this.Festigkeitstestende = args.DateTimeVal;
              break;
            case PFCT.Consequence:
              AktualisiereFestigkeitsdruckwerte();
              UpdateEntry(10007);
              UpdateEntry(10008);
              UpdateEntry(10009);
              AktualisiereFestigkeitstemperaturwerte();
              UpdateEntry(10011);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // The same value is served under a parameter page ID and an evaluation page ID. Digits −1
        // is passed on, while the unit follows the pressure sensor.
        case 2014: // Prüfdruck
        case 10005:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Pruefdruck);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = -1;
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = Festigkeitspruefdruck;
              break;
            case PFCT.Set:
              Festigkeitspruefdruck = args.FloatVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Durations are stored in seconds and displayed as hhh:mm:ss.
        case 2015: // Beruhigungszeit
        case 10002:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Duration;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Beruhigungszeit);
              break;
            case PFCT.Unit:
              args.TextVal = "hhh:mm:ss";
              break;
            case PFCT.Digits:
              args.IntVal = 3;
              break;
            case PFCT.Detail:
              args.TextVal = NORDELIX.Sys.Text.SecondsToStr(Festigkeitsruhezeit, NORDELIX.Sys.TimeFormat.hhhmmss);
              break;
            case PFCT.Get:
              args.IntVal = Festigkeitsruhezeit;
              break;
            case PFCT.Set:
              Festigkeitsruhezeit = args.IntVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2016: // Prüfzeit
        case 10006:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Duration;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Pruefzeit);
              break;
            case PFCT.Unit:
              args.TextVal = "hhh:mm:ss";
              break;
            case PFCT.Digits:
              args.IntVal = 3;
              break;
            case PFCT.Detail:
              args.TextVal = NORDELIX.Sys.Text.SecondsToStr(Festigkeitspruefzeit, NORDELIX.Sys.TimeFormat.hhhmmss);
              break;
            case PFCT.Get:
              args.IntVal = Festigkeitspruefzeit;
              break;
            case PFCT.Set:
              Festigkeitspruefzeit = args.IntVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Read-only result filled by AktualisiereFestigkeitsdruckwerte. In min/max mode it holds
        // the earlier extreme rather than the minimum.
        case 10007: // Minimaldruck
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = $"{Localization.Text(IDS.Druck)}: {Localization.Text(IDS.Minimalwert)}";
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal = Festigkeitsminimaldruck;
              break;
            case PFCT.Set:
              Festigkeitsminimaldruck = args.FloatVal;
              break;
            case PFCT.Consequence:
              if (AktualisiereZulaessigeFestigkeitsdruckaenderung())
              {
                UpdateEntry(10010);
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10008: // Maximaldruck
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = $"{Localization.Text(IDS.Druck)}: {Localization.Text(IDS.Maximalwert)}";
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal = Festigkeitsmaximaldruck;
              break;
            case PFCT.Set:
              Festigkeitsmaximaldruck = args.FloatVal;
              break;
            case PFCT.Consequence:
              if (AktualisiereGemesseneFestigkeitsdruckaenderung())
              {
                UpdateEntry(10009);
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10009: // Gemessene Druckänderung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.GemesseneDruckaenderung);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal = GemesseneFestigkeitsdruckaenderung;
              break;
            case PFCT.Set:
              GemesseneFestigkeitsdruckaenderung = args.FloatVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2017: // Zuässige Druckänderung
        case 10010:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.ZulaessigeDruckaenderung);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = ZulaessigeFestigkeitsdruckaenderung;
              break;
            case PFCT.Set:
              ZulaessigeFestigkeitsdruckaenderung = args.FloatVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // A range entry: FloatVal1 and FloatVal2 carry start and end, shown joined by "...".
        case 10011: // Temperatur Festigkeitspruefung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Range;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Temperatur);
              break;
            case PFCT.Detail:
              args.TextVal = RangeAsDetail(args.ID, "...");
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Temperatursensor, 2);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Temperatursensor, "°C");
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal1 = Festigkeitsstarttemperatur;
              args.FloatVal2 = Festigkeitsendtemperatur;
              break;
            case PFCT.Set:
              Festigkeitsstarttemperatur = args.FloatVal1;
              Festigkeitsendtemperatur = args.FloatVal2;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;
        #endregion

        #region Dichtheitstest

        case 10012: // Ruhephase
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Category;
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Ruhephase);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Moving the rest mark re-reads the rest pressure. Its entry is refreshed only when the
        // value changed.
        case 10013: // Beginn Ruhephase
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.TimeMark;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Beginn);
              break;
            case PFCT.Detail:
              args.TextVal = Ruhephase.ToString("G");
              break;
            case PFCT.Get:
              args.DateTimeVal = Ruhephase;
              break;
            case PFCT.Set:
              Ruhephase = args.DateTimeVal;
              break;
            case PFCT.Consequence:
              if (AktualisiereDichheitsruhedruckwert())
              {
                UpdateEntry(10014);
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10014: // Druck Ruhephase
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Druck);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal = Dichtheitsruhedruckwert;
              break;
            case PFCT.Set:
              Dichtheitsruhedruckwert = args.FloatVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10016: // Hauptpruefung
        case 2018:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Category;
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Hauptpruefung);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // One handler serves the tightness start, extension and end marks. Each of them bounds the
        // tightness readings, so the consequences re-read temperatures, section temperatures,
        // pressures and the precision chain.
        case 10017: // Beginn + Verlaengerung + Ende
        case 10019:
        case 10020:
          {
            switch (args.Func)
            {
              case PFCT.Type:
                args.Type = ParamType.TimeMark;
                break;
              case PFCT.Editable:
                args.StateVal = true;
                break;
              case PFCT.Title:
                switch (args.ID)
                {
                  case 10017:
                    args.TextVal = Localization.Text(IDS.Beginn);
                    break;
                  case 10019:
                    args.TextVal = Localization.Text(IDS.Verlaengerung);
                    break;
                  case 10020:
                    args.TextVal = Localization.Text(IDS.Ende);
                    break;
                }
                break;
              case PFCT.Detail:
                switch (args.ID)
                {
                  case 10017:
                    args.TextVal = Dichtheitstestbeginn.ToString("G");
                    break;
                  case 10019:
                    args.TextVal = Verlaengerung.ToString("G");
                    break;
                  case 10020:
                    args.TextVal = Dichtheitstestende.ToString("G");
                    break;
                }
                break;
              case PFCT.Get:
                switch (args.ID)
                {
                  case 10017:
                    args.DateTimeVal = Dichtheitstestbeginn;
                    break;
                  case 10019:
                    args.DateTimeVal = Verlaengerung;
                    break;
                  case 10020:
                    args.DateTimeVal = Dichtheitstestende;
                    break;
                }
                break;
              case PFCT.Set:
                switch (args.ID)
                {
                  case 10017:
                    Dichtheitstestbeginn = args.DateTimeVal;
                    break;
                  case 10019:
                    Verlaengerung = args.DateTimeVal;
                    break;
                  case 10020:
                    Dichtheitstestende = args.DateTimeVal;
                    break;
                }
                break;
              case PFCT.Consequence:
                if (AktualisiereDichtheitstemperaturwerte())
                {
                  UpdateEntry(10024);
                  UpdateEntry(10025);
                }
                if (IstPraezisionsverfahren)
                {
                  if (AktualisiereAbschnitttemperaturen())
                  {
                    UpdateEntry(10026);
                    UpdateEntry(10027);
                  }
                }
                // Only the tightness start also ends the drain test, so drain values are re-read
                // just for that mark under rule 469.
                if (MitAblasstest && args.ID == 10017)
                {
                  if (AktualisiereAblassdruckwerte())
                  {
                    UpdateEntry(10040);
                  }
                  if (AktualisiereAblassvolumen())
                  {
                    UpdateEntry(10041);
                  }
                }
                if (AktualisiereDichtheitsdruckwerte())
                {
                  UpdateEntry(10028);
                  UpdateEntry(10032);
                  if (IstPraezisionsverfahren)
                  {
                    UpdateEntry(10029);
                    UpdateEntry(10030);
                  }
                }
                if (IstPraezisionsverfahren)
                {
                  if (AktualisiereUmweltdruckaenderung())
                  {
                    UpdateEntry(10034);
                  }
                  if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
                  {
                    UpdateEntry(10035);
                  }
                  // Passes true for evaluation, so rule 469 derives its limit from the new
                  // absolute start pressure.
                  if (AktualisiereZulaessigeDichheitsdruckaenderung(true))
                  {
                    UpdateEntry(10033);
                  }
                }
                break;
              default:
                base.ParamFunc(args);
                break;
            }
          }
          break;

        // The extension changes which mark starts the tightness readings. Entries depending on
        // 10019 are refreshed through UpdateDependecies.
        case 10018: // Verlaengerung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.State;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = $" + {Localization.Text(IDS.Verlaengerung)}";
              break;
            case PFCT.Get:
              args.StateVal = MitVerlaengerung;
              break;
            case PFCT.Set:
              this.MitVerlaengerung = args.StateVal;
              break;
            case PFCT.Consequence:
              UpdateDependecies(10019);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Tightness preset under its parameter page ID and its evaluation page ID, in the pressure
        // sensor's unit.
        case 2019: // Prüfdruck
        case 10021:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Pruefdruck);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = -1;
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = Dichtheitspruefdruck;
              break;
            case PFCT.Set:
              Dichtheitspruefdruck = args.FloatVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2020: // Beruhigungszeit
        case 10015:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Duration;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Beruhigungszeit);
              break;
            case PFCT.Unit:
              args.TextVal = "hhh:mm:ss";
              break;
            case PFCT.Digits:
              args.IntVal = 3;
              break;
            case PFCT.Detail:
              args.TextVal = NORDELIX.Sys.Text.SecondsToStr(Dichtheitsruhezeit, NORDELIX.Sys.TimeFormat.hhhmmss);
              break;
            case PFCT.Get:
              args.IntVal = Dichtheitsruhezeit;
              break;
            case PFCT.Set:
              Dichtheitsruhezeit = args.IntVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2021: // Prüfzeit
        case 10022:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Duration;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Pruefzeit);
              break;
            case PFCT.Unit:
              args.TextVal = "hhh:mm:ss";
              break;
            case PFCT.Digits:
              args.IntVal = 3;
              break;
            case PFCT.Detail:
              args.TextVal = NORDELIX.Sys.Text.SecondsToStr(Dichtheitspruefzeit, NORDELIX.Sys.TimeFormat.hhhmmss);
              break;
            case PFCT.Get:
              args.IntVal = Dichtheitspruefzeit;
              break;
            case PFCT.Set:
              Dichtheitspruefzeit = args.IntVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2025: // Ergebnisanzeige
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.State;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Ergebnis);
              break;
            case PFCT.Get:
              args.StateVal = ErgebnisAnzeigen;
              break;
            case PFCT.Set:
              ErgebnisAnzeigen = args.StateVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 2022: // Mindestdauer
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.State;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Mindestdauer);
              break;
            case PFCT.Get:
              args.StateVal = IstMindestpruefzeit;
              break;
            case PFCT.Set:
              IstMindestpruefzeit = args.StateVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // List index 0 means without and 1 with ground temperature measurement. Set treats
        // anything other than 1 as without.
        case 10023: // Temperatureinfluss
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.FixedList;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Temperatureinfluss);
              break;
            case PFCT.Detail:
              args.TextVal = Localization.Text(MitErdtemperatur ? IDS.Temperatur_OT_P_T_mE : IDS.Temperatur_OT_P_T_oE);
              break;
            case PFCT.Options:
              var options = new List<string>
              {
                Localization.Text(IDS.OhneErdtemperaturmessung),
                Localization.Text(IDS.MitErdtemperaturmessung)
              };
              args.Options = options;
              break;
            case PFCT.Get:
              args.IntVal = MitErdtemperatur ? 1 : 0;
              break;
            case PFCT.Set:
              MitErdtemperatur = args.IntVal == 1;
              break;
            case PFCT.Consequence:
              UpdateDependecies(10020);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Range entry for the tightness start and end temperature. Editing it recomputes the
        // change and, for 469, the correction chain.
        case 10024: // Temperatur
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Range;
              break;
            case PFCT.Title:
              args.TextVal = IstPraezisionsverfahren ? Localization.Text(IDS.Aussentemperatur) : Localization.Text(IDS.Temperatur);
              break;
            case PFCT.Detail:
              args.TextVal = RangeAsDetail(args.ID, " | ");
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Temperatursensor, 2);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Temperatursensor, "°C");
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal1 = Dichtheitsstarttemperatur;
              args.FloatVal2 = Dichtheitsendtemperatur;
              break;
            case PFCT.Set:
              Dichtheitsstarttemperatur = args.FloatVal1;
              Dichtheitsendtemperatur = args.FloatVal2;
              break;
            case PFCT.Consequence:
              if (AktualisiereDichtheitstemperaturaenderung())
              {
                UpdateEntry(10025);
              }
              if (IstPraezisionsverfahren)
              {
                if (AktualisiereUmweltdruckaenderung())
                {
                  UpdateEntry(10034);
                }
                if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
                {
                  UpdateEntry(10035);
                }
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Shown only for rule 469 without ground temperature, the case that uses the outside
        // temperature change.
        case 10025: // Temperatur
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Temperaturaenderung);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Temperatursensor, 2);
              break;
            case PFCT.Unit:
              args.TextVal = "K";
              break;
            case PFCT.Visible:
              args.StateVal = IstPraezisionsverfahren && !MitErdtemperatur;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = Dichtheitstemperaturaenderung;
              break;
            case PFCT.Set:
              Dichtheitstemperaturaenderung = args.FloatVal;
              break;
            case PFCT.Consequence:
              if (AktualisiereUmweltdruckaenderung())
              {
                UpdateEntry(10034);
              }
              if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
              {
                UpdateEntry(10035);
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Computed from section temperatures each time it is read. There is no Set branch, so the
        // entry cannot be edited.
        case 10026: // Leitungstemperatur
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Range;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Leitungstemperatur);
              break;
            case PFCT.Detail:
              args.TextVal = RangeAsDetail(args.ID, " | ");
              break;
            case PFCT.Digits:
              args.IntVal = 3;
              break;
            case PFCT.Unit:
              args.TextVal = "°C";
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal1 = BerechneDurchschnittlicheErdtemperatur(TestTimeStep.Start, 4);
              args.FloatVal2 = BerechneDurchschnittlicheErdtemperatur(TestTimeStep.End, 4);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10027: // Leitungstemperatur (absolut)
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = $"{Localization.Text(IDS.Leitungstemperatur)} ({Localization.Text(IDS.Absolut)})";
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = 2;
              break;
            case PFCT.Unit:
              args.TextVal = "K";
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal = BerechneAbsoluteLeitungstemperatur();
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // In min/max mode the title says so, because the two values are the extremes in time order
        // rather than readings at the marks.
        case 10028: // Druck
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Range;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Druck);
              if (ModusMinMaxDruck)
              {
                args.TextVal = $"{args.TextVal} ({Localization.Text(IDS.MinMax)})";
              }
              break;
            case PFCT.Detail:
              args.TextVal = RangeAsDetail(args.ID, " | ");
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal1 = Dichtheitsstartdruck;
              args.FloatVal2 = Dichtheitsenddruck;
              break;
            case PFCT.Set:
              Dichtheitsstartdruck = args.FloatVal1;
              Dichtheitsenddruck = args.FloatVal2;
              break;
            case PFCT.Consequence:
              if (AktualisiereGemesseneDichtheitsdruckaenderung())
              {
                UpdateEntry(10032);
                if (IstPraezisionsverfahren)
                {
                  UpdateEntry(10030);
                }
              }
              if (IstPraezisionsverfahren)
              {
                if (AktualisiereUmweltdruckaenderung())
                {
                  UpdateEntry(10034);
                }
                if (AktualisiereTatsaechlicheDichheitsdruckaenderung())
                {
                  UpdateEntry(10035);
                }
                if (AktualisiereZulaessigeDichheitsdruckaenderung(true))
                {
                  UpdateEntry(10033);
                }
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Hidden for absolute pressure sensors, where air pressure plays no part in the
        // calculation.
        case 10029: // Luftdruck (Messwert)
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Range;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Luftdruck);
              break;
            case PFCT.Detail:
              args.TextVal = RangeAsDetail(args.ID, " | ");
              break;
            case PFCT.Digits:
              args.IntVal = KommasMBarAnzeige(1);
              break;
            case PFCT.Unit:
              args.TextVal = "mbar";
              break;
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID) && !IstAbsolutdruck;
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal1 = Luftdruckwert(TestTimeStep.Start, "mbar");
              args.FloatVal2 = Luftdruckwert(TestTimeStep.End, "mbar");
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10030: // Absoluter Druck
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Range;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.AbsoluterDruck);
              break;
            case PFCT.Detail:
              args.TextVal = RangeAsDetail(args.ID, " | ");
              break;
            case PFCT.Digits:
              args.IntVal = KommasMBarAnzeige(1);
              break;
            case PFCT.Unit:
              args.TextVal = "mbar";
              break;
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID) && !IstAbsolutdruck;
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal1 = Absolutdruckwert(TestTimeStep.Start, "mbar");
              args.FloatVal2 = Absolutdruckwert(TestTimeStep.End, "mbar");
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10031: // Druckänderung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Category;
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Druckaenderung);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Rule 469 shows the change of absolute pressure converted to mbar, with no Set branch.
        // Other rules show it in the sensor unit and accept a value.
        case 10032: // Gemessene Druckänderung
          if (IstPraezisionsverfahren)
          {
            switch (args.Func)
            {
              case PFCT.Type:
                args.Type = ParamType.Float;
                break;
              case PFCT.Title:
                args.TextVal = $"{Localization.Text(IDS.gemessen)} (Δpabs)";
                break;
              case PFCT.Detail:
                args.TextVal = FloatAsDetail(args.ID, false);
                break;
              case PFCT.Digits:
                args.IntVal = KommasMBarAnzeige(2);
                break;
              case PFCT.Unit:
                args.TextVal = "mbar";
                break;
              case PFCT.Editable:
                args.StateVal = false;
                break;
              case PFCT.Get:
                args.FloatVal = DruckwertInMbar(GemesseneDichtheitsdruckaenderung);
                break;
              default:
                base.ParamFunc(args);
                break;
            }
          }
          else
          {
            switch (args.Func)
            {
              case PFCT.Type:
                args.Type = ParamType.Float;
                break;
              case PFCT.Title:
                args.TextVal = Localization.Text(IDS.GemesseneDruckaenderung);
                break;
              case PFCT.Detail:
                args.TextVal = FloatAsDetail(args.ID, false);
                break;
              case PFCT.Digits:
                args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1);
                break;
              case PFCT.Unit:
                args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
                break;
              case PFCT.Editable:
                args.StateVal = false;
                break;
              case PFCT.Get:
                args.FloatVal = GemesseneDichtheitsdruckaenderung;
                break;
              case PFCT.Set:
                GemesseneDichtheitsdruckaenderung = args.FloatVal;
                break;
              default:
                base.ParamFunc(args);
                break;
            }
          }
          break;

        // Shown in mbar, converted from the sensor unit in which AktualisiereUmweltdruckaenderung
        // stores it.
        case 10034: // Umweltbedingte Druckänderung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = $"{Localization.Text(IDS.temperaturbedingt)} (Δpa)";
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = KommasMBarAnzeige(2);
              break;
            case PFCT.Unit:
              args.TextVal = "mbar";
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal = DruckwertInMbar(UmweltbedingteDruckaenderung);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10035: // Tatsaechliche Druckänderung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = $"{Localization.Text(IDS.ermittelt)} (Δpabs - Δpa)";
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = KommasMBarAnzeige(2);
              break;
            case PFCT.Unit:
              args.TextVal = "mbar";
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal = DruckwertInMbar(TatsaechlicheDruckaenderung);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // The tightness limit in the sensor unit. Entries 2024 and 10036 show the same stored
        // value in mbar.
        case 2023: // Zulässige Druckänderung
        case 10033:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.ZulaessigeDruckaenderung);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = ZulaessigeDichtheitsdruckaenderung;
              break;
            case PFCT.Set:
              ZulaessigeDichtheitsdruckaenderung = args.FloatVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Get and Set convert between mbar and the sensor unit. Example: for a sensor in bar,
        // entering 5.62 stores 0.00562.
        case 2024: // Maximal zulässiger Druckabfall
        case 10036:
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.MaxZulAbfall);
              if (args.ID == 10036)
              {
                args.TextVal = $"{args.TextVal} (±)";
              }
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = KommasMBarAnzeige(2);
              break;
            case PFCT.Unit:
              args.TextVal = "mbar";
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = DruckwertInMbar(ZulaessigeDichtheitsdruckaenderung);
              break;
            case PFCT.Set:
              ZulaessigeDichtheitsdruckaenderung = Core.Druckumrechnung(args.FloatVal, "mbar", device.Sensoren.UnitOfNumber(Drucksensor, "mbar"));
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;
        #endregion

        #region Ablasstest

        case 10037: // Ablassen
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Category;
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Ablasstest);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10038: // Beginn Ablasstest
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.TimeMark;
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Beginn);
              break;
            case PFCT.Detail:
              args.TextVal = Ablasstestbeginn.ToString("G");
              break;
            case PFCT.Get:
              args.DateTimeVal = Ablasstestbeginn;
              break;
            case PFCT.Set:
              this.Ablasstestbeginn = args.DateTimeVal;
              break;
            case PFCT.Consequence:
              if (AktualisiereAblassdruckwerte())
              {
                UpdateEntry(10040);
              }
              if (AktualisiereAblassvolumen())
              {
                UpdateEntry(10041);
              }
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Drain pressures are displayed in mbar and hidden for absolute pressure sensors.
        case 10039: // Druck
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Range;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Druck);
              break;
            case PFCT.Detail:
              args.TextVal = RangeAsDetail(args.ID, " | ");
              break;
            case PFCT.Digits:
              args.IntVal = KommasMBarAnzeige(1);
              break;
            case PFCT.Unit:
              args.TextVal = "mbar";
              break;
            case PFCT.Visible:
              args.StateVal = Pages.Contains(args.ID) && !IstAbsolutdruck;
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal1 = DruckwertInMbar(Ablassstartdruck);
              args.FloatVal2 = DruckwertInMbar(Ablassenddruck);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        case 10040: // Gemessene Druckänderung
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.GemesseneDruckaenderung);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = KommasMBarAnzeige(1);
              break;
            case PFCT.Unit:
              args.TextVal = "mbar";
              break;
            case PFCT.Editable:
              args.StateVal = false;
              break;
            case PFCT.Get:
              args.FloatVal = DruckwertInMbar(GemesseneAblassdruckaenderung);
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        // Editable, so a volume can be entered without a sensor. Digits default to 0 and the unit
        // to litres when the sensor gives none.
        case 10041: // Ablaßvolumen
          switch (args.Func)
          {
            case PFCT.Type:
              args.Type = ParamType.Float;
              break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.Ablassvolumen);
              break;
            case PFCT.Detail:
              args.TextVal = FloatAsDetail(args.ID, false);
              break;
            case PFCT.Digits:
              args.IntVal = device.Sensoren.DigitsOfNumber(Volumensensor, 0);
              break;
            case PFCT.Unit:
              args.TextVal = device.Sensoren.UnitOfNumber(Volumensensor, "l");
              break;
            case PFCT.Editable:
              args.StateVal = true;
              break;
            case PFCT.Get:
              args.FloatVal = GemessenesAblassvolumen;
              break;
            case PFCT.Set:
              GemessenesAblassvolumen = args.FloatVal;
              break;
            default:
              base.ParamFunc(args);
              break;
          }
          break;

        #endregion

        // Every ID not handled here, including the general and section entries, is served by the
        // base class.
        default:
          base.ParamFunc(args);
          break;
      }
    }
  }
}
