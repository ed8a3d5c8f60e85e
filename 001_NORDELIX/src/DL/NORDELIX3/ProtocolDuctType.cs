#pragma warning disable 0108		// Warnung wegen ToString()

using System.Linq.Expressions;
using SkiaSharp;

using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX3
{
public enum ProtocolDuctType 
{
	Unbestimmt = 0,
	Rohr = 1,
	RundS = 2,
	RechteckigS = 3,
	Symmetrisch = 4,
	Symmetrisch1S = 5,
	Symmetrisch2S = 6,
	Asymmetrisch = 7,
	Asymmetrisch1S = 8,
	Asymmetrisch2S = 9,
	Asymmetrisch3S = 10,
	Asymmetrisch4S = 11,
	RundW = 12,
	RechteckigW = 13,
	Symmetrisch1W = 14,
	Symmetrisch2W = 15,
	Asymmetrisch1W = 16,
	Asymmetrisch2W = 17,
	Asymmetrisch3W = 18,
	Asymmetrisch4W = 19,
	/// <summary>
	/// Codes 253 to 255 stand apart from the 0 to 19 run of shapes, and every code still fits in
	/// one byte.
	/// </summary>
	Kreisoeffnung = 253,
	AlleSchaechte = 254,
	Alle = 255
}
}
