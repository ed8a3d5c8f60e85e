using System;

namespace TouchTracking
{
  /// <summary>
  /// Darstellung der abstrackten Touch-Action für die Display-Elemente
  /// </summary>
  public enum TouchActionType
  {
    /// <summary>
    /// The order follows a touch's life: entering, pressing, moving, releasing, leaving, or
    /// cancelling.
    /// </summary>
    Entered, // Oberfläche wird von Finger berührt
    Pressed, // Finger berührt die Oberfläche
    Moved, // Finger bzw. Zoom berührt die Oberfläche und bewegt sich über die Oberfläche
    Released, // Finger verläßt die Oberfläche
    Exited, // Finger verlässt den Bereich der Oberfläche
    Cancelled // Berührung wurde abgebrochen
  }
}
