namespace NORDELIX.DORREVAN.Base
{
public struct TestStageParameter
{
	/************************************************************
	 *
	 * Prüfdauer der Prüfstufe in Sekunden
	 *
	 ************************************************************/
	public int Dauer;

	/************************************************************
	 *
	 * Prüfdruck der Prüfstufe in Millibar
	 *
	 ************************************************************/
	public double Druck;
}
}
