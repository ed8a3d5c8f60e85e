using Xamarin.Forms;

namespace TouchTracking
{
  /// <summary>
  /// Effekt für Touch-Aktionen auf einem Element. Die Plattform meldet jede Aktion über
  /// OnTouchAction; Capture hält die Aktionen eines Fingers beim Element, auch wenn er es verlässt.
  /// </summary>
  public class TouchEffect : RoutingEffect
  {
    public event TouchActionEventHandler TouchAction;

    public TouchEffect() : base("TouchTracking.TouchEffect")
    {
    }

    public bool Capture { set; get; }

    public void OnTouchAction(Element element, TouchActionEventArgs args)
    {
      TouchAction?.Invoke(element, args);
    }
  }
}
