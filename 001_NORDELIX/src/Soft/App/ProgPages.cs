/*
 * Pairs the current page identifier with the next one.
 */
using Xamarin.Forms;

namespace NORDELIX.Soft.App;

public class ProgPages
{
    public ProgPageID Current;
    public ProgPageID Next;
}
