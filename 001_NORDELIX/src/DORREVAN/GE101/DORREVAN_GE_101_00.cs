/*
 * Maps integer codes for test media and test kinds to localized display names. Each class defines
 * its codes as constants bounded by MinIndex and MaxIndex, and its Text method switches on those
 * same values. Any code outside that range returns the caller's default string unchanged, so
 * callers decide what to show for unknown codes.
 */
using System;

using NORDELIX.DORREVAN.Base;
using NORDELIX.Params;

namespace NORDELIX.DORREVAN.GE101
{
	static class Pruefmedien
	{
		public const int MinIndex = 0;
		public const int Wasser = 0;
		public const int Luft = 1;
		public const int Inertgas = 2;
		public const int Brenngas = 3;
		public const int MaxIndex = 3;

		public static String Text( int index, String def )
		{
			// The case labels are literal numbers that must stay in step with the constants above;
			// for example, index 4 matches no case and returns def.
			switch( index )
			{
				case 0: return Localization.Text( IDS.Wasser );
				case 1: return Localization.Text( IDS.Luft );
				case 2: return Localization.Text( IDS.Inertgas );
				case 3: return Localization.Text( IDS.Brenngas );
			}

			return def;
		}
	}

	static class Pruefarten
	{
		public const int MinIndex = 0;
		public const int Festigkeit = 0;
		public const int Dichtheit = 1;
		public const int Kombiniert = 2;
		public const int MaxIndex = 2;

		public static String Text( int index, String def )
		{
			switch( index )
			{
				case 0: return Localization.Text( IDS.Festigkeitspruefung );
				case 1: return Localization.Text( IDS.Dichtheitspruefung );
				case 2: return Localization.Text( IDS.KombiniertePrüfung );
			}

			return def;
		}
	}
}
