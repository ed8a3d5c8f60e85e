/*
 * Defines the event argument types that program pages use to report close results, parameter
 * changes, restarts, boot outcomes, and file loading and saving. It also defines FileItemInfo,
 * which describes one row in a file list.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Essentials;
using NORDELIX.Com;
using NORDELIX.DL;
using NORDELIX.DL.Device;

namespace NORDELIX.Soft.App
{
    public class PageClosedEventArgs : EventArgs 
	{
		public ProgPageID PageID;
		public ProgPageResult Result;
		public string Title = "";
		public string Text = "";
		public PageClosedEventArgs() { }	
	}

	public class ReadingTaskArgs : EventArgs 
	{
		public DL.ReadData.Options Options;
		public ReadingTaskArgs() { }	
	}

    public class ParameterisationEventArgs : EventArgs 
	{
		public ProgPageResult Result = ProgPageResult.Cancel;
		public List<DL.Parameterisation.Info> Changes = new List<DL.Parameterisation.Info>();
		public bool Restart = false;
		public bool Reconnect = false;
		public bool ApplyAlways = false;
		public DeviceType DeviceType = DeviceType.Datalogger;
		public ParameterisationEventArgs() { }
	}

	public class RestartEventArgs : EventArgs 
	{
		public bool Reconnect = false;	
	}
	    
	public class BootEventArgs : EventArgs 
	{
		public DL.Boot.ErrorCode Result;	
	}

	public class FileItemInfo
	{
		public int Index = -1;
		public FileItemKind Kind = FileItemKind.Empty;
		public string DisplayName = "";
		public string DisplayPath = "";
		public string FullName = "";

		public string Symbol 
		{ 
			get 
			{ 
				// Directories get the folder icon and files the file icon; the Empty kind gets an
				// empty string.
				return Kind == FileItemKind.Directory ? "Folder32.png" : ((Kind == FileItemKind.File) ? "File32.png" : ""); 
			}
		}
	}

	public class LoadFileEventArgs : EventArgs 
	{
		public LoadFileMode Mode;
		public List<string> AllowedTypes;
		public bool AccessGranted;
		public LoadFileEventArgs (LoadFileMode mode) 
		{
			Mode = mode;
			AllowedTypes = new List<string>();
		}

		/// <summary>
		/// An empty AllowedTypes list allows every file. Otherwise the extension, dot included, is
		/// compared without regard to case, so data.CSV passes when .csv is listed.
		/// </summary>
		public bool TypeAllowed(string filename)
		{
			if (AllowedTypes.Count == 0) return true;
			string ext = Path.GetExtension (filename);
			for (int i = 0; i < AllowedTypes.Count; i++)
			{
				if (String.Compare (ext, AllowedTypes[i], true) == 0) return true;
			}
			return false;
		}
	}

	public class LoadFileTaskArgs : EventArgs 
	{
		public DL.IOUtils.File File;
	}

	public class SaveToFileEventArgs : EventArgs
	{
		public DL.IOUtils.Result Result;
		public string Path = "";
	}

	public class SaveFileEventArgs : EventArgs 
	{
		public DL.IOUtils.File File;
		public string Path;
		public bool Temp;
		public EventHandler<SaveToFileEventArgs> OnFinished;
	}

	public class FileDialogResultEventArgs : EventArgs 
	{
		public bool Result = false;
		public string Folder = "";
		public string FileName = "";
		public string Error = "";
	}
}
