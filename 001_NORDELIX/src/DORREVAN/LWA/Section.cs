/*
 * Models one pipe section whose dimensions and option flags live in the shared Data record:
 * Abmessung[0..3] holds length, two cross-section values and angle, and Data.Optionen holds bit
 * flags, so the named properties are views onto those slots. The conversion methods copy this
 * state to and from two older record layouts (SectionRLBK2, SectionRLBK4) and ProtocolSectionData.
 * They read Rechteckig and Erweitert first because those flags decide how the Wert slots and
 * fields map. The geometry methods turn the stored millimetre values (length optionally in metres)
 * into metres for surface, volume, water surface, wetted area and fill height. Boxes, cylinders
 * and straight cones use closed formulas; oblique and horizontal shapes use numeric sums or
 * stepped searches. ParamFunc exposes the fields as editable parameters and, after an edit,
 * refreshes dependent entries and asks the owning Protokoll to update.
 */
using System;

using NORDELIX.Params;

namespace NORDELIX.DORREVAN.LWA
{

  // *****************************************************************************************************************************

  public class Section : Pipe.Section
  {

    // ***************************************************************************************************************************

    public Protocol Protokoll;

    // ***************************************************************************************************************************

    public Section(Pipe.Data data)
      : base(data)
    {
      // Stores 90 in Abmessung[3]; the geometry code compares Winkel with exactly 90.0 to pick the
      // straight formulas, so a new section starts on those paths.
      Winkel = 90.0;
    }



    // ***************************************************************************************************************************
    #region Optionen

    private bool GetOption(PipeOption flag)
    { return (Data.Optionen & (ushort)flag) > 0; }

    /// <summary>
    /// Read-modify-write of the ushort flag word in Data.Optionen: setting ORs the bit in, clearing
    /// ANDs with its complement, and other bits stay as they were. GetOption tests a bit by
    /// masking, so each bool property below is one bit of this shared word. Copying Optionen
    /// wholesale, as the conversions do, changes all of them at once.
    /// </summary>
    private void SetOption(PipeOption flag, bool value)
    {
      PipeOption Options = (PipeOption)Data.Optionen;
      if (value) Options |= flag; else Options &= ~flag;
      Data.Optionen = (ushort)Options;
    }

    #endregion
    // ***************************************************************************************************************************
    #region Properties

    public override string Abmessungstext
    {
      // Only sections marked Benutzt get a text. The extended form shows each part as its number
      // plus unit, or "-" when the value is not positive; a rectangular section with height 0, for
      // example, shows "-" in the third place.
      get
      {
        if (!Benutzt) return "";

        if (Erweitert)
        {
          double Zahl = Laenge;
          // The length carries "m" or "mm" depending on LaengeInM; the other parts are always
          // labelled in millimetres.
          String T0 = Sys.Core.IsPositiveFloat(Zahl, false) ? Sys.Text.FloatToStr(Zahl, -1, "") + (LaengeInM ? " m" : " mm") : "-";
          String T1 = "-";
          String T2 = "-";

          // Rectangular parts are joined with " x " as length x width x height; round parts are
          // joined with " / " and carry Ø1 and Ø2 labels.
          if (Rechteckig)
          {
            Zahl = Breite;
            if (Sys.Core.IsPositiveFloat(Zahl, false)) T1 = Sys.Text.FloatToStr(Zahl, -1, "") + " mm";

            Zahl = Hoehe;
            if (Sys.Core.IsPositiveFloat(Zahl, false)) T2 = Sys.Text.FloatToStr(Zahl, -1, "") + " mm";

            return T0 + " x " + T1 + " x " + T2;
          }
          else
          {
            Zahl = Durchmesser1;
            if (Sys.Core.IsPositiveFloat(Zahl, false)) T1 = "Ø1 " + Sys.Text.FloatToStr(Zahl, -1, "") + " mm";

            Zahl = Durchmesser2;
            if (Sys.Core.IsPositiveFloat(Zahl, false)) T2 = "Ø2 " + Sys.Text.FloatToStr(Zahl, -1, "") + " mm";

            return T0 + " / " + T1 + " / " + T2;
          }
        }
        else
          return base.Abmessungstext;
      }

    }

    /// <summary>
    /// Only this setter also writes Data.Benutzt, keeping both in step; assigning Data.Optionen
    /// directly, as two ConvertFrom overloads do, leaves Data.Benutzt unchanged.
    /// </summary>
    public override bool Benutzt
    {
      get { return GetOption(PipeOption.Benutzt); }
      set { SetOption(PipeOption.Benutzt, value); Data.Benutzt = value; }
    }

    /// <summary>
    /// Erweitert selects the extended geometry (rectangular, cone, oblique); when clear, only
    /// Laenge and Durchmesser are used, and the calculations defer to the base class or return 0.
    /// </summary>
    public bool Erweitert
    {
      get { return GetOption(PipeOption.Erweitert); }
      set { SetOption(PipeOption.Erweitert, value); }
    }

    /// <summary>
    /// Switches the meaning of Abmessung[1] and [2] between width/height and the two diameters.
    /// </summary>
    public bool Rechteckig
    {
      get { return GetOption(PipeOption.Rechteckig); }
      set { SetOption(PipeOption.Rechteckig, value); }
    }

    /// <summary>
    /// When set, Laenge is taken as metres; when clear, the geometry code divides it by 1000 like
    /// the other millimetre values.
    /// </summary>
    public bool LaengeInM
    {
      get { return GetOption(PipeOption.LaengeInM); }
      set { SetOption(PipeOption.LaengeInM, value); }
    }

    /// <summary>
    /// Adds the top face to the surface sums; the wetted-area code does not read it.
    /// </summary>
    public bool MitOben
    {
      get { return GetOption(PipeOption.MitOben); }
      set { SetOption(PipeOption.MitOben, value); }
    }

    /// <summary>
    /// Adds the bottom face to the surface sums, and to wetted areas whose lower level is at or
    /// below 0.
    /// </summary>
    public bool MitUnten
    {
      get { return GetOption(PipeOption.MitUnten); }
      set { SetOption(PipeOption.MitUnten, value); }
    }

    /// <summary>
    /// Read only when choosing the Schachttyp code for oblique round sections in
    /// ConvertTo(ProtocolSectionData).
    /// </summary>
    public bool GeradeSeite
    {
      get { return GetOption(PipeOption.GeradeSeite); }
      set { SetOption(PipeOption.GeradeSeite, value); }
    }

    /// <summary>
    /// Horizontal layout: changes the Schachttyp codes, the parameter titles, and which
    /// water-surface and fill-height formulas apply; BerechneFaktor returns 0 for horizontal round
    /// sections.
    /// </summary>
    public bool Waagerecht
    {
      get { return GetOption(PipeOption.Waagerecht); }
      set { SetOption(PipeOption.Waagerecht, value); }
    }

    /// <summary>
    /// Carried through every conversion and exposed as parameter 3112.
    /// </summary>
    public bool OhneOberflaeche
    {
      get { return GetOption(PipeOption.OhneOberflaeche); }
      set { SetOption(PipeOption.OhneOberflaeche, value); }
    }

    /// <summary>Laenge</summary>
    public override double Laenge
    {
      // Slot 0 holds the length for every shape; its unit depends on LaengeInM.
      get { return Data.Abmessung[0]; }
      set { Data.Abmessung[0] = value; }
    }

    /// <summary>Durchmesser</summary>
    public override double Durchmesser
    {
      // Durchmesser, Breite and Durchmesser1 all read and write Abmessung[1], so setting one
      // changes the others; which name applies depends on Erweitert and Rechteckig.
      get { return Data.Abmessung[1]; }
      set { Data.Abmessung[1] = value; }
    }

    /// <summary>Breite für rechteckige Leitungen</summary>
    public double Breite
    {
      get { return Data.Abmessung[1]; }
      set { Data.Abmessung[1] = value; }
    }

    /// <summary>Durchmesser1 für trapezförmige Leitungen</summary>
    public double Durchmesser1
    {
      get { return Data.Abmessung[1]; }
      set { Data.Abmessung[1] = value; }
    }

    /// <summary>Höhe für rechteckige Leitungen</summary>
    public double Hoehe
    {
      // Hoehe and Durchmesser2 share Abmessung[2].
      get { return Data.Abmessung[2]; }
      set { Data.Abmessung[2] = value; }
    }

    /// <summary>Durchmesser2 für trapezförmige Leitungen</summary>
    public double Durchmesser2
    {
      get { return Data.Abmessung[2]; }
      set { Data.Abmessung[2] = value; }
    }

    /// <summary>Winkel in Grad</summary>
    public double Winkel
    {
      // Angle in degrees in slot 3; the calculations treat a non-positive value as 90.
      get { return Data.Abmessung[3]; }
      set { Data.Abmessung[3] = value; }
    }

    #endregion
    // ***************************************************************************************************************************
    #region Konversionen

    public void ConvertFrom(DL.Specialization.SectionRLBK2 duct)
    {
      // Copies each flag through its property setter, so Benutzt also updates Data.Benutzt;
      // Erweitert is not touched here and keeps its current value.
      Benutzt = duct.Benutzt;
      Rechteckig = duct.Rechteckig;
      LaengeInM = duct.LaengeInM;
      MitOben = duct.MitOben;
      MitUnten = duct.MitUnten;
      GeradeSeite = duct.GeradeSeite;
      Waagerecht = duct.Waagerecht;
      OhneOberflaeche = duct.OhneOberflaeche;

      // The shape decides the slot order. Rectangular stores length, width, height and angle in
      // Wert1..Wert4; round stores diameter 1, diameter 2, length and angle, so the length moves
      // from Wert1 to Wert3.
      if (duct.Rechteckig)
      {
        Laenge = Core.LongwordToDouble(duct.Wert1);
        Breite = Core.LongwordToDouble(duct.Wert2);
        Hoehe = Core.LongwordToDouble(duct.Wert3);
        Winkel = Core.LongwordToDouble(duct.Wert4);
      }
      else
      {
        Durchmesser1 = Core.LongwordToDouble(duct.Wert1);
        Durchmesser2 = Core.LongwordToDouble(duct.Wert2);
        Laenge = Core.LongwordToDouble(duct.Wert3);
        Winkel = Core.LongwordToDouble(duct.Wert4);
      }
    }

    public void ConvertTo(DL.Specialization.SectionRLBK2 duct)
    {
      // Mirror of the RLBK2 import with the same shape-dependent Wert order, so a section written
      // here and read back by ConvertFrom(SectionRLBK2) yields the same fields.
      duct.Benutzt = Benutzt;
      duct.Rechteckig = Rechteckig;
      duct.LaengeInM = LaengeInM;
      duct.MitOben = MitOben;
      duct.MitUnten = MitUnten;
      duct.GeradeSeite = GeradeSeite;
      duct.Waagerecht = Waagerecht;
      duct.OhneOberflaeche = OhneOberflaeche;

      if (Rechteckig)
      {
        duct.Wert1 = Core.DoubleToLongword(Laenge);
        duct.Wert2 = Core.DoubleToLongword(Breite);
        duct.Wert3 = Core.DoubleToLongword(Hoehe);
        duct.Wert4 = Core.DoubleToLongword(Winkel);
      }
      else
      {
        duct.Wert1 = Core.DoubleToLongword(Durchmesser1);
        duct.Wert2 = Core.DoubleToLongword(Durchmesser2);
        duct.Wert3 = Core.DoubleToLongword(Laenge);
        duct.Wert4 = Core.DoubleToLongword(Winkel);
      }
    }

    /// <summary>
    /// The single-argument form always treats the record as extended.
    /// </summary>
    public override void ConvertFrom(DL.Specialization.SectionRLBK4 pipe)
    { ConvertFrom(pipe, true); }

    public void ConvertFrom(DL.Specialization.SectionRLBK4 pipe, bool erweitert)
    {
      // Options are copied wholesale first and Erweitert is set afterwards, so the caller's choice
      // overrides the record's bit; swapping the two lines would let the record's bit win.
      // Rechteckig below is therefore read from the record's bits.
      Data.Optionen = pipe.Optionen;
      Erweitert = erweitert;

      if (Erweitert)
      {
        if (Rechteckig)
        {
          // The extended branch passes double.NaN as the second argument to LongwordToDouble,
          // which the plain branch below does not.
          Laenge = Core.LongwordToDouble(pipe.Wert1, double.NaN);
          Breite = Core.LongwordToDouble(pipe.Wert2, double.NaN);
          Hoehe = Core.LongwordToDouble(pipe.Wert3, double.NaN);
          Winkel = Core.LongwordToDouble(pipe.Wert4, double.NaN);
        }
        else
        {
          Durchmesser1 = Core.LongwordToDouble(pipe.Wert1, double.NaN);
          Durchmesser2 = Core.LongwordToDouble(pipe.Wert2, double.NaN);
          Laenge = Core.LongwordToDouble(pipe.Wert3, double.NaN);
          Winkel = Core.LongwordToDouble(pipe.Wert4, double.NaN);
        }
      }
      else
      {
        // Plain records carry only length and diameter in Wert1 and Wert2; Wert3 and Wert4 are not
        // read, and the angle keeps its current value.
        Laenge = Core.LongwordToDouble(pipe.Wert1);
        Durchmesser = Core.LongwordToDouble(pipe.Wert2);
      }
    }

    public override void ConvertTo(DL.Specialization.SectionRLBK4 pipe)
    {
      // Writes the full flag word, including Erweitert, so ConvertFrom(SectionRLBK4, bool) finds
      // the same bits; the Wert layout matches that reader.
      pipe.Optionen = Data.Optionen;

      if (Erweitert)
      {
        if (Rechteckig)
        {
          pipe.Wert1 = Core.DoubleToLongword(Laenge);
          pipe.Wert2 = Core.DoubleToLongword(Breite);
          pipe.Wert3 = Core.DoubleToLongword(Hoehe);
          pipe.Wert4 = Core.DoubleToLongword(Winkel);
        }
        else
        {
          pipe.Wert1 = Core.DoubleToLongword(Durchmesser1);
          pipe.Wert2 = Core.DoubleToLongword(Durchmesser2);
          pipe.Wert3 = Core.DoubleToLongword(Laenge);
          pipe.Wert4 = Core.DoubleToLongword(Winkel);
        }
      }
      else
      {
        pipe.Wert1 = Core.DoubleToLongword(Laenge);
        pipe.Wert2 = Core.DoubleToLongword(Durchmesser);
      }
    }

    public override void ConvertFrom(DL.NORDELIX3.ProtocolSectionData pipe)
    {
      // Only the low 8 bits of the protocol options are kept; Art 4 marks an extended section, and
      // any other Art value a plain one.
      Data.Optionen = (ushort)(pipe.Optionen & 255);
      Erweitert = pipe.Art == 4;

      if (Erweitert)
      {
        Laenge = pipe.Laenge;

        if (Rechteckig)
        {
          Breite = pipe.Breite;
          Hoehe = pipe.Hoehe;
        }
        else
        {
          Durchmesser1 = pipe.Durchmesser1;
          Durchmesser2 = pipe.Durchmesser2;
        }

        Winkel = pipe.Winkel;
      }
      else
      {
        Laenge = pipe.Laenge;
        // A plain section keeps its diameter in the record's Durchmesser1 field.
        Durchmesser = pipe.Durchmesser1;
      }

      // Surface and volume are recomputed from the imported values, so the stored Oberflaeche and
      // Volumen match them.
      BerechneOberflaeche();
      BerechneVolumen();
    }

    public override void ConvertTo(DL.NORDELIX3.ProtocolSectionData pipe)
    {
      // Art 4 for extended and 2 for plain, matching the test in ConvertFrom.
      pipe.Art = Erweitert ? (byte)4 : (byte)2;
      pipe.Optionen = (ushort)(Data.Optionen & 0xff);

      pipe.Laenge = Laenge;
      // Both diameters are written before the branch, with non-positive values as 0.0; the plain
      // branch below overwrites them.
      pipe.Durchmesser1 = Sys.Core.IsPositiveFloat(Durchmesser1, true) ? Durchmesser1 : 0.0;
      pipe.Durchmesser2 = Sys.Core.IsPositiveFloat(Durchmesser2, true) ? Durchmesser2 : 0.0;

      if (Erweitert)
      {
        // A non-positive angle is written as 90, which then selects the straight part of the type
        // table below.
        pipe.Winkel = Sys.Core.IsPositiveFloat(Winkel, true) ? Winkel : 90.0;

        if (Rechteckig)
        {
          // Rectangular sections get type 3, or 13 when horizontal; throughout the table a
          // horizontal section gets a different code from the same shape standing.
          pipe.Schachttyp = (byte)(Waagerecht ? 13 : 3);
          pipe.Breite = Breite;
          pipe.Hoehe = Hoehe;
        }
        else
        {
          // Schritt is the sign of comparing the record's DurchmesserOben with DurchmesserUnten: 0
          // when equal and positive when the top one is larger.
          int Schritt = pipe.DurchmesserOben.CompareTo(pipe.DurchmesserUnten);

          // At exactly 90 degrees, equal diameters give 2 (12 horizontal), a larger top gives 6
          // (15), and a smaller top gives 5 (14).
          if (pipe.Winkel.CompareTo(90.0) == 0)
          {
            if (Schritt == 0)
              pipe.Schachttyp = (byte)(Waagerecht ? 12 : 2);
            else
            {
              if (Schritt > 0)
                pipe.Schachttyp = (byte)(Waagerecht ? 15 : 6);
              else
                pipe.Schachttyp = (byte)(Waagerecht ? 14 : 5);
            }
          }
          else
          {
            // Oblique codes split by GeradeSeite: with a straight side, a larger top gives 11 (19
            // horizontal) and otherwise 10 (18); without one, 9 (17) or 8 (16). Equal diameters
            // count as the "otherwise" case here.
            if (GeradeSeite)
            {
              if (Schritt > 0)
                pipe.Schachttyp = (byte)(Waagerecht ? 19 : 11);
              else
                pipe.Schachttyp = (byte)(Waagerecht ? 18 : 10);
            }
            else
            {
              if (Schritt > 0)
                pipe.Schachttyp = (byte)(Waagerecht ? 17 : 9);
              else
                pipe.Schachttyp = (byte)(Waagerecht ? 16 : 8);
            }
          }
        }
      }
      else
      {
        // Plain sections get type 1, equal diameters taken from Durchmesser, and a fixed 90-degree
        // angle.
        pipe.Schachttyp = 1;
        pipe.Durchmesser1 = Sys.Core.IsPositiveFloat(Durchmesser, true) ? Durchmesser : 0.0;
        pipe.Durchmesser2 = pipe.Durchmesser1;
        pipe.Winkel = 90.0;
      }

      // Copies the values last stored by BerechneOberflaeche and BerechneVolumen without
      // recomputing them, so call those first if the dimensions changed.
      pipe.Oberflaeche = Oberflaeche;
      pipe.Volumen = Volumen;
    }

    #endregion
    // ***************************************************************************************************************************
    #region ErweitertesProtokoll

    public override double BerechneOberflaeche()
    {
      // Starts as NaN, so an exception inside the try leaves NaN; each successful branch stores
      // its value and returns it.
      Oberflaeche = double.NaN;

      if (Erweitert)
      {
        try
        {
          double Radius1;
          double Radius2;
          double L;
          // The local Winkel shadows the property; non-positive angles fall back to 90.
          double Winkel = Sys.Core.IsPositiveFloat(this.Winkel, true) ? this.Winkel : 90.0;
          double Wi = 0;
          double Wo = 0;

          // All lengths become metres: Laenge only when LaengeInM is clear, the cross-section
          // values always, so the result is in m².
          L = Sys.Core.IsPositiveFloat(Laenge, true) ? Laenge : 0.0;
          if (!LaengeInM) L /= 1000.0;

          if (Rechteckig)
          {
            double B = Sys.Core.IsPositiveFloat(Breite, true) ? Breite / 1000.0 : 0.0;
            double H = Sys.Core.IsPositiveFloat(Hoehe, true) ? Hoehe / 1000.0 : 0.0;

            // Four walls plus optional top and bottom. Example: L 2 m, B 1 m, H 0.5 m gives
            // 2·2·0.5 + 2·1·0.5 = 3 m², plus 2 m² each for MitOben and MitUnten.
            Oberflaeche = (2.0 * L * H) + (2.0 * B * H);

            if (MitOben)
              Oberflaeche += L * B;
            if (MitUnten)
              Oberflaeche += L * B;

            return Oberflaeche; // --------------------------------------------------------------------------------------------------
          }
          else
          {
            // D1 and Radius1 come from Durchmesser2, and D2 and Radius2 from Durchmesser1; MitOben
            // later adds the Radius2 circle and MitUnten the Radius1 circle.
            double D1 = Sys.Core.IsPositiveFloat(Durchmesser2, true) ? Durchmesser2 / 1000.0 : 0.0;
            double D2 = Sys.Core.IsPositiveFloat(Durchmesser1, true) ? Durchmesser1 / 1000.0 : 0.0;

            Radius1 = D1 / 2;
            Radius2 = D2 / 2;

            // CompareTo requires an angle of exactly 90.0; any other value takes the oblique
            // numeric branch.
            if (Winkel.CompareTo(90.0) == 0) // senkrechter Kegel-/ bzw. Zylinder-Mantel (nach oben oder unten offen)
            {
              if (D2.CompareTo(D1) == 0) // senkrechter Zylinder
              {
                // Example: D2 1 m and L 2 m give 2π ≈ 6.28 m², and each end adds π/4 ≈ 0.79 m².
                Oberflaeche = L * D2 * Math.PI; // Mantelfläche des Zylinders


                if (MitOben) // Die Deckelfläche des Zylinders
                  Oberflaeche += Math.PI / 4.0 * D2 * D2;
                if (MitUnten) // Die Bodenfläche des Zylinders
                  Oberflaeche += Math.PI / 4.0 * D2 * D2;

                return Oberflaeche; // --------------------------------------------------------------------------------------------
              }
              else // senkrechter Kegel
              {
                double X = Radius1 - Radius2;
                // Lateral area of a straight frustum: slant height √(X² + L²) times π(R1 + R2).
                // Example: R1 0.5, R2 0.3 and L 1 give √1.04·π·0.8 ≈ 2.56 m².
                Oberflaeche = Math.Sqrt((X * X) + (L * L)) * Math.PI * (Radius1 + Radius2);

                if (MitOben)
                  Oberflaeche = Oberflaeche + Math.PI * Radius2 * Radius2;
                if (MitUnten)
                  Oberflaeche = Oberflaeche + Math.PI * Radius1 * Radius1;

                return Oberflaeche; // --------------------------------------------------------------------------------------------
              }
            }
            else // schräger Kegel-/ bzw. Zylinder-Mantel
            {
              // Degrees to radians (π/180).
              double Phi = 0.017453292519943295 * Winkel;

              double DeltaU = 0;
              if (Phi.CompareTo(0.0) != 0)
              {
                try
                {
                  // DeltaU = L / (cot Phi·L + Radius2 − Radius1). From it, uo =
                  // DeltaU·Radius1/(DeltaU − tan Phi) and lo = tan Phi·uo. lo is the height of a
                  // larger figure over the Radius1 circle, and DeltaO = lo − L is its part beyond
                  // the section.
                  DeltaU = Math.Cos(Phi) / Math.Sin(Phi);
                  DeltaU = DeltaU * L;
                  DeltaU = DeltaU + (Radius2 - Radius1);
                  DeltaU = L / DeltaU;
                }
                catch
                {
                  DeltaU = 0;
                }
              }

              double uo = 0;
              try
              {
                uo = Math.Sin(Phi) / Math.Cos(Phi);
                uo = DeltaU - uo;

                // A zero denominator sets uo to 0 instead of dividing.
                if (uo.CompareTo(0.0) == 0)
                  uo = 0.0;
                else
                  uo = DeltaU * Radius1 / uo;
              }
              catch
              {
                uo = 0;
              }

              double lo = L;

              try
              {
                lo = Math.Sin(Phi) / Math.Cos(Phi);
                lo = lo * uo;
              }
              catch
              {
                lo = L;
              }

              double DeltaO = lo - L;
              double DeltaW = 0;

              if (Phi.CompareTo(0.0) != 0)
              {
                try
                {
                  DeltaW = Math.Cos(Phi) / Math.Sin(Phi);
                  DeltaW = DeltaW * DeltaO;
                }
                catch
                {
                  DeltaW = 0;
                }
              }

              // Angular step of both numeric sums; 2π divided by it gives 7200 steps per loop.
              double PhiAbstand = 0.0008726646259971648;
              double r = 0.0;

              Phi = 0;

              // Sums ½·Radius1·√((Radius1 + uo·sin φ)² + lo²)·Δφ over the full turn for the larger
              // figure. The second loop does the same with Radius2, DeltaW and DeltaO, and W = Wo
              // − Wi is the mantle between them.
              while (Phi < 2.0 * Math.PI) // durchs gesamte Profil gehen
              {
                r = Radius1 + (uo * Math.Sin(Phi));

                r = r * r;
                r = r + (lo * lo);
                r = Math.Sqrt(r);
                r = (Radius1 * r) / 2;
                r = r * PhiAbstand;

                Wo = Wo + r;

                Phi = Phi + PhiAbstand;
              }

              Phi = 0;

              while (Phi < 2.0 * Math.PI) // durchs gesamte Profil gehen
              {
                r = Radius2 + (DeltaW * Math.Sin(Phi));

                r = r * r;
                r = r + (DeltaO * DeltaO);
                r = Math.Sqrt(r);
                r = (Radius2 * r) / 2;
                r = r * PhiAbstand;

                Wi = Wi + r;

                Phi = Phi + PhiAbstand;
              }

              double W = Wo - Wi;

              {
                // The end faces are added as exact circles on top of the numeric mantle.
                Oberflaeche = W;
                if (MitOben)
                  Oberflaeche = Oberflaeche + (Math.PI * Radius2 * Radius2);
                if (MitUnten)
                  Oberflaeche = Oberflaeche + (Math.PI * Radius1 * Radius1);

                return Oberflaeche; // --------------------------------------------------------------------------------------------
              }
            } // schräger Kegel-Mantel 
          }
        }
        catch
        { ; }
      }
      else
        base.BerechneOberflaeche();

      // Reached after a caught exception (NaN) or on the plain path, which calls the base method
      // and then returns the Oberflaeche property rather than the base's return value.
      return Oberflaeche;
    }

    public override double BerechneVolumen()
    {
      // Starts as NaN, but unlike the surface method a caught exception here sets 0.0.
      Volumen = double.NaN;

      if (Erweitert)
      {
        try
        {
          double L;

          L = Sys.Core.IsPositiveFloat(Laenge, true) ? Laenge : 0.0;
          if (!LaengeInM) L /= 1000.0;

          if (Rechteckig)
          {
            double B = Sys.Core.IsPositiveFloat(Breite, true) ? Breite / 1000.0 : 0.0;
            double H = Sys.Core.IsPositiveFloat(Hoehe, true) ? Hoehe / 1000.0 : 0.0;

            // Example: 2 m × 1 m × 0.5 m = 1 m³.
            Volumen = L * B * H;

            return Volumen; // ------------------------------------------------------------------------------------------------------
          }
          else
          {
            // Same diameter-to-D1/D2 mapping as the surface method. Winkel is not read, so oblique
            // round sections use the straight frustum formula.
            double D1 = Sys.Core.IsPositiveFloat(Durchmesser2, true) ? Durchmesser2 / 1000.0 : 0.0;
            double D2 = Sys.Core.IsPositiveFloat(Durchmesser1, true) ? Durchmesser1 / 1000.0 : 0.0;

            if (D2.CompareTo(D1) == 0) // senkrechter Zylinder
            {
              // Example: D 1 m and L 2 m give π/2 ≈ 1.57 m³.
              Volumen = (Math.PI / 4.0) * L * D2 * D2;

              return Volumen; // ------------------------------------------------------------------------------------------------------
            }
            else // senkrechter Kegel
            {
              double Radius1 = D1 / 2;
              double Radius2 = D2 / 2;

              // Frustum volume πL(R2² + R2·R1 + R1²)/3. Example: R1 0.5, R2 0.3 and L 1 give
              // π·0.49/3 ≈ 0.513 m³.
              Volumen = (Radius2 * Radius2) + (Radius2 * Radius1) + (Radius1 * Radius1);
              Volumen = (Math.PI * L * Volumen) / 3.0;

              return Volumen; // ------------------------------------------------------------------------------------------------------
            }
          }
        }
        catch
        {
          Volumen = 0.0;
        }
      }
      else
        base.BerechneVolumen();

      return Volumen;
    }

    /// <summary>
    /// Returns the coefficients of a standing round section's volume as a polynomial in fill height
    /// h. The radius grows linearly from Radius2 by F per unit height, so V(h) = πRadius2²·h +
    /// πF·Radius2·h² + πF²/3·h³, giving indices 0, 1 and 2. Rectangular sections give only index 0;
    /// horizontal round, plain sections and any other index give 0.
    /// </summary>
    public double BerechneFaktor(int index)
    {
      try
      {
        if (Erweitert)
        {
          if (Rechteckig)
          {
            // Laenge and Breite are used as stored, without the /1000 scaling the other methods
            // apply.
            if ((index == 0) && (Sys.Core.IsPositiveFloat(Laenge, true)) && (Sys.Core.IsPositiveFloat(Breite, true)))
              return Laenge * Breite;
          }
          else
          {
            if (!Waagerecht)
            {
              double D1 = Sys.Core.IsPositiveFloat(Durchmesser2, true) ? Durchmesser2 / 1000.0 : 0.0;
              double D2 = Sys.Core.IsPositiveFloat(Durchmesser1, true) ? Durchmesser1 / 1000.0 : 0.0;
              double Winkel = Sys.Core.IsPositiveFloat(this.Winkel, true) ? this.Winkel : 90.0;

              if ((Winkel.CompareTo(90.0) == 0) && (D2.CompareTo(D1) == 0)) // senkrechter Zylinder
              {
                // The cylinder coefficient uses Durchmesser (Abmessung[1]) unscaled, while D1 and
                // D2 above are in metres.
                if ((index == 0) && (Sys.Core.IsPositiveFloat(Durchmesser, true)))
                  return (0.25 * Math.PI * Durchmesser * Durchmesser);
              }
              else
              {
                double Radius1 = D1 / 2;
                double Radius2 = D2 / 2;
                // F is (Radius1 − Radius2) divided by Laenge as stored; a non-positive length
                // gives F = 0, which leaves only the constant term non-zero.
                double F = Sys.Core.IsPositiveFloat(Laenge, false) ? (Radius1 - Radius2) / Laenge : 0.0;

                switch (index)
                {
                  case 0:
                    return (Math.PI * Radius2 * Radius2);

                  case 1:
                    return (Math.PI * F * Radius2);

                  case 2:
                    return (Math.PI * F * F / 3);
                }
              }
            }
          }
        }
      }
      catch { ; }

      return 0.0;
    }

    /// <summary>
    /// Vertical extent of the section: the rectangular height, the larger diameter for a horizontal
    /// round section, and otherwise Laenge, each passed through Positify. Laenge is returned as
    /// stored, so it is in metres when LaengeInM is set.
    /// </summary>
    public double RealeHoeheInMM()
    {
      if (Erweitert)
      {
        if (Rechteckig)
          return Sys.Core.Positify(Hoehe);
        else
        {
          if (Waagerecht)
          {
            double D1 = Sys.Core.Positify(Durchmesser1);
            double D2 = Sys.Core.Positify(Durchmesser2);
            return D1.CompareTo(D2) > 0 ? D1 : D2;
          }
          else
            return Sys.Core.Positify(Laenge);
        }
      }
      else
        return Sys.Core.Positify(Laenge);
    }


    /// <summary>Wasseroberfläche in m²</summary>
    public double WasseroberflaecheInM2(double wasserstand)
    {
      // wasserstand is a level in millimetres; the result is the free water surface in m², and 0
      // for plain sections or after an exception.
      try
      {
        double L = Sys.Core.Positify(Laenge); if (!LaengeInM) L /= 1000.0;
        double Hw, B;

        if (Erweitert)
        {
          if (Rechteckig)
          {
            B = Sys.Core.Positify(Breite) / 1000.0;
            // A box has the same surface at every level: L × B.
            return L * B; // ------------------------------------------------------------------------------------------------------
          }
          else
          {
            double D1 = Sys.Core.Positify(Durchmesser2) / 1000.0;
            double D2 = Sys.Core.Positify(Durchmesser1) / 1000.0;
            double Winkel = Sys.Core.Positify(this.Winkel, 90.0);

            if (Waagerecht)
            {
              if ((Winkel.CompareTo(90.0) == 0) && (D2.CompareTo(D1) == 0)) // idealer Zylinder
              {
                Hw = wasserstand / 1000.0;
                // Above the axis the level is mirrored (Hw = 2R − Hw), because a chord at depth Hw
                // from the top is as wide as one at height Hw. Example: R 0.5 m, level 800 mm → Hw
                // 0.2, chord 2√(0.25 − 0.09) = 0.8 m, times L.
                double R = D2 / 2.0; if (Hw > R) Hw = 2.0 * R - Hw;
                double Radius2 = (R * R) - ((R - Hw) * (R - Hw));
                Radius2 = 2 * Math.Sqrt(Radius2);

                return Radius2 * L; // ------------------------------------------------------------------------------------------
              }
              else
              {
                Hw = wasserstand / 1000.0;

                double R1, R2;

                // R2 becomes the larger radius and R1 the smaller, whichever diameter holds it.
                if (D2 > D1)
                {
                  R1 = D1 / 2;
                  R2 = D2 / 2;
                }
                else
                {
                  R2 = D1 / 2;
                  R1 = D2 / 2;
                }

                if (Hw > R2) Hw = 2.0 * R2 - Hw;

                double rw = (R2 * R2) - ((R2 - Hw) * (R2 - Hw));

                rw = 2 * Math.Sqrt(rw);

                double rs;
                // Below R2 − R1 the level has not reached the small end circle, so the wet length
                // is cut back in proportion and that end contributes no width.
                if (Hw < (R2 - R1))
                {
                  L = L * Hw / (R2 - R1);
                  rs = 0;
                }
                else
                {
                  Hw = Hw - (R2 - R1);
                  rs = (R1 * R1) - ((R1 - Hw) * (R1 - Hw));
                  rs = 2 * Math.Sqrt(rs);
                }

                // Average of the two end chord widths times the wet length. Example: R2 0.5, R1
                // 0.3, L 2 m, level 400 mm: rw = 2√0.24 ≈ 0.98, Hw becomes 0.2, rs = 2√0.08 ≈
                // 0.57, result ≈ 1.55 m².
                return (rw + rs) * L / 2; // ----------------------------------------------------------------------------------
              }
            }
            else
            {
              if ((Winkel.CompareTo(90.0) == 0) && (D2.CompareTo(D1) == 0)) // senkrechter Zylinder
                return Math.PI / 4.0 * D2 * D2; // ------------------------------------------------------------------------------
              else
              {
                // The radius grows linearly from R1 (from Durchmesser1) at level 0 to R2 (from
                // Durchmesser2) at level L. Example: R1 0.3, R2 0.5, L 1 m, level 500 mm → Rw 0.4,
                // area ≈ 0.50 m².
                Hw = wasserstand / 1000.0;
                double R2 = D1 / 2;
                double R1 = D2 / 2;
                // an welcher Stelle liegt der Wasserspiegel?
                double Rw = ((R2 - R1) * (Hw / L)) + R1;
                return Rw * Rw * Math.PI; //  ----------------------------------------------------------------------------------
              }
            }
          }
        }
      }
      catch { }

      return 0;
    }


    /// <summary>
    /// Wetted wall area in m² between the levels hvon and hbis (mm). The floor is added only when
    /// MitUnten is set and hvon is at or below 0. Horizontal round and plain sections return 0.
    /// </summary>
    public double BenetzteOberflaecheinM2(double hvon, double hbis)
    {
      if (Erweitert)
      {
        try
        {
          double L = Sys.Core.Positify(Laenge); if (!LaengeInM) L /= 1000.0;
          double zw1, a, B;

          if (Rechteckig)
          {
            double Hu = (hbis - hvon) / 1000.0;
            B = Sys.Core.Positify(Breite) / 1000.0;

            // Example: L 2 m, B 1 m, band 0 to 500 mm: 2·2·0.5 + 2·1·0.5 = 3 m², plus L·B = 2 m²
            // of floor.
            zw1 = (2 * L * Hu) + (2 * B * Hu);

            // Breite is converted from mm to metres, like L and Hu.
            if ((MitUnten) && (hvon.CompareTo(0.0) <= 0))
              zw1 = zw1 + L * B;

            return zw1; // -----------------------------------------------------------------------------------------
          }
          else
          {
            if (!Waagerecht)
            {
              // Unlike the methods above, D1 here is Durchmesser1 and D2 is Durchmesser2.
              double D1 = Sys.Core.Positify(Durchmesser1) / 1000.0;
              double D2 = Sys.Core.Positify(Durchmesser2) / 1000.0;
              double Winkel = Sys.Core.Positify(this.Winkel, 90.0);

              if (Winkel.CompareTo(90.0) == 0) // senkrechter Zylinder
              {
                if (D1.CompareTo(D2) == 0) // senkrechter Zylinder ohne Böschungswinkel
                {
                  // Band of the cylinder wall: height difference times circumference.
                  zw1 = (hbis - hvon) / 1000.0 * D1 * Math.PI;

                  if ((MitUnten) && (hvon.CompareTo(0.0) <= 0))
                    zw1 = zw1 + Math.PI / 4 * D2 * D2;

                  return zw1; // ---------------------------------------------------------------------------------
                }
                else
                {
                  double r1 = D2 / 2;
                  double r2 = D1 / 2;

                  if (L > 0)
                  {
                    // The radius grows by S per metre from r2 (half of D1) at level 0; B and a are
                    // the radii at hvon and hbis.
                    double S = (r1 - r2) / L;

                    B = S * (hvon / 1000.0) + r2;
                    a = S * (hbis / 1000.0) + r2;

                    double Hu = (hbis - hvon) / 1000.0; // Höhenabstand der Wasseroberflächen

                    zw1 = (a - B) * (a - B) + (Hu * Hu);
                    // Frustum band: slant √((a − B)² + Hu²) times π(a + B). Example: r2 0.3, r1
                    // 0.5, L 1, band 0 to 500 mm: B 0.3, a 0.4, √0.26·π·0.7 ≈ 1.12 m².
                    zw1 = Math.Sqrt(zw1) * Math.PI * (a + B); // zw1 ist die Länge der Mittellinie des Kegelmantels

                    if ((MitUnten) && (hvon.CompareTo(0.0) <= 0)) // Die Bodenfläche des Kegels
                      zw1 = zw1 + Math.PI / 4 * D2 * D2;

                    return zw1; // ---------------------------------------------------------------------------------
                  }
                  else return 0.0;
                }
              }
              else // schräger Kegel
              {
                double zw4;

                // Oblique case: a and B become the radii at hbis and hvon (only when L > 0), then
                // the construction of the surface method is repeated with a in place of Radius1
                // and B in place of Radius2. Here r1, ay, r2, by and hinz play the roles of
                // DeltaU, uo, lo, DeltaO and DeltaW.
                a = D2 / 2;
                B = D1 / 2;

                if (L > 0)
                {
                  double S = (a - B) / L;

                  a = S * (hbis / 1000.0) + B;
                  B = S * (hvon / 1000.0) + B;
                }

                double Phi = 0.017453292519943295 * Winkel;

                double r1 = L;

                try
                {
                  r1 = Math.Cos(Phi) / Math.Sin(Phi);
                  r1 = r1 * L;
                  r1 = r1 + B - a;
                  r1 = L / r1;
                }
                catch
                {
                  r1 = 0;
                }

                double ay = 0;

                try
                {
                  ay = Math.Sin(Phi) / Math.Cos(Phi);
                  ay = r1 - ay;
                  ay = (r1 * a) / ay;
                }
                catch
                {
                  ay = 0;
                }

                double r2 = 0;

                try
                {
                  r2 = Math.Sin(Phi) / Math.Cos(Phi);
                  r2 = r2 * ay;
                }
                catch
                {
                  r2 = L;
                }

                double by = r2 - L;

                double hinz = 0;

                try
                {
                  hinz = Math.Cos(Phi) / Math.Sin(Phi);
                  hinz = hinz * by;
                }
                catch
                {
                  hinz = 0;
                }

                double Fo = 0;
                double a1 = 0;
                double a2 = 0.00087266462599716480;

                double a3 = 0;

                // Fo sums the figure over radius a with height r2, and Fu the one over B with
                // height by, using the same 7200-step angular sum; their difference is the wetted
                // mantle.
                while (a1 < 2.0 * Math.PI) // durchs gesamte Profil gehen
                {
                  a3 = a + (ay * Math.Sin(a1));

                  a3 = a3 * a3;
                  a3 = a3 + (r2 * r2);
                  a3 = Math.Sqrt(a3);

                  a3 = (a * a3) / 2;
                  a3 = a3 * a2;

                  Fo = Fo + a3;
                  a1 = a1 + a2;
                }

                double Fu = 0;
                a1 = 0;
                a2 = 0.00087266462599716480;

                while (a1 < 2.0 * Math.PI) // durchs gesamte Profil gehen
                {
                  a3 = B + (hinz * Math.Sin(a1));

                  a3 = a3 * a3;
                  a3 = a3 + (by * by);
                  a3 = Math.Sqrt(a3);

                  a3 = (B * a3) / 2;
                  a3 = a3 * a2;

                  Fu = Fu + a3;
                  a1 = a1 + a2;
                }

                zw4 = Fo - Fu;

                if ((MitUnten) && (hvon.CompareTo(0.0) <= 0))
                  zw4 = zw4 + Math.PI / 4 * D2 * D2;

                return zw4; // mit schrägen Flächen ------------------------------------------------------------------------
              }
            }
          }
        }
        catch { }
      }

      return 0;
    }

    /// <summary>
    /// Turns a volume into a fill height in millimetres; volumen is in m³, or in litres when liter
    /// is set. Boxes and standing cylinders use closed forms. Other shapes step the level upward
    /// and keep the last level whose volume does not exceed v. Plain sections and exceptions give
    /// 0.
    /// </summary>
    public double BerechneHoehendifferenz(double volumen, bool liter)
    {
      double v;
      v = liter ? (Sys.Core.Positify(volumen) / 1000.0) : Sys.Core.Positify(volumen);

      double tmp = 0;

      if (Erweitert)
      {
        double L;
        // step is the slice length along the axis for the numeric volumes and step2 the level
        // increment, both in metres, so levels resolve to 0.01 mm.
        double step = 0.0001;
        double step2 = 0.00001;

        try
        {
          double r1 = 0, r2 = 0, alpha = 0;
          double a = 0, a1 = 0, a2 = 0, sum = 0, suma = 0;
          double hs = 0;

          L = Sys.Core.Positify(Laenge); if (!LaengeInM) L /= 1000.0;

          if (Rechteckig)
          {
            r1 = Sys.Core.Positify(Breite) / 1000.0;
            // Example: L 2 m and Breite 500 mm give a base of 1 m²; v 0.3 m³ → 0.3 m → 300 mm.
            suma = L * r1;
            if (suma.CompareTo(0.0) == 0)
              tmp = 0.0;
            else
              tmp = v / suma;
          }
          else
          {
            if (Waagerecht)
            {
              double D1 = Sys.Core.Positify(Durchmesser1) / 1000.0;
              double D2 = Sys.Core.Positify(Durchmesser2) / 1000.0;
              double Winkel = Sys.Core.Positify(this.Winkel, 90.0);

              if ((D2.CompareTo(D1) == 0) && (Winkel.CompareTo(90.0) == 0)) // idealer Zylinder
              {
                tmp = 0;

                double r = D1 / 2;
                double dr = step2;
                double hu = 0;
                double dh = 0;
                double vs = L * Math.PI / 4 * D1 * D1; // Sollvolumen
                double vol = 0;
                suma = 0;
                hs = 0;

                // The level is dr + dh. dr climbs from step2 up to r, and once it would pass r the
                // surplus moves into dh.
                if (dr > r) { dh = dr - r; dr = r; };

                if (dh > (r)) dh = r;
                if (r > 0)
                  while ((dr + dh) <= (D1))
                  {
                    // Below the axis, hu is the height of the wet segment; above it, hu = r − dh
                    // is the dry segment at the top, and the volume is the full vs minus that
                    // segment.
                    if (dr >= r) hu = r - dh; else hu = dr;

                    vol = 0;

                    if (hu > 0)
                    {
                      // hs is the chord width for the segment formula at height hu. With r =
                      // 0.5 and hu = 0.1, hs = 2·√(0.25 − 0.16) = 0.6.
                      hs = r - hu;
                      hs = Math.Pow(hs, 2);
                      hs = Math.Pow((double)r, 2) - hs;
                      hs = Math.Sqrt(hs);
                      hs = hs * 2;
                      if (hs.CompareTo(0.0) == 0)
                        a = 0;
                      else
                      {
                        // Circle segment area from chord hs and height hu; times L it gives the
                        // segment volume.
                        a2 = 4.0 * hu * hu + (hs * hs);
                        a = 0.5 * Math.Atan(2 * hu / hs);
                        a = a * a2 * a2;
                        a1 = hu * hs * (4.0 * hu * hu - (hs * hs));
                        a = a + a1;
                        a = a / (16.0 * hu * hu);
                      }

                      vol = vol + (a * L);
                    }

                    if (dr >= r)
                      suma = vs - vol;
                    else
                      suma = vol;

                    // While the volume fits, the level is recorded and stepped on. The first level
                    // that overshoots ends the loop by pushing dr and dh to D1, so tmp keeps the
                    // last level that fits.
                    if (suma <= v)
                    {
                      tmp = dr + dh;

                      if (tmp >= D1)
                      {
                        dr = D1;
                        dh = D1;
                      }
                      else
                      {
                        dr = dr + dh + step2;
                        if (dr > r) { dh = dr - r; dr = r; };

                        if (dh > (r)) dh = r;
                      }
                    }
                    else
                    {
                      dr = D1;
                      dh = D1;
                    }
                  }
              }
              else
              {
                if (Winkel.CompareTo(90.0) == 0)  // senkrechter Kegel
                {
                  // r2 ist der kleinere Radius, r1 der grössere
                  double Differenz = Math.Abs((D1 / 2) - (D2 / 2));

                  // r1 becomes the larger radius and r2 the smaller; vs is the full frustum
                  // volume.
                  if (D1 > D2)
                  {
                    r2 = D2 / 2;
                    r1 = D1 / 2;
                  }
                  else
                  {
                    r1 = D2 / 2;
                    r2 = D1 / 2;
                  }

                  double vs = (r1 * r1) + (r1 * r2) + (r2 * r2);
                  vs = (double)(Math.PI * L * vs) / (double)3.0; // Sollvolumen
                  tmp = 0.0;

                  // Same two-stage level as the cylinder, measured in the larger end circle, whose
                  // height is r = 2·r1.
                  double dr = step2,
                         Hu = 0.0,
                         dh = 0,
                         r = r1 * 2;

                  double vol, rx, hx;

                  if (dr > r1) { dh = dr - r1; dr = r1; };
                  if (dh > (r1)) dh = r1;

                  if (r1 > 0.0)
                    while ((dr + dh) <= (r))
                    {
                      if (dr >= r1) Hu = r1 - dh; else Hu = dr;

                      vol = 0;
                      a1 = step;
                      while (a1 < L)
                      {
                        // Slices of length step: the slice radius rx grows linearly from r2 to r1,
                        // and hx = rx − (r1 − Hu) is the segment height in that slice. Slices
                        // where hx is not positive add nothing.
                        rx = (Differenz * a1 / L) + r2;
                        hx = rx - (r1 - Hu);

                        if (hx > 0)
                        {
                          hs = rx - hx;
                          hs = hs * hs;
                          hs = 2 * Math.Sqrt((rx * rx) - hs);

                          if (hs == 0)
                            a = 0;
                          else
                          {
                            a2 = 4.0 * hx * hx + (hs * hs);
                            a = 0.5 * Math.Atan(2 * hx / hs);
                            a = a * a2 * a2;
                            a = a + (hx * hs * (4.0 * hx * hx - (hs * hs)));
                            a = a / (16.0 * hx * hx);
                          }

                          vol = vol + (a * step);
                        }

                        a1 = a1 + step;
                      }

                      if (dr >= r1)
                        suma = vs - vol;
                      else
                        suma = vol;

                      // Same stopping rule as the cylinder: keep the last fitting level and jump
                      // to r on the first overshoot.
                      if (suma <= v)
                      {
                        tmp = dr + dh;

                        if (tmp >= r)
                        {
                          dr = r;
                          dh = r;
                        }
                        else
                        {
                          dr = dr + dh + step2;
                          if (dr > r1) { dh = dr - r1; dr = r1; };

                          if (dh > (r1)) dh = r1;
                        }
                      }
                      else
                      {
                        dr = r;
                        dh = r;
                      }

                    } // while (dr+dh<=r)
                } // if winkel=90
                else	// schräger Kegel in der Breite
                {
                  tmp = 0;
                  if ((D1) > (D2))
                  {
                    r2 = D2 / 2;
                    r1 = D1 / 2;
                  }
                  else
                  {
                    r1 = D2 / 2;
                    r2 = D1 / 2;
                  }

                  // Offset a at the far end: above 90 degrees a = r1 + L·tan(Winkel − 90),
                  // otherwise a = r1 − L/tan(Winkel). Example: Winkel 45, r1 0.5, L 0.2 gives a =
                  // 0.3.
                  if (Winkel > 90.0)
                  {
                    Winkel = Winkel - 90.0;
                    Winkel = (double)0.017453292519943295 * Winkel;
                    a = (double)r1 + L * Math.Tan(Winkel);
                  }
                  else
                  {
                    Winkel = 0.017453292519943295 * Winkel;
                    a = r1 - (L / (Math.Tan(Winkel)));
                  }

                  // H, the full height of the larger circle, bounds the level a2, which climbs in
                  // step2.
                  double H = r1 * 2;
                  a2 = step2;

                  if (a2 > H) a2 = H;

                  // H	gesamte Höhe
                  // a2 	Wasserstand
                  // r1	grosser Radius
                  // r2	kleiner Radius
                  double xs;
                  double ys;
                  double lz;
                  double zs;
                  double hx;
                  double hy;
                  double q;
                  double seg;

                  if (H > 0)
                    while (a2 <= H)
                    {
                      sum = 0;

                      a1 = step;
                      while (a1 < L)
                      {
                        // In each slice, xs moves linearly from r1 toward a and ys from 0 toward a
                        // − r2. lz = xs − ys serves as the slice radius and hx as the depth in it.
                        // Once hx reaches lz, the dry segment is taken from the full circle
                        // π·lz²·step.
                        xs = (a - r1) * a1 / L;
                        xs = xs + r1;

                        ys = (a - r2) * a1 / L;

                        lz = xs - ys;
                        zs = xs + lz;
                        hx = zs - (2 * r1 - a2);

                        if (hx > 0)
                        {
                          if (hx >= lz) hy = hx - lz; else hy = hx;

                          if (hy > 0)
                          {
                            hs = 2 * Math.Sqrt((hx * hx) + ((hx - hy) * (hx - hy)));

                            if (hs == 0)
                              seg = 0;
                            else
                            {
                              q = 4.0 * hy * hy + (hs * hs);
                              seg = 0.5 * Math.Atan(2 * hy / hs);
                              seg = seg * q * q;
                              seg = seg + (hy * hs * (4.0 * hy * hy - (hs * hs)));
                              seg = seg / (16.0 * hy * hy);
                            }

                            suma = seg * step;
                          }
                          else
                            suma = 0;

                          if (hx >= lz)
                            suma = (Math.PI * lz * lz * step) - suma;

                          sum = sum + suma;
                        }

                        a1 = a1 + step;
                      }

                      // Keep the last level whose summed volume fits; on the first overshoot, jump
                      // past H to end the loop.
                      if (sum <= v)
                      {
                        tmp = a2;

                        if (a2 >= H)
                          a2 = H + step2;
                        else
                          a2 = a2 + step2;
                      }
                      else
                        a2 = H + step2;
                    }
                }
              }
            } // waagerecht
            else
            {
              double D1 = Sys.Core.Positify(Durchmesser1) / 1000.0;
              double D2 = Sys.Core.Positify(Durchmesser2) / 1000.0;
              double Winkel = Sys.Core.Positify(this.Winkel, 90.0);

              if ((D1.CompareTo(D2) == 0) && (Winkel.CompareTo(90.0) == 0)) // idealer senkrechter Zylinder
              {
                // Example: D 1 m and v 0.785 m³ give 4·0.785/π ≈ 1.0 m, about 1000 mm.
                double S = D1 * D1;

                if (S.CompareTo(0.0) == 0)
                  tmp = 0;
                else
                  tmp = v * 4.0 / S / Math.PI; // weil einfacher rechnet
              }
              else
              {
                #region Sonstige Formen
                tmp = 0;
                // Other standing shapes: the radius runs linearly from r2 (from Durchmesser1) at
                // the bottom to r1 at L. alpha climbs in step2, and the frustum volume up to
                // height alpha is compared with v; the angle is not used.
                r1 = D2 / 2;
                r2 = D1 / 2;
                alpha = step2;

                if (alpha > L) alpha = L;

                if (L > 0)
                  while (alpha <= L)
                  {
                    hs = r1 - r2;
                    hs = hs * alpha / L;
                    hs = hs + r2;
                    sum = (hs * hs) + (hs * r2) + (r2 * r2);
                    sum = alpha * Math.PI * sum / 3;

                    if (sum <= v)
                    {
                      tmp = alpha;
                      // alpha is clamped to L, so the full height is tested once; after that it
                      // steps beyond L and the loop ends.
                      if (alpha < L)
                        alpha = Math.Min(L, alpha + step2);
                      else
                        alpha = alpha + step2;
                    }
                    else
                      alpha = L + step2;
                  }
                #endregion
              }
            }
          }

        }
        catch { }
      }
      else
        tmp = 0.0;

      // Metres to millimetres.
      return tmp * 1000.0;
    }
    #endregion
    // ***************************************************************************************************************************
    #region Änderungsparameter
    public override void ParamFunc(ParamArgs args)
    {
      // Each ID maps one property to a parameter entry; every Func a case does not handle, and
      // every other ID, goes to the base. Visible checks whether the ID is on the current Page.
      // Consequence asks the owning Protokoll, when set, to refresh after a change.
      switch (args.ID)
      {
        // 3101 Benutzt; Set goes through the property, so Data.Benutzt follows.
        case 3101:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.State; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Get: args.StateVal = Benutzt; break;
            case PFCT.Set: Benutzt = args.StateVal; break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3102 Erweitert has no Consequence case, so that call goes to the base and the Protokoll
        // refresh is not triggered from here.
        case 3102:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.State; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Get: args.StateVal = Erweitert; break;
            case PFCT.Set: Erweitert = args.StateVal; break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3103 shows Laenge for rectangular sections and Durchmesser1 for round ones. Title and
        // unit follow the same flags, with metres only for a rectangular length with LaengeInM
        // set.
        case 3103:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.Float; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title:
              if (Rechteckig) args.TextVal = "l: " + Localization.Text(IDS.Laenge); else if (Waagerecht) args.TextVal = "d1: Ø " + Localization.Text(IDS.Links); else args.TextVal = "d1: Ø " + Localization.Text(IDS.Oben);
              break;
            case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
            case PFCT.Digits: args.IntVal = -1; break;
            case PFCT.Unit: args.TextVal = Rechteckig && LaengeInM ? "m" : "mm"; break;
            case PFCT.Get: args.FloatVal = Rechteckig ? Laenge : Durchmesser1; break;
            case PFCT.Set:
              if (Rechteckig) Laenge = args.FloatVal;
              else
                Durchmesser1 = args.FloatVal;
              break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3104 shows Breite (Abmessung[1]) for rectangular and Durchmesser2 (Abmessung[2]) for
        // round sections, always in mm.
        case 3104:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.Float; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title:
              if (Rechteckig) args.TextVal = "b: " + Localization.Text(IDS.Breite); else if (Waagerecht) args.TextVal = "d2: Ø " + Localization.Text(IDS.Rechts); else args.TextVal = "d2: Ø " + Localization.Text(IDS.Unten);
              break;
            case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
            case PFCT.Digits: args.IntVal = -1; break;
            case PFCT.Unit: args.TextVal = "mm"; break;
            case PFCT.Get: args.FloatVal = Rechteckig ? Breite : Durchmesser2; break;
            case PFCT.Set:
              if (Rechteckig) Breite = args.FloatVal;
              else
                Durchmesser2 = args.FloatVal;
              break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3105 shows Hoehe for rectangular sections and otherwise Laenge, titled as height when
        // standing and length when horizontal; metres only for round sections with LaengeInM.
        case 3105:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.Float; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title:
              if (Rechteckig || !Waagerecht) args.TextVal = "h: " + Localization.Text(IDS.Hoehe); else args.TextVal = "l: " + Localization.Text(IDS.Laenge);
              break;
            case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
            case PFCT.Digits: args.IntVal = -1; break;
            case PFCT.Unit: if (!Rechteckig && LaengeInM) args.TextVal = "m"; else args.TextVal = "mm"; break;
            case PFCT.Get: args.FloatVal = (Rechteckig) ? Hoehe : Laenge; break;
            case PFCT.Set:
              if (Rechteckig) Hoehe = args.FloatVal;
              else
                Laenge = args.FloatVal;
              break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3106 is the angle in degrees.
        case 3106:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.Float; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title:
              args.TextVal = Localization.Text(IDS.DORREVAN_Winkel); break;
            case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
            case PFCT.Digits: args.IntVal = -1; break;
            case PFCT.Unit: args.TextVal = "°"; break;
            case PFCT.Get: args.FloatVal = Winkel; break;
            case PFCT.Set: Winkel = args.FloatVal; break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3107 Rechteckig: its Consequence refreshes 3103–3105 because their title, unit and value
        // switch with the shape.
        case 3107:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.State; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_rechteckig); break;
            case PFCT.Get: args.StateVal = Rechteckig; break;
            case PFCT.Set: Rechteckig = args.StateVal; break;
            case PFCT.Consequence: UpdateEntry(3103); UpdateEntry(3104); UpdateEntry(3105); Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3108 MitOben has no Visible case, so that query goes to the base; its title depends on
        // Waagerecht.
        case 3108:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.State; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title:
              args.TextVal = (Waagerecht) ? Localization.Text(IDS.DORREVAN_linkes_Teil_berücksichtigen) : Localization.Text(IDS.DORREVAN_Oberteil_berücksichtigen); break;
            case PFCT.Get: args.StateVal = MitOben; break;
            case PFCT.Set: MitOben = args.StateVal; break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3109 MitUnten; its title depends on Waagerecht, like 3108.
        case 3109:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.State; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title:
              args.TextVal = (Waagerecht) ? Localization.Text(IDS.DORREVAN_rechtes_Teil_berücksichtigen) : Localization.Text(IDS.DORREVAN_Unterteil_berücksichtigen); break;
            case PFCT.Get: args.StateVal = MitUnten; break;
            case PFCT.Set: MitUnten = args.StateVal; break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3110 GeradeSeite, which affects only the exported Schachttyp.
        case 3110:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.State; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_eine_gerade_Seite); break;
            case PFCT.Get: args.StateVal = GeradeSeite; break;
            case PFCT.Set: GeradeSeite = args.StateVal; break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3111 Waagerecht refreshes 3103–3105 and 3108–3109 because their titles change with the
        // orientation.
        case 3111:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.State; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_waagerecht); break;
            case PFCT.Get: args.StateVal = Waagerecht; break;
            case PFCT.Set: Waagerecht = args.StateVal; break;
            case PFCT.Consequence: UpdateEntry(3103); UpdateEntry(3104); UpdateEntry(3105); UpdateEntry(3108); UpdateEntry(3109); Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // 3112 OhneOberflaeche.
        case 3112:
          switch (args.Func)
          {
            case PFCT.Type: args.Type = ParamType.State; break;
            case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
            case PFCT.Editable: args.StateVal = true; break;
            case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Oberfläche_nicht_berücksichtigen); break;
            case PFCT.Get: args.StateVal = OhneOberflaeche; break;
            case PFCT.Set: OhneOberflaeche = args.StateVal; break;
            case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(); break;
            default: base.ParamFunc(args); break;
          }
          break;

        // IDs outside 3101–3112 are handled entirely by the base.
        default: base.ParamFunc(args); break;
      }

    }
    #endregion
    // ***************************************************************************************************************************

  } // class Section

  // *****************************************************************************************************************************

} // namespace NORDELIX.DORREVAN.LWA
