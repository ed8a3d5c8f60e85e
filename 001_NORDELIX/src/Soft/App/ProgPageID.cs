/*
 * Program page identifiers numbered implicitly from 0 (Main) to 35 (Modem) in declaration order,
 * so inserting a member renumbers every later one.
 */
using System;

namespace NORDELIX.Soft.App
{
  /// <summary>
  /// IDs der Programmseiten
  /// </summary>
  public enum ProgPageID
  {
    Main, Settings, Entry, Progress, ExtPermissions, CommModules, CommModuleEdit, BtDevices, BtEdit, BtExtSettings,
    BtFixedTarget, NamePlate, OpenFile, SaveFile, Connecting, ReadData, Restart, Table, Graph, Online, SelectChannels,
    ConfigChannels, EditChannel, EMail, DORREVAN, SelectTest, EditComments, Sniff, Password, Logbook, Boot, PrintOptions,
    SavePdf, SaveText, SelectTimeMark, Modem
  }
}
