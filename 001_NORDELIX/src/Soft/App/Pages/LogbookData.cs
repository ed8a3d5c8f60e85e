/*
 * Presents one logbook entry as bindable display strings, formatting its time, set status flags,
 * events and text through a static helper shared by every instance, which must be assigned before
 * those getters run. Setters ignore the value and only raise PropertyChanged, prompting bound
 * views to re-read the getter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages {
  public class LogbookData : System.ComponentModel.INotifyPropertyChanged {
    public static NORDELIX.DL.Logbook.Assistant Assistant;
    public NORDELIX.DL.Logbook.Entry Entry;
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

    public LogbookData (NORDELIX.DL.Logbook.Entry entry) {
      Entry = entry;
    }

    public string Time { get { return Assistant.TimeAsText(Entry); } set {
      PropertyChanged.Invoke(e:new System.ComponentModel.PropertyChangedEventArgs("Time"), sender:this);
    } }
    public string Status { get { 
      var r = "";
      for (var i = 0 ; i < Assistant.StatusCount(Entry) ; i++) {
        // Names of set flags are joined with "/", so with flags 0 and 2 set the result is
        // name0/name2; with none set it becomes "-".
        if (Assistant.Status(i, Entry)) { if (r != "") r += "/";  r += Assistant.StatusName(i);  }
      }
      if (r == "") r = "-";
      return r;
    } set {
      PropertyChanged.Invoke(e:new System.ComponentModel.PropertyChangedEventArgs("Status"), sender:this);
    }}
    public string Events { get {
      var a = Assistant.EventsAsText(Entry);
      // Event lines are joined with newlines, and an empty list shows "-".
      if (a.Count > 0) {
        var s = "";
        for (var i = 0 ; i < a.Count ; i++) {
          if (s != "")  s += System.Environment.NewLine;
          s += a[i];
        }
        return s;
      }
      return "-";
    } set { 
      PropertyChanged.Invoke(e:new System.ComponentModel.PropertyChangedEventArgs("Events"), sender:this);
    }}
    /// <summary>
    /// Only Text guards against a null Entry.
    /// </summary>
    public string Text { get { if (Entry != null) return Entry.Text; return ""; } set { 
      PropertyChanged.Invoke(e:new System.ComponentModel.PropertyChangedEventArgs("Text"), sender:this);
    }}
  }
}
