using NORDELIX.DORREVAN;
using NORDELIX.DORREVAN.Base;

namespace NORDELIX.Tests;

/// <summary>
/// Rules a pipe test's verdict rests on: the logger's packed numbers, the pressure units, and the
/// W 400-2 and G 469 limits and pass/fail decisions of an evaluation. The expected values are worked
/// out by hand from the norms' formulas. With no recorded values the protocol keeps the pressures
/// entered here, as it does for values typed into an evaluation.
/// </summary>
public class NormRulesTests
{
    static readonly DateTime T0 = new DateTime(2024, 5, 6, 8, 0, 0);

    // Outside the app no language is chosen and every result text is empty; German is the one table.
    public NormRulesTests() => Localization.Language = Language.German;

    static Data Evaluation(TestType type, int norm)
    {
        var data = new Data { Typ = type, Vorschrift = norm };
        data.Variante = Variation.Auswertung;
        return data;
    }

    // One used section: PE 100 SDR 11 (row 4 of the material table: E = 1200, factor 105 %),
    // 100 m long, 110 mm outside, 10 mm wall, so 90 mm inside.
    static NORDELIX.DORREVAN.W400.Protocol W400(Data data)
    {
        var pipe = data.Abschnittdaten[0];
        pipe.Benutzt = true;
        pipe.Abmessung[0] = 100;
        pipe.Abmessung[1] = 110;
        pipe.Abmessung[2] = 10;
        pipe.Werte[0].Index = 4;
        var protocol = new NORDELIX.DORREVAN.W400.Protocol(data, new NORDELIX.DORREVAN.Base.Device());
        protocol.ValidiereLeitungsdaten();
        return protocol;
    }

    static void Evaluate(NORDELIX.DORREVAN.Base.Protocol protocol)
    {
        protocol.AktualisierePruefungsvorgaben(false);
        protocol.AktualisiereBewertung();
    }

    // 0.1 · (factor/100) · π/4 · di² · L · (1/2027 + di/(E·s)), the water taken up per bar.
    static readonly double WaterPerBar = 0.1 * 1.05 * Math.PI / 4 * 90 * 90 * 100 * (1.0 / 2027 + 90.0 / (1200 * 10));

    [Fact]
    public void LoggerLongwordsCarryTheirDecimalsInTheTopBits()
    {
        Assert.Equal(12.34, NORDELIX.DORREVAN.Core.LongwordToDouble(0x800004D2u), 9);   // 2 decimals, 1234
        Assert.Equal(0.5, NORDELIX.DORREVAN.Core.LongwordToDouble(0xC00001F4u), 9);     // 3 decimals, 500
        Assert.Equal(1073741823.0, NORDELIX.DORREVAN.Core.LongwordToDouble(0x3FFFFFFFu));
        Assert.Equal(-1.0, NORDELIX.DORREVAN.Core.LongwordToDouble(uint.MaxValue));
        Assert.Equal(7.0, NORDELIX.DORREVAN.Core.LongwordToDouble(uint.MaxValue, 7.0));

        Assert.Equal(0x4000007Du, NORDELIX.DORREVAN.Core.DoubleToLongword(12.5));        // 1 decimal, 125
        Assert.Equal(0x800004D2u, NORDELIX.DORREVAN.Core.DoubleToLongword(12.34));
        Assert.Equal(0xC00004D2u, NORDELIX.DORREVAN.Core.DoubleToLongword(1.2344));      // cut to 3 decimals
        Assert.Equal(300u, NORDELIX.DORREVAN.Core.DoubleToLongword(300.0));
        Assert.Equal(0xC0000BB8u, NORDELIX.DORREVAN.Core.DoubleToLongword(3.0, 3));
        Assert.Equal(uint.MaxValue, NORDELIX.DORREVAN.Core.DoubleToLongword(-0.5));
        Assert.Equal(uint.MaxValue, NORDELIX.DORREVAN.Core.DoubleToLongword(double.NaN));

        Assert.Equal(-1, NORDELIX.DORREVAN.Core.LongwordToSeconds(uint.MaxValue));
        Assert.Equal(9900, NORDELIX.DORREVAN.Core.LongwordToSeconds(9900u));
        Assert.Equal(uint.MaxValue, NORDELIX.DORREVAN.Core.SecondsToLongword(-1));
        Assert.Equal(9900u, NORDELIX.DORREVAN.Core.SecondsToLongword(9900));
    }

    [Fact]
    public void PressuresConvertBetweenMbarBarKPaAndMPa()
    {
        Assert.Equal(250.0, NORDELIX.DORREVAN.Core.Druckumrechnung(2.5, "bar", "kPa"), 9);
        Assert.Equal(0.03, NORDELIX.DORREVAN.Core.Druckumrechnung(30, "mbar", "bar"), 9);
        Assert.Equal(15.0, NORDELIX.DORREVAN.Core.Druckumrechnung(150, "mbar", "kpa"), 9);
        Assert.Equal(10000.0, NORDELIX.DORREVAN.Core.Druckumrechnung(1, "MPa", "mbar"), 9);
        Assert.Equal(0.35, NORDELIX.DORREVAN.Core.Druckumrechnung(3.5, "BAR", "MPa"), 9);
        Assert.Equal(4.5, NORDELIX.DORREVAN.Core.Druckumrechnung(450, "kPa", "bar"), 9);
        Assert.Equal(42.0, NORDELIX.DORREVAN.Core.Druckumrechnung(42, "psi", "bar"));    // unknown unit: unchanged

        Assert.Equal(1000.0, NORDELIX.DORREVAN.Core.UmrechnungsfaktorInKPa("MPa"));
        Assert.Equal(1.0, NORDELIX.DORREVAN.Core.UmrechnungsfaktorInKPa("kpa"));
        Assert.Equal(100.0, NORDELIX.DORREVAN.Core.UmrechnungsfaktorInKPa("Bar"));
        Assert.Equal(0.1, NORDELIX.DORREVAN.Core.UmrechnungsfaktorInKPa("mbar"));
    }

    [Fact]
    public void W400BnvNeedsTheMinimumDropAndAMainChangeWithinTheDropToTheMainStart()
    {
        string Run(double dropEnd, double mainEnd, out double minimum, out double allowed, out int vp)
        {
            var data = Evaluation(TestType.W400, 402);
            var p = W400(data);
            p.Saettigungsphase = T0;
            p.Druckabfalltestbeginn = T0.AddMinutes(30);   // hold 30 min
            p.Druckabfalltestende = T0.AddMinutes(40);
            p.Hauptpruefungsbeginn = T0.AddMinutes(45);
            p.Hauptpruefungsende = T0.AddMinutes(105);     // main test 60 min
            p.Druckabfallstartdruck = 10.0;
            p.Druckabfallenddruck = dropEnd;
            p.Hauptstartdruck = 10.0;
            p.Hauptenddruck = mainEnd;
            Evaluate(p);
            minimum = p.Mindestdruckabfall;
            allowed = p.ZulaessigeHauptdruckaenderung;
            vp = p.VP_Bewertung;
            Assert.Equal(90.0, p.ZulaessigeAblassmenge, 9);   // Σ L·di/100
            return p.Ergebnistext();
        }

        // Δp_min = Σ(L·di/100) / water per bar = 90 / 533.9... ≈ 0.1686 bar.
        double expectedMinimum = 90.0 / WaterPerBar;
        Assert.Equal(0.16856, expectedMinimum, 4);

        var text = Run(9.8, 9.85, out var minimum, out var allowed, out var vp);
        Assert.Equal(expectedMinimum, minimum, 9);
        Assert.Equal(0.2, allowed, 9);                      // |main start 10.0 - drop end 9.8|
        Assert.Equal(0x10 | 0x20 | 0x01, vp);               // rated, drop test ok, hold time kept
        Assert.Equal(Localization.Text(IDS.NachPruefnormDicht), text);

        Assert.Equal(Localization.Text(IDS.NachPruefnormUndicht), Run(9.8, 9.75, out _, out _, out _));   // 0.25 > 0.2
        Assert.Equal(Localization.Text(IDS.LeitungNichtAusreichendEntlueftet), Run(9.85, 9.9, out _, out _, out vp)); // 0.15 ≤ 0.1686
        Assert.Equal(0x10 | 0x01, vp);
        Assert.NotEqual(Localization.Text(IDS.NachPruefnormDicht), Localization.Text(IDS.NachPruefnormUndicht));
    }

    [Fact]
    public void W400NvEmAllowsTheWaterTakenUpAnd0_1BarOr0_15BarOverTheLongerExtendedTest()
    {
        NORDELIX.DORREVAN.W400.Protocol Run(bool extension, double drained, double mainEnd, double mainHours)
        {
            var data = Evaluation(TestType.W400, 406);
            var p = W400(data);
            p.MitVerlaengerung = extension;
            p.Saettigungsphase = T0;
            p.Druckabfalltestbeginn = T0.AddHours(1);       // hold 1 h
            p.Druckabfalltestende = T0.AddHours(1.25);
            p.Hauptpruefungsbeginn = T0.AddHours(24);       // pre-test 24 h
            p.Hauptpruefungsende = T0.AddHours(24 + mainHours);
            p.Druckabfallstartdruck = 10.0;
            p.Druckabfallenddruck = 9.5;
            p.GemesseneAblassmenge = drained;
            p.Hauptstartdruck = 10.0;
            p.Hauptenddruck = mainEnd;
            Evaluate(p);
            return p;
        }

        // Allowed drained water = water per bar · measured drop 0.5 bar ≈ 266.97 ml.
        var p = Run(false, 250, 9.92, 3);
        Assert.Equal(WaterPerBar * 0.5, p.ZulaessigeAblassmenge, 6);
        Assert.Equal(0.1, p.ZulaessigeHauptdruckaenderung, 9);
        Assert.Equal(0x04 | 0x08 | 0x01, p.HP_Bewertung);
        Assert.Equal(Localization.Text(IDS.NachPruefnormDicht), p.Ergebnistext());

        Assert.Equal(Localization.Text(IDS.NachPruefnormUndicht), Run(false, 250, 9.88, 3).Ergebnistext());   // 0.12 > 0.1
        p = Run(true, 250, 9.88, 4.5);                                                                         // 0.12 ≤ 0.15
        Assert.Equal(0.15, p.ZulaessigeHauptdruckaenderung, 9);
        Assert.Equal(Localization.Text(IDS.NachPruefnormDicht), p.Ergebnistext());
        Assert.Equal(Localization.Text(IDS.PruefzeitNichtEingehalten), Run(true, 250, 9.88, 3).Ergebnistext()); // extended test needs 270 min
        Assert.Equal(Localization.Text(IDS.Druckabfallpruefung) + ": " + Localization.Text(IDS.nichtbestanden),
            Run(false, 280, 9.92, 3).Ergebnistext());                                                          // 280 ml > 266.97 ml
    }

    [Fact]
    public void G469LimitsThePressureLossTo50MbarForB3AndTo1_4PerMilleOfTheAbsoluteStartForC3()
    {
        (string text, Data data) Run(int norm, double start, double end, double minutes, double t1 = double.NaN, double t2 = double.NaN)
        {
            var data = Evaluation(TestType.G469, norm);
            var p = new NORDELIX.DORREVAN.G469.Protocol(data, new NORDELIX.DORREVAN.Base.Device());
            p.ValidiereLeitungsdaten();
            if (!double.IsNaN(t1))
            {
                // One exposed section (laying type 2), so the whole outside temperature change counts.
                var section = (NORDELIX.DORREVAN.G469.Section)p.Abschnitte[0];
                section.Benutzt = true;
                section.Verlegeart = 2;
                section.ManuelleVolumeneingabe = true;
                section.Volumen = 1;
                data.Pruefungen[4].Wert[1].Beginn = t1;   // °C
                data.Pruefungen[4].Wert[1].Ende = t2;
            }
            p.Dichtheitstestbeginn = T0;
            p.Dichtheitstestende = T0.AddMinutes(minutes);
            data.Pruefungen[4].Wert[0].Beginn = start;   // mbar, gauge
            data.Pruefungen[4].Wert[0].Ende = end;
            Evaluate(p);
            return (p.Ergebnistext(true), data);
        }
        string dicht = Localization.Text(IDS.NachPruefnormDicht), undicht = Localization.Text(IDS.NachPruefnormUndicht);

        // B 3: fixed 50 mbar over at least 30 minutes; a rise counts as tight.
        var (text, data) = Run(468, 1000, 960, 30);
        Assert.Equal(50.0, data.Pruefungen[4].Wert[0].Zulaessig, 9);
        Assert.Equal(-40.0, data.Pruefungen[4].Wert[0].Aenderung, 9);
        Assert.Equal(dicht, text);
        Assert.Equal(undicht, Run(468, 1000, 940, 30).text);
        Assert.Equal(dicht, Run(468, 1000, 1005, 30).text);
        Assert.Equal(Localization.Text(IDS.PruefzeitNichtEingehalten), Run(468, 1000, 960, 20).text);

        // C 3: 1.4 ‰ of (2000 mbar + 1013.25 mbar air pressure) = 4.21855 mbar over 24 hours.
        (text, data) = Run(469, 2000, 1997, 24 * 60);
        Assert.Equal(4.21855, data.Pruefungen[4].Wert[0].Zulaessig, 9);
        Assert.Equal(-3.0, data.Pruefungen[4].Wert[0].Aenderung, 9);
        Assert.Equal(dicht, text);
        Assert.Equal(undicht, Run(469, 2000, 1995, 24 * 60).text);
        Assert.Equal(Localization.Text(IDS.PruefzeitNichtEingehalten), Run(469, 2000, 1997, 23 * 60).text);
        // Cooling from 10 °C to 9 °C lowers the pressure by 3013.25 / 283.15 ≈ 10.64 mbar, which is
        // taken off the measured -10 mbar: +0.64 mbar remain, tight.
        Assert.Equal(dicht, Run(469, 2000, 1990, 24 * 60, 10, 9).text);
    }

    [Fact]
    public void GE101TestPressuresFollowTheMaximumOperatingPressure()
    {
        Data Run(int norm, int kind, double mop)
        {
            var data = new Data { Typ = TestType.GE101, Vorschrift = norm, Pruefart = kind };
            data.Zusatzwert[0] = mop;                        // MOP in bar
            var p = new NORDELIX.DORREVAN.GE101.Protocol(data, new NORDELIX.DORREVAN.Base.Device());
            p.ValidiereLeitungsdaten();
            p.AktualisierePruefungsvorgaben(false);
            return data;
        }
        double Fp(Data d) => d.Pruefungen[0].Vorgabe.Druck;
        double Dp(Data d) => d.Pruefungen[2].Vorgabe.Druck;

        Assert.Equal(15.0, Dp(Run(331, 0, 10)), 9);          // medium pressure: max(1.5 · 10, 10 + 2)
        Assert.Equal(4.0, Dp(Run(331, 0, 2)), 9);            // max(1.5 · 2, 2 + 2)
        Assert.Equal(26.0, Fp(Run(332, 0, 20)), 9);          // high pressure strength test: max(1.3 · 20, 24)
        Assert.Equal(24.0, Fp(Run(332, 0, 10)), 9);
        var both = Run(332, 2, 20);                           // both tests: tightness at 1.1 · MOP, at most the strength pressure
        Assert.Equal(26.0, Fp(both), 9);
        Assert.Equal(22.0, Dp(both), 9);
        Assert.Equal(1.0, Fp(Run(330, 0, 0.05)), 9);         // low pressure strength test: 1 bar
        Assert.Equal(0.15, Dp(Run(330, 1, 0.05)), 9);        // low pressure tightness test: at least 150 mbar for a small volume
    }

    [Fact]
    public void GE101SectionKeepsItsDimensionsThroughTheProtocolRecord()
    {
        var section = new NORDELIX.DORREVAN.GE101.Section(new NORDELIX.DORREVAN.Pipe.Data())
            { Benutzt = true, ManuelleVolumeneingabe = true, Laenge = 120, Aussendurchmesser = 110, SDR = 11, Volumen = 0.75 };
        var record = new NORDELIX.DL.NORDELIX3.ProtocolSectionData();
        section.ConvertTo(record);
        var reopened = new NORDELIX.DORREVAN.GE101.Section(new NORDELIX.DORREVAN.Pipe.Data());
        reopened.ConvertFrom(record);
        Assert.True(reopened.Benutzt);
        Assert.Equal(120.0, reopened.Laenge, 9);
        Assert.Equal(110.0, reopened.Aussendurchmesser, 9);
        Assert.Equal(11.0, reopened.SDR, 9);
        Assert.Equal(0.75, reopened.Volumen, 9);
    }

    [Fact]
    public void LwaSurfacesOfARectangularShaftAreInSquareMetres()
    {
        // 2 m long, 1000 mm wide; the wetted walls up to 500 mm, without the bottom.
        var shaft = new NORDELIX.DORREVAN.LWA.Section(new NORDELIX.DORREVAN.Pipe.Data())
            { Erweitert = true, Rechteckig = true, LaengeInM = true, Laenge = 2, Breite = 1000 };
        Assert.Equal(2.0, shaft.WasseroberflaecheInM2(500), 9);
        Assert.Equal(2 * 2 * 0.5 + 2 * 1 * 0.5, shaft.BenetzteOberflaecheinM2(0, 500), 9);
    }
}
