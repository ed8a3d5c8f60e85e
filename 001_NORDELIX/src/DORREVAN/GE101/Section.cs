/*
 * Models one pipe section of a GE101 protocol. Length, outer diameter and SDR are kept in the
 * shared Data.Abmessung array, and flags are kept as bits of Data.Optionen. From these it derives
 * the inner diameter and the volume, and checks the length against limits set by the owning
 * protocol's test rule. It copies its values to and from two record formats. ParamFunc answers the
 * parameter editor per ID: a Set is followed by a Consequence, which recomputes the volume unless
 * it is entered by hand, refreshes entry 3105 and asks Protokoll to update.
 */
using System;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DL.Specialization;

namespace NORDELIX.DORREVAN.GE101
{
/// <summary>
/// Base class of sections in the NORDELIX.DORREVAN.GE101 classes library
/// -> serialization: ProtocolSection in NORDELIX.DL.NORDELIX3
/// </summary>
public class Section : NORDELIX.DORREVAN.Pipe.Section
{
/// <summary>
/// Owning protocol; it can be null, so every use here checks it first, and the length check returns
/// false while it is null.
/// </summary>
public Protocol Protokoll;

public Section(NORDELIX.DORREVAN.Pipe.Data data) : base(data)
{}

/// <summary>
/// True if any bit of flag is set in the 16-bit option word.
/// </summary>
bool GetOption(PipeOption flag ) => ((PipeOption)Data.Optionen & flag) != 0;

/// <summary>
/// Sets or clears only the bits of flag and writes the word back as ushort, so the other option
/// bits keep their values.
/// </summary>
void SetOption(PipeOption flag, bool value)
{
var opt = (PipeOption)Data.Optionen;
if (value) opt |= flag;
else opt &= ~flag;
Data.Optionen = (ushort)opt;
}

/// <summary>
/// Index 0 of Abmessung holds the length, index 1 the outer diameter and index 3 the SDR; index 2
/// is not touched here.
/// </summary>
public override double Laenge { get => Data.Abmessung[0];  set => Data.Abmessung[0] = value; }
public double Aussendurchmesser { get => Data.Abmessung[1];  set => Data.Abmessung[1] = value; }
public double SDR { get => Data.Abmessung[3]; set => Data.Abmessung[3] = value; }
public bool ManuelleVolumeneingabe { get => GetOption( PipeOption.ManuellesVolumen ); set => SetOption( PipeOption.ManuellesVolumen, value ); }


public double Innendurchmesser
{
get
{
// A non-positive or invalid outer diameter counts as 0. Below SDR 2 the factor 1 - 2/SDR would be
// negative, so the outer diameter is returned unchanged. Example: D = 110, SDR = 11 gives 110 * (1
// - 2/11) = 90.
var ad = Sys.Core.IsPositiveFloat( Aussendurchmesser ) ? Aussendurchmesser : 0;
// ID = D * ( 1 – 2 / SDR )
// SDR = D / T
if( SDR >= 2.0 ) ad = ad * ( 1 - ( 2 / SDR ) );
return Math.Max( 0, ad );
}
}


public override double BerechneVolumen()
{
// Set to NaN first, so an exception in the calculation leaves the volume NaN.
Volumen = double.NaN;

try
{
// A negative or invalid length counts as 0, which gives a volume of 0.
var l = Sys.Core.IsPositiveFloat( Laenge ) ? Laenge : 0;
// The diameter is in mm and is turned into metres, so with the length in m the volume is in m³.
// Example: l = 100, ID = 90 gives 0.7854 * 0.09² * 100 ≈ 0.636.
var d = Innendurchmesser / 1000.0;
Volumen = ( 0.25 * Math.PI ) * d * d * l;
}
catch {}

return Volumen;
}


public override void ValidiereDaten()
{
// The surface is always recomputed, but the volume only when it is not entered by hand, so a
// manual volume is kept.
BerechneOberflaeche();
if( !ManuelleVolumeneingabe ) BerechneVolumen();
}


/// <summary>
/// Prüft ob ein Laengenrichtwert überschritten ist
/// </summary>
public bool LaengenrichtwertUeberschritten
{
get
{
var ret = false;
// An unused section, one without a protocol, a negative value or any other Pruefvorschrift gives
// false.
if( Benutzt && Protokoll != null )
{
var l = Laenge;
var d = Aussendurchmesser;
if( l >= 0 && d >= 0 )
switch( Protokoll.Pruefvorschrift )
{
case 331:    // GW 331
// Rule 331 allows a greater length for larger diameters. Example: d = 110 gives limit 11000, so l
// = 12000 exceeds it.
ret = d > 120 ? l > 18000 : l > 11000;
break;

case 332:    // GW 332
// Rule 332 is only checked with differential pressure measurement and not hydrostatic. Example: d
// = 250 falls in the ≤ 330 band, limit 6000.
if( Protokoll.Differenzdruckmessung && !Protokoll.Hydrostatisch )
ret =
d <= 120 ? l > 18000 :
d <= 220 ? l > 9000 :
d <= 330 ? l > 6000 :
d <= 410 ? l > 4500 :
d <= 510 ? l > 3500 :
d <= 610 ? l > 3000 :
d <= 720 ? l > 2500 :
l > 2000;
break;
}
}
return ret;
}
}


public override void ConvertFrom(SectionRLBK4 pipe)
{
// Bit 0x0080 marks the section as used and 0x0100 marks manual volume; Wert4 is not read.
Benutzt = ( pipe.Optionen & 0x0080 ) > 0;
ManuelleVolumeneingabe = ( pipe.Optionen & 0x0100 ) > 0;
Laenge = Core.LongwordToDouble( pipe.Wert1 );
Aussendurchmesser = Core.LongwordToDouble( pipe.Wert2 );
SDR = Core.LongwordToDouble( pipe.Wert3 );
Volumen = Core.LongwordToDouble( pipe.Wert5 );
}


public override void ConvertTo(SectionRLBK4 pipe)
{
// Cleared first, so only the two bits set below survive in the record. Unlike the
// ProtocolSectionData form, no surface is written here.
pipe.Optionen = 0;
if( Benutzt ) pipe.Optionen |= 0x0080;   // GE101.LEITUNG_AKTIV
if( ManuelleVolumeneingabe ) pipe.Optionen |= 0x0100;   // GE101.EXT_VOLUMEN_EINGABE

pipe.Wert1 = Core.DoubleToLongword( Laenge );
pipe.Wert2 = Core.DoubleToLongword( Aussendurchmesser );
pipe.Wert3 = Core.DoubleToLongword( SDR );
pipe.Wert5 = Core.DoubleToLongword( Volumen );
}


/// <summary>
/// The flags, the dimensions and the volume are read back from this format.
/// </summary>
public override void ConvertFrom(ProtocolSectionData pipe)
{
Benutzt = ( pipe.Optionen & 0x0080 ) > 0;   // GE101.LEITUNG_AKTIV
ManuelleVolumeneingabe = ( pipe.Optionen & 0x0100 ) > 0;   // GE101.EXT_VOLUMEN_EINGABE
Laenge = pipe.Laenge;
Aussendurchmesser = pipe.Aussendurchmesser;
SDR = pipe.SDR;
Volumen = pipe.Volumen;
}


public override void ConvertTo(ProtocolSectionData pipe)
{
// Fixed kind and shaft type codes for this section type.
pipe.Art = 6;   // GE101.SECT_GE101
pipe.Schachttyp = 1;   // GE101.SCHACHT_KEINE

pipe.Optionen = 0;
if( Benutzt ) pipe.Optionen |= 0x0080;   // GE101.LEITUNG_AKTIV
if( ManuelleVolumeneingabe ) pipe.Optionen |= 0x0100;   // GE101.EXT_VOLUMEN_EINGABE

pipe.Laenge = Laenge;
pipe.Aussendurchmesser = Aussendurchmesser;
pipe.SDR = SDR;
pipe.Oberflaeche = Oberflaeche;
pipe.Volumen = Volumen;
}


/// <summary>
/// The outer switch picks the parameter by ID and the inner switch picks the requested function.
/// IDs or functions not handled here go to the base class. Visibility always comes from
/// Page.Contains.
/// </summary>
public override void ParamFunc(NORDELIX.Params.ParamArgs args)
{
switch( args.ID )
{
case 3101:
switch( args.Func )
{
case Params.PFCT.Type:
args.Type = Params.ParamType.State;
break;   // Benutzt

case Params.PFCT.Visible:
args.StateVal = Page.Contains( args.ID );
break;

case Params.PFCT.Get:
args.StateVal = Benutzt;
break;   // IsActive get

case Params.PFCT.Set:
Benutzt = args.StateVal;
break;   // IsActive set

case Params.PFCT.Consequence:
Protokoll?.AktualisiereNachLeitungsdatenaenderung( true );
break;   // Aktualisiere Protokoll

default:
base.ParamFunc( args );
break;
}
break;   // Benutzt


case 3102:
switch( args.Func )
{
case Params.PFCT.Type:
args.Type = Params.ParamType.Float;
break;   // Laenge

case Params.PFCT.Visible:
args.StateVal = Page.Contains( args.ID );
break;

case Params.PFCT.Editable:
args.StateVal = true;
break;

case Params.PFCT.Title:
args.TextVal = Localization.Text( IDS.Laenge );
break;   // eingebaute Länge

case Params.PFCT.Detail:
args.TextVal = FloatAsText( args.ID );
break;   // string pipe.Laenge

case Params.PFCT.Digits:
args.IntVal = -1;  // environment dependent
break;   // float Anzahl Nachkommastellen

case Params.PFCT.Unit:
args.TextVal = "m";
break;   // Einheit Leitungslänge

case Params.PFCT.Get:
args.FloatVal = Laenge;
break;   // float get PipeData

case Params.PFCT.Set:
Laenge = args.FloatVal;
break;   // float set PipeData

case Params.PFCT.Consequence:
// The volume is only recomputed and its entry 3105 redisplayed when it is computed, but the
// protocol is updated in both cases.
if( !ManuelleVolumeneingabe )
{
BerechneVolumen();
UpdateEntry( 3105 );   // pipe.Volumen
}
Protokoll?.AktualisiereNachLeitungsdatenaenderung( true );
break;   // Test result validity

default:
base.ParamFunc( args );
break;
}
break;   // Laenge


case 3103:
switch( args.Func )
{
case Params.PFCT.Type:
args.Type = Params.ParamType.Float;
break;

case Params.PFCT.Visible:
args.StateVal = Page.Contains( args.ID );
break;

case Params.PFCT.Editable:
args.StateVal = true;
break;

case Params.PFCT.Title:
args.TextVal = Localization.Text( IDS.Aussendurchmesser );
break;

case Params.PFCT.Detail:
args.TextVal = FloatAsText( args.ID );
break;

case Params.PFCT.Digits:
args.IntVal = -1;
break;

case Params.PFCT.Unit:
args.TextVal = "mm";
break;

case Params.PFCT.Get:
args.FloatVal = Aussendurchmesser;
break;

case Params.PFCT.Set:
Aussendurchmesser = args.FloatVal;
break;

case Params.PFCT.Consequence:
if( !ManuelleVolumeneingabe )
{
BerechneVolumen();
UpdateEntry( 3105 );   // pipe.Volumen
}
Protokoll?.AktualisiereNachLeitungsdatenaenderung( true );
break;

default:
base.ParamFunc( args );
break;
}
break;   // Aussendurchmesser


case 3104:
switch( args.Func )
{
case Params.PFCT.Type:
args.Type = Params.ParamType.Float;
break;

case Params.PFCT.Visible:
args.StateVal = Page.Contains( args.ID );
break;

case Params.PFCT.Editable:
args.StateVal = true;
break;    // editable

case Params.PFCT.Title:
args.TextVal = Localization.Text( IDS.SDR );
break;

case Params.PFCT.Detail:
args.TextVal = FloatAsText( args.ID );
break;

case Params.PFCT.Digits:
args.IntVal = -1;
break;

case Params.PFCT.Unit:
args.TextVal = "";
break;

case Params.PFCT.Get:
args.FloatVal = SDR;
break;

case Params.PFCT.Set:
SDR = args.FloatVal;
break;

case Params.PFCT.Consequence:
if( !ManuelleVolumeneingabe )
{
BerechneVolumen();
UpdateEntry( 3105 );   // pipe.Volumen
}
Protokoll?.AktualisiereNachLeitungsdatenaenderung( true );
break;

default:
base.ParamFunc( args );
break;
}
break;   // SDR


case 3105:
switch( args.Func )
{
case Params.PFCT.Type:
args.Type = Params.ParamType.Float;
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Visible:
args.StateVal = Page.Contains( args.ID );
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Editable:
// Volume can only be edited while manual entry is on.
args.StateVal = ManuelleVolumeneingabe;
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Title:
args.TextVal = Localization.Text( IDS.Volumen );
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Detail:
args.TextVal = FloatAsText( args.ID );
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Digits:
args.IntVal = 3;
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Unit:
args.TextVal = "m³";
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Get:
args.FloatVal = Volumen;
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Set:
Volumen = args.FloatVal;
break;   // pipe.Volumen of selected GE section

case Params.PFCT.Consequence:
Protokoll?.AktualisiereNachLeitungsdatenaenderung( true );
break;   // Aktualisiere Protokoll

default:
base.ParamFunc( args );
break;
}
break;   // Volumen


case 3106:
switch( args.Func )
{
case Params.PFCT.Type:
args.Type = Params.ParamType.State;
break;   // pipe.ManuelleVolumeneingabe

case Params.PFCT.Visible:
args.StateVal = Page.Contains( args.ID );
break;   // pipe.ManuelleVolumeneingabe

case Params.PFCT.Editable:
args.StateVal = true;
break;   // pipe.ManuelleVolumeneingabe

case Params.PFCT.Title:
// This parameter is shown as "computed", so its state is the inverse of ManuelleVolumeneingabe in
// Get and in Set.
args.TextVal = Localization.Text( IDS.Berechnet );
break;   // pipe.ManuelleVolumeneingabe

case Params.PFCT.Get:
args.StateVal = !ManuelleVolumeneingabe;
break;   // pipe.ManuelleVolumeneingabe

case Params.PFCT.Set:
ManuelleVolumeneingabe = !args.StateVal;
break;   // pipe.ManuelleVolumeneingabe

case Params.PFCT.Consequence:
// 3105 is refreshed even when switching to manual, because its Editable answer depends on this
// flag.
if( !ManuelleVolumeneingabe ) BerechneVolumen();
UpdateEntry( 3105 );   // pipe.Volumen
Protokoll?.AktualisiereNachLeitungsdatenaenderung( true );
break;   // Aktualisiere Protokoll

default:
base.ParamFunc( args );
break;
}
break;   // ManuelleVolumeneingabe

default:
base.ParamFunc( args );
break;
}
}
}
}
