/*
 * Keeps the list of communication modules and saves and loads it; each module pairs saved settings
 * with an optional live device. ApplyModuleParameters merges an edited list of standard modules
 * into the live list. It keeps automatic modules and reuses a device connection where the target
 * is unchanged. Modules are found by their integer ID, and FindFreeID hands out the lowest unused
 * non-negative value. Static helpers save and load module settings, and separately the runtime
 * results of connections, as XML matched back to modules by ID. Lookup methods return null, -1 or
 * CommConnectionState.unknown instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

using NORDELIX;
using NORDELIX.Sys;

namespace NORDELIX.Com
{
    public class CommModuleManager
    {
        /// <summary>
        /// Holds the live modules of both standard and automatic origin. Lookups return the first
        /// module with a given ID.
        /// </summary>
        public List<CommModule> Modules;
        public SupportedConTypes SupportedTypes;

        public CommModuleManager()
        {
            Modules = new List<CommModule>();
            SupportedTypes = new SupportedConTypes();
        }

        /// <summary>
        /// Returns separate copies of the standard modules only, so the caller can edit them and
        /// hand them back to ApplyModuleParameters without touching the live list. Automatic
        /// modules are skipped.
        /// </summary>
        public List<CommModule> GetModuleParameters()
        {
            List<CommModule> ret = new List<CommModule>();

            for(int i = 0 ; i < Modules.Count ; i++)
            {
                if(Modules[i].Prog.Origin != CommModuleOrigin.Standard) continue; // do not save automatic modules here

                CommModule param = new CommModule();
                param.CopyFrom(Modules[i]);

                ret.Add(param);
            }

            return ret;
        }

        /// <summary>
        /// Merges the given list by ID in two passes. The first pass removes live modules whose ID
        /// is absent; the second updates or adds one module per entry. A live module is kept if it
        /// is automatic or if its ID appears in parameter, so an automatic module survives even
        /// when the list omits it.
        /// </summary>
        public void ApplyModuleParameters(List<CommModule> parameter)
        {
            // remove old modules
            for(int i = Modules.Count - 1 ; i >= 0 ; i--)
            {
                // Walking backwards lets Modules.Remove drop the current entry without shifting
                // any index still to be visited.
                bool exists = Modules[i].Prog.Origin == CommModuleOrigin.Automatic;
                for(int j = 0 ; j < parameter.Count ; j++)
                {
                    exists |= Modules[i].ID == parameter[j].ID;
                }

                if(!exists)
                {
                    // A removed module's device is disconnected and released and its ConType is
                    // set to None, so any other holder of the module object sees it as
                    // unconnected.
                    CommModule m = Modules[i];
                    if(m.Device != null)
                    {
                        m.Device.Disconnect();
                        m.Device = null;
                    }

                    m.ConType = ConType.None;
                    Modules.Remove(m);
                }
            }

            // update out modules
            for(int i = 0 ; i < parameter.Count ; i++)
            {
                // check for existing
                CommModule module = null;

                // Looks for the live module with the same ID; finding none means the entry is new.
                for(int j = 0 ; j < Modules.Count ; j++)
                {
                    if(Modules[j].ID == parameter[i].ID)
                    {
                        module = Modules[j];
                        break;
                    }
                }

                CommDeviceParams newParam = parameter[i].Parameter;

                if(module == null)
                {
                    module = new CommModule();
                    module.CopyFrom(parameter[i]);

                    Modules.Add(module);
                }
                else
                {
                    // decide whether we shall close a current device connection
                    if(module.Device != null && !module.UsesSameConnection(newParam))
                    {
                        // Example: a Serial module moved from port 3 to port 4 fails
                        // UsesSameConnection, so its device is disconnected and dropped, and the
                        // next GetDevice call creates a new one.
                        module.Device.Disconnect();
                        module.Device = null;
                    }

                    // Must come after the UsesSameConnection check, because afterwards
                    // module.Parameter equals newParam and the check would always match. CopyFrom
                    // also pushes the new parameters into a device that is still attached.
                    module.CopyFrom(parameter[i]);

                    if(module.Device != null) module.Device.Log.UpdateState();
                }
            }
        }

        /// <summary>
        /// Does nothing in this class; derived classes can override it.
        /// </summary>
        protected virtual void ValidateModules()
        {
        }

        public CommModule GetModule(int id)
        {
            // Negative IDs never match; otherwise the first module with the ID is returned, or
            // null if none has it.
            if(id < 0) return null;

            for(int i = 0 ; i < Modules.Count ; i++)
            {
                if(Modules[i].ID == id) return Modules[i];
            }

            return null;
        }

        public CommModule GetModuleAt(int index)
        {
            if(index < 0 || index >= Modules.Count) return null;
            return Modules[index];
        }

        /// <summary>
        /// Considers only the live modules, so an ID is reserved only if a module in Modules uses
        /// it.
        /// </summary>
        public int FindFreeID()
        {
            return FindFreeID(Modules, null);
        }

        /// <summary>
        /// Counts up from 0 and returns the first value that no entry of modules uses and, when
        /// automatic is given, that no automatic-origin entry of automatic uses. Standard entries
        /// in automatic do not block an ID. Example: IDs 0, 1 and 3 in use give 2. The search also
        /// stops at Int32.MaxValue.
        /// </summary>
        public static int FindFreeID(List<CommModule> modules, List<CommModule> automatic)
        {
            int id = 0;
            bool occupied;

            do
            {
                occupied = false;

                for(int j = 0 ; j < modules.Count ; j++)
                {
                    occupied |= (id == modules[j].ID);
                }

                if(automatic != null)
                {
                    for(int j = 0 ; j < automatic.Count ; j++)
                    {
                        if(automatic[j].Prog.Origin != CommModuleOrigin.Automatic) continue;

                        occupied |= (id == automatic[j].ID);
                    }
                }

                if(occupied) id++;
            } while(occupied && id < Int32.MaxValue);

            return id;
        }

        //turns a commid (name list element number ) in the list index of commdevices
		public int FindIndex(int commid)
		{
			// Returns the position in Modules of the module with this ID, or -1 if there is none.
			for(int i = 0 ; i < Modules.Count ; i++)
			{
				if(Modules[i].ID == commid) return i;
			}

            return -1;
		}

        /// <summary>
        /// Returns the IDs of the modules whose Prog.ParentID equals commid. Since ParentID
        /// defaults to -1, passing -1 lists every module without a parent.
        /// </summary>
        public List<int> FindChildren(int commid)
        {
            List<int> ids = new List<int>();

            for(int i = 0 ; i < Modules.Count ; i++)
            {
                if(Modules[i].Prog.ParentID == commid)
                {
                    ids.Add(Modules[i].ID);
                }
            }

            return ids;
        }

        /// <summary>
        /// Returns the first standard module marked Favorite, or null if none is marked; automatic
        /// modules are never chosen.
        /// </summary>
        public CommModule GetFavorite()
        {
            for(int i = 0 ; i < Modules.Count ; i++)
            {
                CommModule m = Modules[i];
                if(m.Prog.Origin != CommModuleOrigin.Standard) continue;

                if(m.Prog.Favorite)
                {
                    return m;
                }
            }

            return null;
        }

        /// <summary>
        /// Negative IDs, unknown IDs and modules without a device all report unknown, as does any
        /// exception while reading the state.
        /// </summary>
        public CommConnectionState GetConnectionState(int id)
        {
            if(id >= 0)
            {
                try
                {
                    CommModule m = GetModule(id);
                    if(m != null && m.Device != null)
                    {
                        return m.Device.ConnectionState;
                    }
                }
                catch {}
            }

            return CommConnectionState.unknown;
        }

        /// <summary>
        /// Uses the same lookup as GetConnectionState and returns the device's connection state,
        /// but skips the negative-ID check, which GetModule performs anyway.
        /// </summary>
        public CommConnectionState GetConnectionName(int id)
        {
            try
            {
                CommModule m = GetModule(id);
                if(m != null && m.Device != null)
                {
                    return m.Device.ConnectionState;
                }
            }
            catch {}

            return CommConnectionState.unknown;
        }

        public string GetInfoText(CommModule module)
        {
            string[] labels = new string[2];
            labels[0] = GetTargetText(module);
            labels[1] = module.InfoTextDevices(false);

            if(!String.IsNullOrEmpty(labels[1])) labels[1] = " (" + labels[1] + ")";
            return String.Join(" ", labels.Where(s => !String.IsNullOrEmpty(s)));
        }

        public string GetTargetText(CommModule module)
        {
            // A null module, and connection types not listed below such as None, give an empty
            // string.
            if(module == null) return "";

            string target = "";

            switch(module.ConType)
            {
                case(ConType.USB):
                    target = module.Parameter.USB.FixedSerialNumber;
                    // With no fixed serial number, the localized USB label is shown.
                    if(String.IsNullOrEmpty(target)) target = Localization.Text(IDS.USB);
                    break;
                case(ConType.Serial):
                    // A negative port means automatic selection and shows the localized
                    // IDS.Automatisch text; port 3 gives "COM3".
                    if(module.Parameter.Serial.Port < 0)
                    {
                        target = Localization.Text(IDS.Automatisch);
                    }
                    else
                    {
                        target = "COM" + module.Parameter.Serial.Port.ToString();
                    }
                    break;
                case(ConType.BT):
                    // Uses the title from the custom Bluetooth list when an entry matches the
                    // fixed target. Otherwise it falls back to the module type text, which is
                    // always the case in this base class, where the lookup returns null.
                    BluetoothDeviceInfo info = FindBluetoothDeviceInfo(module.Parameter.BT.FixedTarget);
                    target = info == null ? "" : info.Title;

                    if(String.IsNullOrEmpty(target))
                    {
                        target = module.Parameter.BluetoothModuleTypeText;
                    }
                    break;
                case(ConType.INet):
                    // The port is appended only when it is non-negative: host "h" with port 502
                    // gives "h:502", and with port -1 gives "h".
                    target = module.Parameter.INet.Host + (module.Parameter.INet.Port >= 0 ? ":" + module.Parameter.INet.Port.ToString() : "");
                    break;
            }

            return target;
        }

        protected virtual BluetoothDeviceInfo FindBluetoothDeviceInfo(string target)
        {
            return null;
        }

        /// <summary>
        /// Builds a new list on each read: the localized automatic entry at index 0, followed by
        /// "0" to "31". That makes 33 entries, so address n sits at index n + 1.
        /// </summary>
        public List<string> DeviceAddresses
        {
            get
            {
                List<string> l = new List<String>(1);
                l.Add(Localization.Text(IDS.Automatisch));

                for(int i = 0 ; i < 32 ; i++)
                {
                    l.Add(i.ToString());
                }

                return l;
            }
        }

        #region xml parameter current info

        /// <summary>
        /// Reads CommModuleParameter entries and wraps each one in a new CommModule with no device.
        /// With reset, the list is emptied first, so a failed read leaves it empty.
        /// </summary>
        public static bool LoadCommModules(string path, List<CommModule> list, bool reset = true)
        {
            if(reset) list.Clear();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<CommModuleParameter>));
                FileStream stream = File.OpenRead(path);

                List<CommModuleParameter> list2 = ((List<CommModuleParameter>)serializer.Deserialize(stream));
                for(int i = 0 ; i < list2.Count ; i++)
                {
                    CommModule m = new CommModule();
                    m.CopyFrom(list2[i]);
                    list.Add(m);
                }

                stream.Close();

                return true;
            }
            catch {}

            return false;
        }

        /// <summary>
        /// Saves every module's settings, whatever its origin. Each module is converted to a plain
        /// CommModuleParameter, so the live Device is not serialized.
        /// </summary>
        public static bool SaveCommModules(string path, List<CommModule> list)
        {
            try
            {
                NORDELIX.Sys.Core.PrepareDirectory(Path.GetDirectoryName(path));
                    
                List<CommModuleParameter> list2 = new List<CommModuleParameter>();
                for(int i = 0 ; i < list.Count ; i++)
                {
                    CommModuleParameter p = new CommModuleParameter();
                    list[i].CopyTo(p);
                    list2.Add(p);
                }

                XmlSerializer serializer = new XmlSerializer(typeof(List<CommModuleParameter>));
                FileStream stream = File.Create(path);

                serializer.Serialize(stream, list2);
                stream.Close();

                return true;
            }
            catch {};

            return false;
        }

        /// <summary>
        /// Works like the two-argument overload but writes only modules whose Prog.Origin equals
        /// origin.
        /// </summary>
        public static bool SaveCommModules(string path, List<CommModule> list, CommModuleOrigin origin)
        {
            try
            {
                NORDELIX.Sys.Core.PrepareDirectory(Path.GetDirectoryName(path));
                    
                List<CommModuleParameter> list2 = new List<CommModuleParameter>();
                for(int i = 0 ; i < list.Count ; i++)
                {
                    if(list[i].Prog.Origin != origin) continue;

                    CommModuleParameter p = new CommModuleParameter();
                    list[i].CopyTo(p);
                    list2.Add(p);
                }

                XmlSerializer serializer = new XmlSerializer(typeof(List<CommModuleParameter>));
                FileStream stream = File.Create(path);

                serializer.Serialize(stream, list2);
                stream.Close();

                return true;
            }
            catch {};

            return false;
        }

        /// <summary>
        /// Restores runtime results saved by SaveCommStates onto the modules with the same ID.
        /// Modules with no matching entry are left unchanged, and the first matching entry wins.
        /// Returns false if modules is null or the file cannot be read.
        /// </summary>
        public static bool LoadCommStates(string path, List<CommModule> modules)
        {
            if(modules == null) return false;

            List<CommModuleCurrentInfo> list;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<CommModuleCurrentInfo>));
                FileStream stream = File.OpenRead(path);

                list = ((List<CommModuleCurrentInfo>)serializer.Deserialize(stream));

                stream.Close();
            }
            catch
            {
                list = null;
            }

            if(list == null) return false;

            for(int i = 0 ; i < modules.Count ; i++)
            {
                CommModule m = modules[i];
                foreach(CommModuleCurrentInfo i3 in list)
                {
                    if(i3.ID == m.ID)
                    {
                        m.ApplyCurrentInfo(i3);
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Collects GetCurrentInfo for the modules of the given origin and writes them as XML;
        /// returns false if modules is null or writing fails.
        /// </summary>
        public static bool SaveCommStates(string path, List<CommModule> modules, CommModuleOrigin origin)
        {
            if(modules == null) return false;

            List<CommModuleCurrentInfo> list = new List<CommModuleCurrentInfo>();
            for(int i = 0 ; i < modules.Count ; i++)
            {
                CommModule m = modules[i];
                if(m.Prog.Origin != origin) continue;

                CommModuleCurrentInfo current = m.GetCurrentInfo();
                list.Add(current);
            }

            try
            {
                NORDELIX.Sys.Core.PrepareDirectory(Path.GetDirectoryName(path));
                    
                XmlSerializer serializer = new XmlSerializer(typeof(List<CommModuleCurrentInfo>));
                FileStream stream = File.Create(path);

                serializer.Serialize(stream, list);
                stream.Close();

                return true;
            }
            catch {};

            return false;
        }

        #endregion xml parameter current info
    }
}
