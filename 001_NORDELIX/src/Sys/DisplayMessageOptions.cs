using System;

namespace NORDELIX.Sys
{
  /// <summary>
  /// Optionen für das logische OR mit dem Message-Text
  /// </summary>
  [Flags]
  public enum DisplayMessageOptions
  {
    /// <summary>
    /// Values are powers of two so they can be combined with a bitwise OR; a new option needs the
    /// next unused bit.
    /// </summary>
    None = 0,
    Extended = 1,
    Debug = 2,
    Sub = 4
  }
}
