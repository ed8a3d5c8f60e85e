/*
 * Parameter IDs of the soil temperature page, block 5000. There are five slots each for
 * temperature, sensor, start value and end value, so slot n sits at 5000+n, 5005+n, 5010+n and
 * 5015+n; for example, slot 3's end value is 5018.
 */
namespace NORDELIX.DORREVAN.G469
{
public enum IDP_Erdtemperaturen // 5000
{
	PageID = 5000,
	Temperatur1 = 5001,  // 5001
    Temperatur2 = 5002,  // 5002
	Temperatur3 = 5003,  // 5003
	Temperatur4 = 5004,  // 5004
	Temperatur5 = 5005,  // 5005
	Sensor1 = 5006,      // 5006
	Sensor2 = 5007,      // 5007
	Sensor3 = 5008,      // 5008
	Sensor4 = 5009,      // 5009
	Sensor5 = 5010,      // 5010

	Startwert1 = 5011,   // 5011				
	Startwert2 = 5012,   // 5012		
	Startwert3 = 5013,   // 5013           
	Startwert4 = 5014,   // 5014           
	Startwert5 = 5015,   // 5015   

	Endwert1 = 5016,	 // 5016
	Endwert2 = 5017,     // 5017		
	Endwert3 = 5018,	 // 5018
	Endwert4 = 5019,	 // 5019
	Endwert5 = 5020      // 5020
}
}
