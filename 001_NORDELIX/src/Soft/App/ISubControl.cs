using System;
using System.Collections.Generic;
using System.IO;
using NORDELIX.Soft.Logger;
using NORDELIX.Sys;
using NORDELIX.DL.IOUtils;
using NORDELIX.Com;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace NORDELIX.Soft.App
{
    /// <summary>
    /// Schnittstelle für OS-Klassen
    /// </summary>
    public interface ISubControl
    {
        /// <summary>
        /// Gibt die Standard-OS-Typ-Bezeichung zurück
        /// </summary>
        /// <returns>OS-Typ-Bezeichung</returns>
        string OperationSystemName();

        /// <summary>
        /// Die BluetoothManager-Instanz. Oder null, wenn Bluetooth nicht benutzt werden kann
        /// </summary>
        BluetoothManager BluetoothManager { get; }

        /// <summary>
        /// Die SerialPortManager-Instanz. Oder null, wenn SerialPort nicht benutzt werden kann
        /// </summary>
        SerialPortManager SerialPortManager { get; }

        /// <summary>
        /// Führt einen Zugriffstest mit Request auf das Schreiben im Dateiverzeichnis aus.
        /// </summary>
        /// <returns>Zugriffsrechte</returns>
        Task<PermissionStatus> CheckAndRequestStorageWritePermission();

        /// <summary>
        /// Führt einen Zugriffstest mit Request auf das Lesen im Dateiverzeichnis aus.
        /// </summary>
        /// <returns>Zugriffsrechte</returns>
        Task<PermissionStatus> CheckAndRequestStorageReadPermission();

        /// <summary>
        /// Holt eine Liste mit allen Root-Directories des Betriebssystems
        /// </summary>
        /// <param name="AOnDriveFound">Eventhandler für OnDriveFound</param>
        void EnumerateDrives(Action<FileItemInfo> AOnDriveFound);

        /// <summary>
        /// Sammeln der Infos über ein Root-Directory (Laufwerk).
        /// </summary>
        /// <param name="AIndex"></param>
        /// <param name="AFileTypes">Filter für FileTyps (null -> alle Types werden aufgelistet)</param>
        /// <param name="AOnItemFound">Eventhandler für OnItemFound</param>
        /// <returns>Infos über das aktuelle Drive</returns>
        FileItemInfo EnumerateDriveItems(int AIndex, List<string> AFileTypes, Action<FileItemInfo> AOnItemFound);

        /// <summary>
        /// Die aktuelle Directory-Info zurückgeben. 
        /// Es kann notwendig sein, dass die Directory-Infos erneut geholt werden müssen.
        /// </summary>
        FileItemInfo CurrentDrive();

        /// <summary>
        /// Sammeln der Infos über ein Root-Directory (Laufwerk).
        /// </summary>
        /// <param name="AIndex"></param>
        /// <param name="AFileTypes">Filter für FileTyps (null -> alle Types werden aufgelistet)</param>
        /// <param name="AOnItemFound">Eventhandler für OnItemFound</param>
        /// <returns>Infos über das aktuelle Directory</returns>
        FileItemInfo EnumerateDirectoryItems(int AIndex, List<string> AFileTypes, Action<FileItemInfo> AOnItemFound);
        
        /// <summary>
        /// Information über das Directory-Objekt geben
        /// </summary>
        /// <param name="dir">Das Directory-Objekt mit dem Directory-Namen</param>
        /// <param name="AFileTypes">Filter für FileTyps (null -> alle Types werden aufgelistet)</param>
        /// <param name="AOnItemFound">Eventhandler für OnItemFound</param>
        /// <returns></returns>
        FileItemInfo EnumerateDirectoryItems(FileItemInfo dir, List<string> AFileTypes, Action<FileItemInfo> AOnItemFound);

        /// <summary>
        /// Die aktuelle Directory-Info zurückgeben
        /// </summary>
        /// <param name="AFileTypes">Filter für FileTyps (null -> alle Types werden aufgelistet)</param>
        /// <param name="AOnItemFound">Eventhandler für OnItemFound</param>
        /// <returns>Die aktuelle Directory-Info</returns>
        FileItemInfo EnumerateCurrentDirectory(List<string> AFileTypes, Action<FileItemInfo> AOnItemFound);

        /// <summary>
        /// Den aktuellen Directory-Namen zurückgeben
        /// </summary>
        /// <returns></returns>
        string CurrentDirectory();

        /// <summary>
        /// Sammeln der Infos über das vorhergehende Directory.
        /// </summary>
        /// <param name="AFileTypes">Filter für FileTyps (null -> alle Types werden aufgelistet)</param>
        /// <param name="AOnItemFound">Eventhandler für OnItemFound</param>
        /// <returns>Infos über das vorherige Directory</returns>
        FileItemInfo EnumeratePreviousDirectory(List<string> AFileTypes, Action<FileItemInfo> AOnItemFound);

        /// <summary>
        /// True wenn das vorhergehende Directory das Root-Directory ist
        /// </summary>
        bool PreviousDirectoryIsRoot();
        /// <summary>
        /// Den Namen vom vorhergehenden Directory im Hinblick auf die Anzeige zurück geben
        /// </summary>
        /// <returns>Anzeigename des vorherigen Directories</returns>
        string PreviousDirectoryDisplayName();

        /// <summary>
        /// Das Wurzelverzeichnis des angegebenen Laufwerks zurückgeben.
        /// </summary>
        /// <param name="AIndex">Der Index des anzugebenden Datenträgers</param>
        /// <returns>Der Name</returns>
        string DriveRootDir(int AIndex);

        /// <summary>
        /// Ein neues Directory anlegen
        /// </summary>
        /// <param name="path">Der zukünftige Directory-Name</param>
        FileItemInfo CreateDirectory(string path);

        /// <summary>
        /// Öffnen DefaultData-Folder
        /// </summary>
        /// <remarks>
        /// Öffnen des Verzeichnisses in welchem sich der Module <seealso cref="DefaultData"/> befindet.
        /// </remarks>
        void OpenDefaultDataFolder();

        /// <summary>
        /// TempPath holen
        /// </summary>
        /// <remarks>
        /// Pfad zu einem tempären Verzeichnis zurückgeben. 
        /// Unter Windows z.B. im Öffentlichen Dokumente-Ordner auf Android im Package-Ordner
        /// </remarks>
        /// <returns>Pfad zu einem tempären Verzeichnis</returns>
        string GetTempPath();

        /// <summary>
        /// Eine bestehende Datei löschen.
        /// </summary>
        /// <param name="path">Pfad zur Datei</param>
        void DeleteFile(string path);

        /// <summary>
        /// Eine exitierende Datei zum Lesen öffnen.
        /// </summary>
        /// <param name="AFileName">Name einer Datei</param>
        NORDELIX.DL.IOUtils.File FileOpenRead(string AFileName);

        /// <summary>
        /// Eine Datei öffnen bzw. anlegen und öffnen.
        /// </summary>
        /// <param name="AFileName">Name einer Datei</param>
        NORDELIX.DL.IOUtils.File FileOpenWrite(string AFileName);

        /// <summary>
        /// Den SaveFileDialog öffnen.
        /// </summary>
        /// <param name="AParams">Übergabe der Parameter für den SaveFileDialog</param>
        void SaveFileDialogExecute(FileDialogParameters AParams);

        /// <summary>
        /// Erzeugen einer LogFile für das Mitschreiben der Snifferdaten vom RD
        /// </summary>
        /// <param name="filename">Name der zu schreibenden Datei</param>
        /// <returns>Geöffnete Datei zum Mitschreiben</returns>
        LogFile CreateReadDataLogFile(string filename);

        /// <summary>
        /// Creates a PDF file at the given path; the caller owns the returned object.
        /// </summary>
        PdfFile CreatePdfFile(string path);

        /// <summary>
        /// Picture-Stream zurück geben. Wird vom PDF-Control benutzt mittels DependencyService.
        /// </summary>
        /// <param name="path">Der Dateiname des Bildes im Verzeichnis Resources/Images</param>
        /// <returns>Picture-Stream</returns>
        Stream OpenPictureStream(string path);

        /// <summary>
        /// Den Inhalt einer Datei in eine neue Datei kopieren.
        /// </summary>
        /// <param name="source">Name der Quelldatei</param>
        /// <param name="dest">Name der neuen Datei</param>
        bool CopyFile(string source, string dest);

        /// <summary>
        /// Lesen einer Textdatei
        /// </summary>
        /// <param name="path">Der Name der Datei</param>
        /// <returns>String-Array mit den gelesenen Zeilen ohne Zeilenenden</returns>
        string[] ReadTextFile(string path);

        /// <summary>
        /// Führt einen Zugriffstest mit Request auf das TCP/IP Lesen und Schreiben im Dateiverzeichnis aus. (Anzeigen der Verbindung)
        /// </summary>
        /// <returns>Zugriffsrechte</returns>
        Task<PermissionStatus> CheckAndRequestTcpIpPermission();
    }
}
