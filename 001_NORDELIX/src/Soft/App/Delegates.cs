/*
 * Callback signatures for a per-entry and a per-group function, each returning bool.
 */
using NORDELIX.Params;
using NORDELIX.Cells;

namespace NORDELIX.Soft.App
{
  public delegate bool EntryFuncDelegate(int AID, EFCT AFuncId, NordelixCellData ACellData);
  public delegate bool GroupFuncDelegate(int AID, EFCT AFuncId, NordelixCellDataGroup AGroup);
}
