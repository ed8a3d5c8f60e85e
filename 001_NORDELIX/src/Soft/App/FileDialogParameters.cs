/*
 * Value type carrying a suggested file name and a dialog-closed handler.
 */
using System;

namespace NORDELIX.Soft.App
{
  public struct FileDialogParameters
  {
    public string SuggestedName;
    public EventHandler<FileDialogResultEventArgs> OnClosed;
  }
}
