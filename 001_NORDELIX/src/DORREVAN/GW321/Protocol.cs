/*
 * Adapts the shared protocol base for the GW321 device by moving GPS data in and out of a
 * NORDELIX3 protocol record and building its evaluation parameter page. Reading from a record
 * always switches the data to the evaluation variant before pages are filled, which in turn makes
 * parameter 1001 read-only through ParamFunc.
 */
using System;

using NORDELIX.DORREVAN.Base;
using NORDELIX.Params;
using NORDELIX.DL.NORDELIX3;

namespace NORDELIX.DORREVAN.GW321
{
	public class Protocol : NORDELIX.DORREVAN.Base.Protocol
	{
		public Protocol( NORDELIX.DORREVAN.Base.Data data, NORDELIX.DORREVAN.Base.Device device ) : base( data, device )
		{
		}

		public override void ConvertFrom_NORDELIX3( ProtocolData spec )
		{
			data.Variante = NORDELIX.DORREVAN.Base.Variation.Auswertung;

			// Bit 128 of the stored options carries the GPS usable flag, matching the bit set in
			// ConvertTo_NORDELIX3.
			data.GPS.Tauglich = spec.GetOption( 128u );
			data.GPS.Latitude = spec.Latitude;
			data.GPS.Longitude = spec.Longitude;

			FillPages();
		}

		public override bool ConvertTo_NORDELIX3( ProtocolData spec )
		{
			try
			{
				// Reset runs first so that the GPS bit is ORed into the options left by the reset
				// rather than into earlier contents.
				spec.Reset();
				spec.Version = IstAuswertung ? 4 : 1;
				spec.Typ = Testtyp;

				if( data.GPS.Tauglich )
					spec.Optionen |= 128u;
				spec.Latitude = data.GPS.Latitude;
				spec.Longitude = data.GPS.Longitude;

				return true;
			} catch
			{
			}

			return false;
		}

		protected override void AddPagesAuswertung()
		{
			ParamPage page = Pages.CreatePage( 1000, Localization.Text( IDS.Allgemein ) );

			// IDs are added out of numeric order (1005 after 1001, 1009 before 1007), so insert
			// new entries at the intended position in this sequence.
			AddToPage( page, 1001 );
			AddToPage( page, 1005 );
			AddToPage( page, 1002 );
			AddToPage( page, 1004 );
			AddToPage( page, 1003 );
			AddToPage( page, 1006 );
			AddToPage( page, 1009 );
			AddToPage( page, 1007 );
			AddToPage( page, 1008 );
			AddToPage( page, 1010 );
			AddToPage( page, 1011 );
			AddToPage( page, 1012 );
			AddToPage( page, 1013 );
		}

		public override void ParamFunc( ParamArgs args )
		{
			// Parameter 1001 is editable unless the variant is evaluation; every other ID or
			// function goes to the base handler.
			if( args.ID == 1001 && args.Func == PFCT.Editable )
			{
				args.StateVal = ( data.Variante == NORDELIX.DORREVAN.Base.Variation.Auswertung ) ? false : true;
				return;
			}

			base.ParamFunc( args );
		}
	}
}
