/*
 * The three GE101 pressure ranges, implicitly numbered 0, 1 and 2.
 */
namespace NORDELIX.DORREVAN.GE101
{
internal enum Pruefverfahren
{
	Niedrigdruck,
	Mitteldruck,
	Hochdruck
}
}
