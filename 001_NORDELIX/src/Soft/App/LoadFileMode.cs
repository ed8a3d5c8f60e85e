namespace NORDELIX.Soft.App
{
  /// <summary>
  /// Lokaler Art der zu ladenden Datei
  /// </summary>
  public enum LoadFileMode { Device, Configuration, Extension, Boot, Mail, PDF, Text, Picture }
}
