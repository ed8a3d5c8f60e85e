/*
 * Callback that carries a parameter id and an EFCT function code.
 */
namespace NORDELIX.Params
{
public delegate void EntryNotificationDelegate(int id, EFCT func);
}
