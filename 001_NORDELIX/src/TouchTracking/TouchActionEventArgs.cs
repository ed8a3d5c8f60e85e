using System;
using Xamarin.Forms;

namespace TouchTracking
{
  /// <summary>
  /// Infos einer TouchAction: Finger-Id, Art der Aktion, Position relativ zum Element und ob der
  /// Finger die Oberfläche berührt
  /// </summary>
  public class TouchActionEventArgs : EventArgs
  {
    public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
    {
      Id = id;
      Type = type;
      Location = location;
      IsInContact = isInContact;
    }

    public long Id { private set; get; }

    public TouchActionType Type { private set; get; }

    public Point Location { private set; get; }

    public bool IsInContact { private set; get; }
  }
}
