namespace NORDELIX.DP
{
    /// <summary>
    /// Parameter ids of a G469 pipe section (section page 3100 and ground temperature page 5000),
    /// as int constants for the ParamArgs.ID switch.
    /// </summary>
    public static class ParamID
    {
        public const int U_GID_Benutzt = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.Benutzt;
        public const int U_GID_Verlegeart = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.Verlegeart;
        public const int U_GID_Laenge = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.Laenge;
        public const int U_GID_Durchmesser = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.Aussendurchmesser;
        public const int U_GID_Wanddicke = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.Wanddicke;
        public const int U_GID_Nennweite = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.Nennweite;
        public const int U_GID_Volumen = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.Volumen;
        public const int U_GID_Berechnet = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.VolumenBerechnet;
        public const int U_GID_Temperatur = (int)NORDELIX.DORREVAN.G469.IDP_Abschnitt.Temperatur;

        public const int U_GID_Kategorie_Temperatur_1 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Temperatur1;
        public const int U_GID_Kategorie_Temperatur_2 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Temperatur2;
        public const int U_GID_Kategorie_Temperatur_3 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Temperatur3;
        public const int U_GID_Kategorie_Temperatur_4 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Temperatur4;
        public const int U_GID_Kategorie_Temperatur_5 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Temperatur5;
        public const int U_GID_Sensor_Temperatur_1 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Sensor1;
        public const int U_GID_Sensor_Temperatur_2 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Sensor2;
        public const int U_GID_Sensor_Temperatur_3 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Sensor3;
        public const int U_GID_Sensor_Temperatur_4 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Sensor4;
        public const int U_GID_Sensor_Temperatur_5 = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Sensor5;
        public const int U_GID_Temperatur_1_Start = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Startwert1;
        public const int U_GID_Temperatur_2_Start = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Startwert2;
        public const int U_GID_Temperatur_3_Start = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Startwert3;
        public const int U_GID_Temperatur_4_Start = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Startwert4;
        public const int U_GID_Temperatur_5_Start = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Startwert5;
        public const int U_GID_Temperatur_1_Ende = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Endwert1;
        public const int U_GID_Temperatur_2_Ende = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Endwert2;
        public const int U_GID_Temperatur_3_Ende = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Endwert3;
        public const int U_GID_Temperatur_4_Ende = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Endwert4;
        public const int U_GID_Temperatur_5_Ende = (int)NORDELIX.DORREVAN.G469.IDP_Erdtemperaturen.Endwert5;
    }
}
