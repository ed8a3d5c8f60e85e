namespace TouchTracking
{
  /// <summary>
  /// Eventhandler für TouchAction
  /// </summary>
  /// <param name="sender">Auslöser der TouchAction</param>
  /// <param name="args">Infos der TouchAction</param>
  public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
