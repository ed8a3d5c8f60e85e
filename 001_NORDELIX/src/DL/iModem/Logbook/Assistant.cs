/*
 * Restricts the iModem logbook to text entries and supplies its device commands: 3/242 to request
 * the text log and 3/228 to delete it.
 */
using NORDELIX.DL.Storage;
using NORDELIX.DL.Logbook;

namespace NORDELIX.DL.iModem.Logbook
{
	/// <summary>
	/// iModem Logbuch-Funktionen
	/// </summary>
	class Assistant : NORDELIX.DL.Logbook.Assistant
	{
		#region [Public] {Constructor}

		/// <summary>
		/// DevClass is set to I3 whatever class was passed to the base.
		/// </summary>
		public Assistant(DeviceClass devclass, Control control, DataStorage storage) : base(devclass, control, storage)
		{
			DevClass = DeviceClass.I3;
		}

		#endregion

		#region [Public Methods]
		public override EntryMode DefaultMode { get { return EntryMode.Text; } }
		public override bool ModeIsSupported(EntryMode mode)
		{
			return (mode == EntryMode.Text);
		}
		protected override DeviceCommand RequestTextLogCommand(byte address)
		{
			return new DeviceCommand(address, 3, 242);
		}
		protected override DeviceCommand DeleteTextLogCommand(byte address)
		{
			return new DeviceCommand(address, 3, 228);
		}
		#endregion
	}
}
