/*
 * Offers a check for the UWP runtime and one shared CommunicationManager, created when the class
 * is initialized.
 */
using Xamarin.Forms;

namespace NORDELIX.Soft.App;

public static class CPM
{
    public static bool IsWindowsDevice { get { return (Device.RuntimePlatform == "UWP"); } }

    public static readonly CommunicationManager Comm = new CommunicationManager();
}
