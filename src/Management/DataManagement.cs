using Server.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Web;

namespace Server.Management
{
    /// <summary>
    /// Every member is static, so there is one register per process. Until Init runs, the
    /// dictionaries and config are null and most members below throw a NullReferenceException.
    /// </summary>
    public class DataManagement
    {
        /// <summary>
        /// Modes passed to each IsModelValid overload, which defaults to MODE_ADD. The validators
        /// test mode &gt;= MODE_UPDATE to mean the object has to be registered already, so update
        /// and delete share that branch and the values must keep the order 0, 1, 2.
        /// </summary>
        public static readonly int MODE_ADD = 0;
        public static readonly int MODE_UPDATE = 1;
        public static readonly int MODE_DELETE = 2;

        /// <summary>
        /// Flats keyed by GUID. This is the dictionary other types check when they link to a flat
        /// or are validated against one.
        /// </summary>
        private static Dictionary<string, Server.Models.Flat> flatListUUID;
        /// <summary>
        /// Flats keyed by the call ID of their own SIP account. Only flats whose account has a
        /// non-blank call ID appear here.
        /// </summary>
        private static Dictionary<string, Server.Models.Flat> flatListSIP;
        /// <summary>
        /// Flats keyed by estate, building and door entry ID, joined with no separator and without
        /// changing case. Validation lets a given door entry ID be used once per estate and
        /// building pair.
        /// </summary>
        private static Dictionary<string, Server.Models.Flat> flatListDoorEntry;

        /// <summary>
        /// Admins as UserAdmin.Retrieve returns them. After Init only AddUserAdmin, UpdateAdmin and
        /// RemoveUserAdmin change this dictionary, and none of them runs an IsModelValid check.
        /// </summary>
        private static Dictionary<string, Server.Models.UserAdmin> adminList;
        /// <summary>
        /// Residents and service staff keyed by GUID. Fob validation accepts a user from either
        /// dictionary.
        /// </summary>
        private static Dictionary<string, Server.Models.UserResident> residentListUUID;
        private static Dictionary<string, Server.Models.UserService> serviceListUUID;

        /// <summary>
        /// Door panels by GUID, IP and SIP call ID. LinkModel adds an IP or call ID only when the
        /// key is free, so the first panel registered with a key is the one these indexes return.
        /// </summary>
        private static Dictionary<string, Server.Models.DoorPanel> doorPanelListUUID;
        private static Dictionary<string, Server.Models.DoorPanel> doorPanelListIP;
        private static Dictionary<string, Server.Models.DoorPanel> doorPanelListSIP;

        /// <summary>
        /// Indoor monitors by GUID and IP. The IP index is the first one GetDeviceFromIP searches.
        /// </summary>
        private static Dictionary<string, Server.Models.IndoorMonitor> indoorMonitorListUUID;
        private static Dictionary<string, Server.Models.IndoorMonitor> indoorMonitorListIP;

        /// <summary>
        /// Fobs by GUID and by fob number (AccessID). The second index lets GetFobFromAccessID
        /// resolve a fob number without a scan.
        /// </summary>
        private static Dictionary<string, Server.Models.Fob> fobListUUID;
        private static Dictionary<string, Server.Models.Fob> fobListID;

        /// <summary>
        /// Access controllers by GUID, IP and DeviceID. The DeviceID index is what
        /// GetAccessControllerFromDeviceID reads, and it is what stops two controllers from sharing
        /// an ID.
        /// </summary>
        private static Dictionary<string, Server.Models.AccessController> accessControlListUUID;
        private static Dictionary<string, Server.Models.AccessController> accessControlListIP;
        private static Dictionary<string, Server.Models.AccessController> accessControlListID;
        /// <summary>
        /// Access doors, access times and holidays are kept by GUID only. Times and holidays are
        /// loaded straight from storage without validation.
        /// </summary>
        private static Dictionary<string, Server.Models.AccessDoor> accessDoorListUUID;
        private static Dictionary<string, Server.Models.AccessTime> accessTimeListUUID;
        private static Dictionary<string, Server.Models.Holiday> holidayListUUID;

        /// <summary>
        /// Groups by GUID, and also by call number when the group's call feature is on and the
        /// number is not blank.
        /// </summary>
        private static Dictionary<string, Server.Models.MessagingGroup> messageGroupListUUID;
        private static Dictionary<string, Server.Models.MessagingGroup> messageGroupListSIP;

        /// <summary>
        /// Loaded or created once in Init. UpdateSystemConfig later passes new values to this same
        /// object rather than assigning a new one.
        /// </summary>
        private static Server.Models.SystemConfig config;

        /// <summary>
        /// Each property returns the dictionary instance the class itself uses, not a copy. The
        /// secondary indexes are kept in step only by the LinkModel and UnlinkModel helpers, so
        /// changes made directly through these properties leave those indexes unchanged.
        /// </summary>
        public static Dictionary<string, Server.Models.AccessController> ACCESSCONTROLS { get { return accessControlListUUID; } }
        public static Dictionary<string, Server.Models.AccessDoor> ACCESSDOORS { get { return accessDoorListUUID; } }
        public static Dictionary<string, Server.Models.AccessTime> ACCESSTIME { get { return accessTimeListUUID; } }
        public static Dictionary<string, Server.Models.Holiday> HOLIDAYS { get { return holidayListUUID; } }
        public static Dictionary<string, Server.Models.Fob> FOBS { get { return fobListUUID; } }
        public static Dictionary<string, Server.Models.UserResident> RESIDENTS { get { return residentListUUID; } }
        public static Dictionary<string, Server.Models.UserAdmin> ADMINS { get { return adminList; } }
        public static Dictionary<string, Server.Models.UserService> SERVICES { get { return serviceListUUID; } }


        public static Dictionary<string, Server.Models.IndoorMonitor> MONITORS { get { return indoorMonitorListUUID; } }
        public static Dictionary<string, Server.Models.DoorPanel> DOORPANELS { get { return doorPanelListUUID; } }
        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static Server.Models.SystemConfig SYSTEMCONFIG { get { return config; } }

        /// <summary>
        /// Runs at start-up before any other member. It detects the host's network, brings the
        /// stored configuration in line with it, then rebuilds the dictionaries from storage.
        /// Stored objects of the linked types must pass IsModelValid in MODE_ADD before LinkModel
        /// registers them, and the loading order below is what lets those checks find flats, users
        /// and controllers.
        /// </summary>
        public static void Init()
        {
            LogManagement.Create(LogType.General, "Data Management Init Started");

            // Fallback network values for the configuration. They stay in use when no interface
            // supplies both a gateway and a DNS server, and in that case the MAC address stays
            // empty.
            string DataServer_IP = "192.168.0.150";
            string DataServer_SubnetMask = "255.255.255.0";
            string DataServer_Gateway = "192.168.0.1";
            string DataServer_Nameserver = "8.8.8.8";
            string DataServer_MACAddress = String.Empty;

            // The first interface whose IPv4 address, MAC, gateway and DNS can all be read wins.
            // First() throws on an interface with no gateway or DNS entry, and the catch moves on
            // to the next interface. The gateway and DNS are read before anything is assigned, so
            // no value comes from an interface that was skipped.
            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    string gateway = ni.GetIPProperties().GatewayAddresses.First().Address.ToString();
                    string nameserver = ni.GetIPProperties().DnsAddresses.First().ToString();
                    // The first IPv4 unicast address of the interface supplies the IP and mask. If
                    // the interface has none, IP and subnet keep their previous values while MAC,
                    // gateway and DNS still come from this interface.
                    foreach (var ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            DataServer_IP = ip.Address.ToString();
                            DataServer_SubnetMask = ip.IPv4Mask.ToString();
                            break;
                        }
                    }
                    // PhysicalAddress.ToString gives the hardware address as hexadecimal digits
                    // with no separators.
                    DataServer_MACAddress = ni.GetPhysicalAddress().ToString();
                    DataServer_Gateway = gateway;
                    DataServer_Nameserver = nameserver;
                }
                catch { continue; }
                // Reached only when the try block has finished, so the search ends at the first
                // interface that had both a gateway and a DNS entry.
                break;
            }

            // A null result from Retrieve is treated as a first start, and a new configuration is
            // built and stored. Otherwise the stored configuration is kept and only its network
            // details are refreshed.
            config = SystemConfig.Retrieve();
            if (config == null)
            {
                // The estate, building and floor lists start as empty lists rather than null.
                config = BaseObj.NewInstance<SystemConfig>();
                config.EstateList = new List<string>();
                config.BuildingList = new List<string>();
                config.FloorList = new List<string>();

                // Both the SIP server address and the data server address start as the detected
                // IP.
                config.SIPServerIP = DataServer_IP;
                config.DataServerIP = DataServer_IP;
                // The concierge SIP account gets a random password of its own on each site.
                byte[] secret = new byte[8];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create()) { random.GetBytes(secret); }
                // BitConverter.ToString prints the 8 random bytes as two-digit hex pairs joined by
                // dashes, 23 characters in all. Removing the dashes leaves a 16-character
                // password.
                config.ConciergeSIPAccount = new SIPAccountInfo("99999", DataServer_IP, "99999", BitConverter.ToString(secret).Replace("-", ""));
                config.ConciergeNetwork = new NetworkInfo(DataServer_IP, DataServer_SubnetMask, DataServer_Gateway, DataServer_Nameserver, DataServer_IP, DataServer_MACAddress);
                // CreateTheObj stores the new configuration. The configuration is not run through
                // any IsModelValid check.
                config.CreateTheObj();
            }
            else
            {
                config.DataServerIP = DataServer_IP; //Override existing DataServer Ip with new address in case dhcp assigned a different Ip
                // On each later start the network block is rebuilt from the detected values and
                // saved. SIPServerIP and the other stored fields keep their stored values.
                config.ConciergeNetwork = new NetworkInfo(DataServer_IP, DataServer_SubnetMask, DataServer_Gateway, DataServer_Nameserver, DataServer_IP, DataServer_MACAddress);
                config.UpdateTheObj();
            }

            // Admins, and below them access times and holidays, are taken as stored, with no
            // validation and no cross links to build.
            adminList = UserAdmin.Retrieve();

            // The remaining dictionaries are created empty here, so a second call to Init discards
            // what was registered and reloads from storage.
            flatListUUID = new Dictionary<string, Server.Models.Flat>();
            flatListSIP = new Dictionary<string, Server.Models.Flat>();
            flatListDoorEntry = new Dictionary<string, Server.Models.Flat>();

            serviceListUUID = new Dictionary<string, Server.Models.UserService>();

            residentListUUID = new Dictionary<string, UserResident>();
            indoorMonitorListUUID = new Dictionary<string, Server.Models.IndoorMonitor>();
            indoorMonitorListIP = new Dictionary<string, Server.Models.IndoorMonitor>();

            messageGroupListUUID = new Dictionary<string, Server.Models.MessagingGroup>();
            messageGroupListSIP = new Dictionary<string, Server.Models.MessagingGroup>();

            doorPanelListUUID = new Dictionary<string, Server.Models.DoorPanel>();
            doorPanelListSIP = new Dictionary<string, Server.Models.DoorPanel>();
            doorPanelListIP = new Dictionary<string, Server.Models.DoorPanel>();

            accessControlListUUID = new Dictionary<string, Server.Models.AccessController>();
            accessControlListIP = new Dictionary<string, Server.Models.AccessController>();
            accessControlListID = new Dictionary<string, Server.Models.AccessController>();
            accessDoorListUUID = new Dictionary<string, Server.Models.AccessDoor>();
            fobListUUID = new Dictionary<string, Server.Models.Fob>();
            fobListID = new Dictionary<string, Server.Models.Fob>();

            accessTimeListUUID = Server.Models.AccessTime.Retrieve();
            holidayListUUID = Server.Models.Holiday.Retrieve();

            // Flats load first because residents, monitors and groups link to them through
            // flatListUUID. ToList takes a snapshot of the retrieved values before any
            // registration starts.
            foreach (Flat basemodel in Flat.Retrieve().Values.ToList())
            {
                // A stored record that fails validation is left out of the register and logged by
                // IsModelValid; nothing is deleted from storage here. Checks run against what has
                // loaded so far, so of two flats with the same SIP call ID, the one Retrieve
                // yields first is kept.
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }

            // Service staff and residents load before fobs, because fob validation requires the
            // fob's user to be in serviceListUUID or residentListUUID.
            foreach (UserService basemodel in UserService.Retrieve().Values.ToList())
            {
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }

            // Resident validation requires the resident's flat to be registered already, which the
            // flat pass above provides.
            foreach (UserResident basemodel in UserResident.Retrieve().Values.ToList())
            {
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }


            // Monitors need their flat, and their IP is checked only against monitors loaded so
            // far. Door panels and controllers load later, so when one of those shares a monitor's
            // IP, the later device is the one skipped.
            foreach (IndoorMonitor basemodel in IndoorMonitor.Retrieve().Values.ToList())
            {
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }

            // Groups load after flats and residents because LinkModel connects a group to each
            // flat and resident it names. A group's call number is checked here against flats and
            // earlier groups; a door panel with the same call number is rejected when panels load
            // next.
            foreach (MessagingGroup basemodel in MessagingGroup.Retrieve().Values.ToList())
            {
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }

            foreach (DoorPanel basemodel in DoorPanel.Retrieve().Values.ToList())
            {
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }

            // Controllers load before doors. A door is valid only when its controller is in
            // accessControlListUUID, and LinkModel then attaches the door to that controller.
            foreach (AccessController basemodel in AccessController.Retrieve().Values.ToList())
            {
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }

            // In MODE_ADD the door slot checks read the controller's Door1 and Door2, which this
            // pass fills one door at a time. A second stored door for a slot that is already taken
            // is therefore skipped.
            foreach (AccessDoor basemodel in AccessDoor.Retrieve().Values.ToList())
            {
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }

            // Fobs load last because they need their user, and each fob number must be unique
            // among the fobs already loaded.
            foreach (Fob basemodel in Fob.Retrieve().Values.ToList())
            {
                if (IsModelValid(basemodel) != null)
                {
                    LinkModel(basemodel);
                }
            }

            LogManagement.Create(LogType.General, "Data Management Init Finished");
        }

        #region Access Control

        /// <summary>
        /// Validates in MODE_ADD, stores the object, then registers it, and returns the same
        /// object. A validation failure throws before anything is stored. A failure in CreateTheObj
        /// or LinkModel is logged once as a summary and once with the stack trace, then rethrown to
        /// the caller. The other AddModel overloads follow the same shape.
        /// </summary>
        public static AccessController AddModel(AccessController model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                // CreateTheObj runs before LinkModel, so the controller enters the register only
                // after the store call has returned without throwing.
                model.CreateTheObj();

                LinkModel(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("New access controller {0} added successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to add access controller {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// The incoming object only carries the new values. IsModelValid returns the registered
        /// instance, and that instance is the one updated, relinked and returned.
        /// </summary>
        public static AccessController UpdateModel(AccessController model)
        {
            AccessController dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                // Unlinking first removes the index entries under the old IP and DeviceID, and
                // LinkModel afterwards files the controller under the updated values. Neither
                // helper touches the controller's links to its doors.
                UnlinkModel(dbmodel);
                dbmodel.UpdateTheObj(model);
                LinkModel(dbmodel);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Access controller {0} updated successfully", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to update access controller {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the controller's doors first, then its stored record and its index entries.
        /// </summary>
        public static AccessController RemoveModel(AccessController model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                // The doors are removed while the controller is still in accessControlListUUID.
                // Door validation refuses any door whose controller is no longer registered, even
                // in MODE_DELETE.
                if (model.Door1 != null) { RemoveModel(model.Door1); }
                if (model.Door2 != null) { RemoveModel(model.Door2); }

                // After the GUID entry goes, UnlinkModel drops the IP and DeviceID entries.
                model.RemoveTheObj(); accessControlListUUID.Remove(model.GetGUID());
                UnlinkModel(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Access controller {0} removed", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to remove access controller {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the registered controller for update or delete, the argument itself for add, or
        /// null after logging why. For add and update it requires an estate, building, name, serial
        /// number and device ID, a device ID and IP not held by another device, a location known to
        /// the configuration, a name unique in that location, and IPv4 network settings.
        /// </summary>
        public static AccessController IsModelValid(AccessController model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Object ID reference is not valid");
                return null;
            }

            // In delete mode the method returns as soon as the GUID is found, so none of the field
            // checks below apply to removals.
            bool bKeyExist = accessControlListUUID.ContainsKey(model.GetGUID());
            AccessController dbmodel = model;
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = accessControlListUUID[model.GetGUID()];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.General, "Access controller validation failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                // Add requires that the GUID is not registered yet.
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.General, "Access controller validation failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.Estate))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Device estate not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.Building))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Device building not defined");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.DeviceName))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Device name not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.SerialNumber))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Serial number not defined");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.DeviceID))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Device ID not defined");
                return null;
            }

            // A DeviceID already in the index blocks an add. An update passes only when the holder
            // is this same registered controller, compared by reference.
            if (accessControlListID.ContainsKey(model.DeviceID))
            {
                BaseObj usedCtrl = accessControlListID[model.DeviceID];
                if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && usedCtrl != dbmodel))
                {
                    LogManagement.Create(LogType.General, "Access controller validation failed!", String.Format("Device ID {0} is already allocated to {1}",
                            model.DeviceID, usedCtrl.ToString()));
                    return null; // There is a exact object with the following values
                }
            }



            bool bEstateValid = true;
            // Estate and building have to be names held in the configuration lists; otherwise the
            // model is rejected before the name check runs.
            if (config.GetEstateList().Contains(model.Estate) && config.GetBuildingList().Contains(model.Building))
            {
                // The name key is estate, building and device name joined and lower-cased. For
                // example, Estate "North", Building "B1" and DeviceName "Gate" give "northb1gate",
                // which clashes with a controller named "GATE" in the same place.
                string uniqName = (model.Estate + model.Building + model.DeviceName).ToLower();
                foreach (AccessController target in accessControlListUUID.Values)
                {
                    // target != dbmodel skips the controller itself on update. On add, dbmodel is
                    // the new object, which is not yet in the dictionary.
                    if (target != dbmodel &&
                        (target.Estate + target.Building + target.DeviceName).ToLower().Equals(uniqName))
                    {
                        bEstateValid = false;
                        LogManagement.Create(LogType.General, "Access controller validation failed!", "Location with the exact Estate, Building and Name already exist");
                        break; // There is a exact object with the following values
                    }
                }
            }
            else
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Check the following fileds: Estate, Building, Floor");
                return null;
            }

            if (!bEstateValid) { return null; }

            // Network is checked for null before its fields are read. The four network addresses
            // and ServerIP must each parse as IPv4.
            if (model.Network == null)
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Missing required network information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.IP))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Missing valid IP address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.Subnet))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Missing valid Subnet Mask address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.Gateway))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Missing valid Gateway address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.DNS))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Missing valid DNS address information");
                return null;
            }
            if (!IsValidIPV4Format(model.ServerIP))
            {
                LogManagement.Create(LogType.General, "Access controller validation failed!", "Missing valid server IP address information");
                return null;
            }

            // The IP is looked up across monitors, door panels and controllers. An add or update
            // is refused when another registered device of any of those types holds the address.
            BaseObj usedIP = DataManagement.GetDeviceFromIP(model.Network.IP);
            if (usedIP != null)
            {
                if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && usedIP != dbmodel))
                {
                    string tmpString = string.Empty;
                    // The switch only builds the text that names the current holder: the flat for
                    // a monitor, or the device itself for a panel or controller. It matches on the
                    // runtime type's simple name.
                    switch (usedIP.GetType().Name)
                    {
                        case "IndoorMonitor": tmpString = ((IndoorMonitor)usedIP).GetFlat().ToString(); break;
                        case "DoorPanel": tmpString = usedIP.ToString(); break;
                        case "AccessController": tmpString = usedIP.ToString(); break;
                        default: tmpString = "Unkonwn Device"; break;
                    }

                    LogManagement.Create(LogType.General, "Access controller validation failed!", String.Format("IP address {0} is already allocated to {1}",
                            model.Network.IP, tmpString));
                    return null;
                }
            }

            return dbmodel;
        }

        /// <summary>
        /// Registers the controller under its GUID; Dictionary.Add throws if that key is already
        /// present. The IP and DeviceID entries are added only when they are non-blank and not yet
        /// taken, so an existing holder keeps its key.
        /// </summary>
        private static void LinkModel(AccessController model)
        {
            accessControlListUUID.Add(model.UUID, model);
            // Network is read here without a null check. Every path that reaches LinkModel has
            // first passed IsModelValid, which rejects a missing Network.
            if (!String.IsNullOrWhiteSpace(model.Network.IP)
                && !accessControlListIP.ContainsKey(model.Network.IP))
            {
                accessControlListIP.Add(model.Network.IP, model);
            }
            if (!String.IsNullOrWhiteSpace(model.DeviceID)
                && !accessControlListID.ContainsKey(model.DeviceID))
            {
                accessControlListID.Add(model.DeviceID, model);
            }
        }

        /// <summary>
        /// Removes the entries under the controller's current GUID, IP and DeviceID. It therefore
        /// has to run before UpdateTheObj changes those values.
        /// </summary>
        private static void UnlinkModel(AccessController model)
        {
            accessControlListUUID.Remove(model.UUID);
            if (!String.IsNullOrWhiteSpace(model.Network.IP)) { accessControlListIP.Remove(model.Network.IP); }
            if (!String.IsNullOrWhiteSpace(model.DeviceID)) { accessControlListID.Remove(model.DeviceID); }
        }


        /// <summary>
        /// Returns a new array of the registered controllers, so later changes to the register do
        /// not alter it.
        /// </summary>
        public static AccessController[] GetAccessController()
        {
            return accessControlListUUID.Values.ToArray();
        }
        /// <summary>
        /// A null Estate or Building means no filter on that field. The comparisons are exact and
        /// case-sensitive.
        /// </summary>
        public static LinkedList<AccessController> GetAccessController(string Estate, string Building)
        {
            LinkedList<AccessController> dic = new LinkedList<AccessController>();
            foreach (AccessController controller in accessControlListUUID.Values)
            {
                if (Estate != null && !controller.Estate.Equals(Estate)) { continue; }
                if (Building != null && !controller.Building.Equals(Building)) { continue; }
                dic.AddLast(controller);
            }
            return dic;
        }
        /// <summary>
        /// Returns null for a blank GUID or for one that is not registered.
        /// </summary>
        public static AccessController GetAccessController(string GUID)
        {
            if (String.IsNullOrWhiteSpace(GUID)) { return null; }
            if (accessControlListUUID.Keys.Contains(GUID))
            {
                return accessControlListUUID[GUID];
            }
            return null;
        }
        /// <summary>
        /// Reads the DeviceID index. A blank ID, or one that is not registered, returns null.
        /// </summary>
        public static AccessController GetAccessControllerFromDeviceID(string ID)
        {
            if (String.IsNullOrWhiteSpace(ID)) { return null; }
            if (accessControlListID.Keys.Contains(ID))
            {
                return accessControlListID[ID];
            }
            return null;
        }


        /// <summary>
        /// Validates the door against its controller's slots, stores it, then registers it and
        /// attaches it to the controller.
        /// </summary>
        public static AccessDoor AddModel(AccessDoor model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.CreateTheObj();

                LinkModel(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("New access door {0} added successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to add access door {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Only the stored fields change. The door keeps its dictionary entry and its controller
        /// link as they were, since no unlink or relink is done.
        /// </summary>
        public static AccessDoor UpdateModel(AccessDoor model)
        {
            AccessDoor dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                dbmodel.UpdateTheObj(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Access door {0} updated successfully", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to update access door {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// After the stored record is deleted, UnlinkModel detaches the door from its controller.
        /// </summary>
        public static AccessDoor RemoveModel(AccessDoor model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                model.RemoveTheObj();
                accessDoorListUUID.Remove(model.GetGUID());
                UnlinkModel(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Access door {0} removed", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to remove access door {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the registered door for update or delete, the argument for add, or null after
        /// logging why. The controller GUID is checked before the mode branch, so even a delete
        /// needs the controller to be registered.
        /// </summary>
        public static AccessDoor IsModelValid(AccessDoor model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Object ID reference is not valid");
                return null;
            }

            // A blank controller GUID and an unregistered one fail with the same logged message.
            if (String.IsNullOrWhiteSpace(model.ControllerGUID))
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Access controller ID reference is not valid");
                return null;
            }

            if (!accessControlListUUID.ContainsKey(model.ControllerGUID))
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Access controller ID reference is not valid");
                return null;
            }

            bool bKeyExist = accessDoorListUUID.ContainsKey(model.GetGUID());
            AccessDoor dbmodel = model;
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = accessDoorListUUID[model.GetGUID()];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Access door validation failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Access door validation failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.Estate))
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Device estate not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.Building))
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Device building not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.Name))
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Device name not defined");
                return null;
            }
            // Index is text and must be exactly "0" or "1". "0" maps to the controller's Door1
            // slot and "1" to Door2, so values such as " 1" or "01" are rejected.
            if (String.IsNullOrWhiteSpace(model.Index))
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Device index not defined");
                return null;
            }
            if (!model.Index.Equals("0") && !model.Index.Equals("1"))
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Device index has to be \'0\' or \'1\'");
                return null;
            }


            bool bEstateValid = true;
            // Estate and building must be names in the configuration lists. The name key is the
            // lower-cased join of estate, building and door name, and it is compared against every
            // other registered door.
            if (config.GetEstateList().Contains(model.Estate) && config.GetBuildingList().Contains(model.Building))
            {
                string uniqName = (model.Estate + model.Building + model.Name).ToLower();
                foreach (AccessDoor target in accessDoorListUUID.Values)
                {
                    if (target != dbmodel &&
                        (target.Estate + target.Building + target.Name).ToLower().Equals(uniqName))
                    {
                        bEstateValid = false;
                        LogManagement.Create(LogType.Error, "Access door validation failed!", "Device with the exact Estate, Building and Name already exist");
                        break; // There is a exact object with the following values
                    }
                }
            }
            else
            {
                LogManagement.Create(LogType.Error, "Access door validation failed!", "Check the following fileds: Estate, Building and Name");
                return null;
            }
            if (!bEstateValid) { return null; }

            // On add, the chosen slot on the controller has to be empty.
            if (mode == DataManagement.MODE_ADD)
            {
                if (model.Index.Equals("0") && accessControlListUUID[model.ControllerGUID].Door1 != null)
                {
                    LogManagement.Create(LogType.Error, "Access door validation failed!", "Index \'0\' has already been allocated");
                    return null;
                }
                if (model.Index.Equals("1") && accessControlListUUID[model.ControllerGUID].Door2 != null)
                {
                    LogManagement.Create(LogType.Error, "Access door validation failed!", "Index \'1\' has already been allocated");
                    return null;
                }
            }
            else
            {
                // On update, the slot named by Index has to hold this door already. For example, a
                // door in Door1 that is updated with Index "1" finds that Door2 is not itself and
                // is rejected, so an update cannot move a door between slots.
                if (model.Index.Equals("0") && accessControlListUUID[model.ControllerGUID].Door1 != dbmodel)
                {
                    LogManagement.Create(LogType.Error, "Access door validation failed!", "Index \'0\' already allocated");
                    return null;
                }
                if (model.Index.Equals("1") && accessControlListUUID[model.ControllerGUID].Door2 != dbmodel)
                {
                    LogManagement.Create(LogType.Error, "Access door validation failed!", "Index \'1\' already allocated");
                    return null;
                }
            }


            return dbmodel;
        }

        /// <summary>
        /// The door is registered even when its controller is missing. The two-way link to the
        /// controller is made only when the controller GUID is registered.
        /// </summary>
        private static void LinkModel(AccessDoor model)
        {
            accessDoorListUUID.Add(model.UUID, model);
            if (accessControlListUUID.ContainsKey(model.ControllerGUID))
            {
                model.LinkController(accessControlListUUID[model.ControllerGUID]);
                accessControlListUUID[model.ControllerGUID].LinkAccessDoor(model);
            }
        }
        /// <summary>
        /// Clears the door's Controller reference and the controller's own link to the door, but
        /// only while the controller is still registered.
        /// </summary>
        private static void UnlinkModel(AccessDoor model)
        {
            accessDoorListUUID.Remove(model.UUID);
            if (accessControlListUUID.ContainsKey(model.ControllerGUID))
            {
                model.Controller = null;
                accessControlListUUID[model.ControllerGUID].UnlinkAccessDoor(model);
            }
        }

        public static AccessDoor GetAccessDoor(string id)
        {
            if (id == null) { return null; }
            if (accessDoorListUUID.ContainsKey(id))
            {
                return accessDoorListUUID[id];
            }
            return null;
        }

        public static AccessDoor[] GetAccessDoor()
        {
            return accessDoorListUUID.Values.ToArray();
        }

        /// <summary>
        /// Doors marked PublicAccess are returned regardless of the estate and building filters.
        /// For the other doors, a null filter matches any value and the comparisons are
        /// case-sensitive.
        /// </summary>
        public static AccessDoor[] GetAccessDoor(string estate, string building)
        {
            List<AccessDoor> doorlist = new List<AccessDoor>();
            foreach (AccessDoor door in accessDoorListUUID.Values)
            {
                if (door.PublicAccess)
                {
                    doorlist.Add(door);
                    continue;
                }
                if (estate != null && !door.Estate.Equals(estate)) { continue; }
                if (building != null && !door.Building.Equals(building)) { continue; }
                doorlist.Add(door);
            }

            return doorlist.ToArray();
        }


        /// <summary>
        /// Access times have no LinkModel; the dictionary entry is added directly after the record
        /// is stored.
        /// </summary>
        public static AccessTime AddModel(AccessTime model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.CreateTheObj();
                accessTimeListUUID.Add(model.GetGUID(), model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("New Access Time {0} added successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to Add Access Time {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Only the registered object's fields change, and its dictionary entry is left as it is.
        /// </summary>
        public static AccessTime UpdateModel(AccessTime model)
        {
            AccessTime dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                dbmodel.UpdateTheObj(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Access Time {0} updated successfully", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to Update Access Time {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// The stored record is deleted first, then the dictionary entry. If RemoveTheObj throws,
        /// the access time stays registered.
        /// </summary>
        public static AccessTime RemoveModel(AccessTime model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.RemoveTheObj();
                accessTimeListUUID.Remove(model.GetGUID());
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Access Time {0} Removed", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to remove access Time {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the registered access time for update or delete, the argument for add, or null
        /// after logging why. Besides the GUID rules, it needs a non-blank name and a FromTime no
        /// later than ToTime.
        /// </summary>
        public static AccessTime IsModelValid(AccessTime model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Access Time Validation Failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Access Time Validation Failed!", "Object ID reference is not valid");
                return null;
            }

            AccessTime dbmodel = model;
            bool bKeyExist = accessTimeListUUID.ContainsKey(model.UUID);
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = accessTimeListUUID[model.UUID];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Access Time Validation Failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Access Time Validation Failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.Name))
            {
                LogManagement.Create(LogType.Error, "Access Time Validation Failed!", "The name is not defined");
                return null;
            }

            // Equal start and end times pass here; only a FromTime after ToTime is refused.
            if (model.FromTime > model.ToTime)
            {
                LogManagement.Create(LogType.Error, "Access Time Validation Failed!", "The allowed time period is not valid");
                return null; // The time period not valid
            }

            return dbmodel;
        }

        /// <summary>
        /// Returns a new array, so the caller's copy does not change as times are later added or
        /// removed.
        /// </summary>
        public static AccessTime[] GetAccessTime()
        { return accessTimeListUUID.Values.ToArray(); }
        public static AccessTime GetAccessTime(string id)
        {
            if (id == null) { return null; }
            
            if (accessTimeListUUID.ContainsKey(id))
            {
                return accessTimeListUUID[id];
            }
            return null;
        }

        /// <summary>
        /// Same steps as the access time add: validate, store, then add the dictionary entry
        /// directly.
        /// </summary>
        public static Holiday AddModel(Holiday model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.CreateTheObj();
                holidayListUUID.Add(model.GetGUID(), model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("New Holiday {0} added successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to Add Holiday {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        public static Holiday UpdateModel(Holiday model)
        {
            Holiday dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                dbmodel.UpdateTheObj(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Holiday {0} updated successfully", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to Update Holiday {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        public static Holiday RemoveModel(Holiday model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.RemoveTheObj();
                holidayListUUID.Remove(model.GetGUID());
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Holiday {0} Removed", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to Remove Holiday {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the registered holiday for update or delete, the argument for add, or null after
        /// logging why. A name and a FromTime strictly before ToTime are required.
        /// </summary>
        public static Holiday IsModelValid(Holiday model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Holiday Validation Failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Holiday Validation Failed!", "Object ID reference is not valid");
                return null;
            }

            Holiday dbmodel = model;
            bool bKeyExist = holidayListUUID.ContainsKey(model.UUID);
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = holidayListUUID[model.UUID];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Holiday Validation Failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Holiday Validation Failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.Name))
            {
                LogManagement.Create(LogType.Error, "Holiday Validation Failed!", "The name is not defined");
                return null;
            }

            // A FromTime equal to ToTime fails here, whereas the access time validator accepts
            // equal times.
            if (model.FromTime >= model.ToTime)
            {
                LogManagement.Create(LogType.Error, "Holiday Validation Failed!", "The allowed time period is not valid");
                return null; // The time period not valid
            }

            return dbmodel;
        }

        public static Holiday[] GetHolidays()
        {
            return holidayListUUID.Values.ToArray();
        }
        /// <summary>
        /// A null id returns null before the dictionary is touched, since Dictionary.ContainsKey
        /// throws on a null key.
        /// </summary>
        public static Holiday GetHoliday(string id)
        {
            if (id == null) { return null; }
            if (holidayListUUID.ContainsKey(id))
            {
                return holidayListUUID[id];
            }
            return null;
        }


        /// <summary>
        /// Stamps the issue time, stores the fob, then indexes it by GUID and fob number and links
        /// it to its user.
        /// </summary>
        public static Fob AddModel(Fob model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                // TimeWhenIssued is set from the local clock just before storing, so any issue
                // time the caller sent is replaced.
                model.TimeWhenIssued = DateTime.Now;
                model.CreateTheObj();

                LinkModel(model);
                LogManagement.Create(LogType.FobInfo, String.Format("New Access Fob {0} added successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to add Access Fob {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Only the stored fob's fields and its fob-ID index change on update. The user link is
        /// not refreshed here.
        /// </summary>
        public static Fob UpdateModel(Fob model)
        {
            Fob dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                // The fob-number entry is removed under the old AccessID before UpdateTheObj. It
                // is then added back under the AccessID the stored fob has afterwards. Validation
                // has already refused a number held by another fob.
                fobListID.Remove(dbmodel.AccessID);
                dbmodel.UpdateTheObj(model);
                fobListID.Add(dbmodel.AccessID, dbmodel);
                LogManagement.Create(LogType.FobInfo, String.Format("Access Fob {0} updated successfully", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to update Access Fob {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Stores the deletion, then UnlinkModel drops both index entries and breaks the link with
        /// the user.
        /// </summary>
        public static Fob RemoveModel(Fob model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.RemoveTheObj();
                fobListUUID.Remove(model.GetGUID());
                UnlinkModel(model);
                LogManagement.Create(LogType.FobInfo, String.Format("Access Fob {0} removed", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to remove Access Fob {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the registered fob for update or delete, the argument for add, or null after
        /// logging why. A fob needs a unique fob number, a user registered as a resident or service
        /// person, and at least one access door and one access time.
        /// </summary>
        public static Fob IsModelValid(Fob model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "Object ID reference is not valid");
                return null;
            }

            Fob dbmodel = model;
            bool bKeyExist = fobListUUID.ContainsKey(model.UUID);
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = fobListUUID[model.UUID];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.AccessID))
            {
                LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "ID of the fob is not defined");
                return null;
            }

            // On add, any existing holder of the fob number blocks the request. On update, only a
            // holder other than this fob blocks it.
            if (fobListID.ContainsKey(model.AccessID)) //Check fob is already allocated
            {
                if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && fobListID[model.AccessID] != dbmodel))
                {
                    LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "Fob ID already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.UserGUID))
            {
                LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "User information not defined");
                return null;
            }

            // The user GUID may point to a resident or to a service person. A GUID found in
            // neither dictionary fails.
            if (!residentListUUID.ContainsKey(model.UserGUID) && !serviceListUUID.ContainsKey(model.UserGUID))
            {
                LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "User information not defined");
                return null;
            }

            // AccessDoorList and AccessTimeList are read without null checks, so both lists have
            // to be present on the incoming fob.
            if (model.AccessDoorList.Count <= 0)
            {
                LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "At least one access door need to be allocated");
                return null;
            }

            if (model.AccessTimeList.Count <= 0)
            {
                LogManagement.Create(LogType.Error, "Access Fob Validation Failed!", "At least one access time need to be allocated");
                return null;
            }

            return dbmodel;
        }

        /// <summary>
        /// Unlike the secondary indexes for controllers, panels, monitors and flats, the fob-number
        /// entry is added without a presence check. A number that is already indexed makes
        /// Dictionary.Add throw, and validation refuses such numbers first.
        /// </summary>
        private static void LinkModel(Fob model)
        {
            fobListUUID.Add(model.UUID, model);
            fobListID.Add(model.AccessID, model);
            // Links the fob to its user in both directions. The resident dictionary is tried
            // first, then the service dictionary.
            if (residentListUUID.ContainsKey(model.UserGUID))
            {
                model.LinkUser(residentListUUID[model.UserGUID]);
                residentListUUID[model.UserGUID].LinkFob(model);
            }
            if (serviceListUUID.ContainsKey(model.UserGUID))
            {
                model.LinkUser(serviceListUUID[model.UserGUID]);
                serviceListUUID[model.UserGUID].LinkFob(model);
            }

           

        }

        /// <summary>
        /// Drops both index entries, tells the linked user to release its fob, then clears the
        /// fob's user link.
        /// </summary>
        private static void UnlinkModel(Fob model)
        {
            fobListUUID.Remove(model.UUID);
            fobListID.Remove(model.AccessID);
            if (model.User != null) { model.User.UnlinkFob(); }
            model.LinkUser(null);
        }

        /// <summary>
        /// The fob with this fob number, else null.
        /// </summary>
        public static Fob GetFobFromAccessID(string AccessID)
        {
            // The match is exact and case-sensitive, and a null number returns null without
            // touching the dictionary.
            if (AccessID != null && fobListID.ContainsKey(AccessID)) { return fobListID[AccessID]; }
            return null;
        }

        /// <summary>
        /// Unlike most lookups here, a null UUID is passed straight to ContainsKey, which throws
        /// ArgumentNullException.
        /// </summary>
        public static Fob GetFob(string UUID)
        {
            if (fobListUUID.ContainsKey(UUID))
            {
                return fobListUUID[UUID];
            }
            return null;
        }


        /// <summary>
        /// After storing and registering the group, pushes its SIP account and device multicast
        /// settings. If either push throws, the group is already stored and registered by the time
        /// the exception reaches the caller.
        /// </summary>
        public static Server.Models.MessagingGroup AddModel(Server.Models.MessagingGroup model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.CreateTheObj();
                LinkModel(model);
                model.PushSIPAccount();
                model.UpdateDeviceMulticast();
                LogManagement.Create(LogType.ConciergeProfile, String.Format("New group {0} added successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to add group {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Relinks the group so the GUID and call number indexes follow the updated values, then
        /// pushes the SIP account and multicast settings again.
        /// </summary>
        public static Server.Models.MessagingGroup UpdateModel(Server.Models.MessagingGroup model)
        {
            Server.Models.MessagingGroup dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                // UnlinkModel clears only the two group dictionaries. LinkModel afterwards links
                // the group to the flats and residents named by the updated values.
                UnlinkModel(dbmodel);
                dbmodel.UpdateTheObj(model);
                LinkModel(dbmodel);
                dbmodel.PushSIPAccount();
                dbmodel.UpdateDeviceMulticast();

                LogManagement.Create(LogType.ConciergeProfile, String.Format("Group {0} Updated", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to Update Group {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        public static Server.Models.MessagingGroup RemoveModel(Server.Models.MessagingGroup model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                // The group leaves the register before devices are told to drop its multicast
                // settings, and before the stored record goes away.
                UnlinkModel(model);
                model.RemoveDeviceMulticast();
                model.RemoveTheObj();

                LogManagement.Create(LogType.ConciergeProfile, String.Format("Group {0} Removed", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to Remove Group {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Registers the group, links it both ways with each flat it names, and links each named
        /// resident. When calling is enabled it also indexes the group's call number.
        /// </summary>
        private static void LinkModel(Server.Models.MessagingGroup model)
        {
            messageGroupListUUID.Add(model.UUID, model);

            // Flat GUIDs that are not registered are skipped without an error.
            foreach (String guid in model.GetFlatGUID())
            {
                if (flatListUUID.ContainsKey(guid))
                {
                    Server.Models.Flat flat = flatListUUID[guid];
                    model.LinkFlat(flat);
                    flat.LinkGroups(model);
                }
            }

            // Only residents are looked up here; a GUID that is not a registered resident is
            // skipped.
            foreach (String guid in model.GetUserGUID())
            {
                if (!residentListUUID.ContainsKey(guid)) { continue; }
                model.LinkUser(residentListUUID[guid]);
                Flat flat = residentListUUID[guid].GetFlat();
                // The resident's flat gets the group link unless that flat is already one of the
                // group's own flats.
                if (!model.FlatList.Contains(flat)) { flat.LinkGroups(model); }
            }

            // A call number is indexed only when calling is on and the number is not blank, and
            // only if no other group already holds it.
            if (!model.IsCallFeatureEnabled()) { return; }
            if (String.IsNullOrWhiteSpace(model.GetCallNumber())) { return; }
            if (!messageGroupListSIP.ContainsKey(model.GetCallNumber())) { messageGroupListSIP.Add(model.GetCallNumber(), model); }
        }

        /// <summary>
        /// Uses the group's current call settings to find its SIP index entry, so it has to run
        /// before UpdateTheObj changes them.
        /// </summary>
        private static void UnlinkModel(Server.Models.MessagingGroup model)
        {
            messageGroupListUUID.Remove(model.UUID);
            if (!model.IsCallFeatureEnabled()) { return; }
            if (String.IsNullOrWhiteSpace(model.GetCallNumber())) { return; }
            messageGroupListSIP.Remove(model.GetCallNumber());
        }

        /// <summary>
        /// Returns the registered group for update or delete, the argument for add, or null after
        /// logging why. A group needs a name that is unique regardless of case. With calling on, it
        /// needs a call number not held by a flat, door panel, other group or the concierge, and
        /// multicast paging also needs an address and a port.
        /// </summary>
        public static Server.Models.MessagingGroup IsModelValid(Server.Models.MessagingGroup model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Group validation failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Group validation failed!", "Object ID reference is not valid");
                return null;
            }

            bool bKeyExist = messageGroupListUUID.ContainsKey(model.GetGUID());
            Server.Models.MessagingGroup dbmodel = model;
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = messageGroupListUUID[model.GetGUID()];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Group validation failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Group validation failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.GetName()))
            {
                LogManagement.Create(LogType.Error, "Group validation failed!", "Group name not defined");
                return null;
            }

            // Names are compared lower-cased, so "Lobby" and "LOBBY" clash. On update, the group's
            // own registered instance is skipped.
            foreach (Server.Models.MessagingGroup basemodel in messageGroupListUUID.Values)
            {
                string entername = basemodel.GetName().ToLower();
                if (entername.Equals(model.GetName().ToLower()) &&
                    (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && basemodel != dbmodel)))
                {
                    LogManagement.Create(LogType.Error, "Group validation failed!", "Group name already exist");
                    return null;
                }
            }

            if (model.IsCallFeatureEnabled())
            {
                if (String.IsNullOrWhiteSpace(model.GetCallNumber()))
                {
                    LogManagement.Create(LogType.Error, "Group validation failed!", "Extension ID not defined");
                    return null;
                }
                // The call number is looked up through GetDeviceFromSIP, so it must not match a
                // flat's account, a door panel's account, another group's number or the concierge
                // account.
                BaseObj SIPFound = DataManagement.GetDeviceFromSIP(model.GetCallNumber());
                if (SIPFound != null)
                {
                    if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && SIPFound != dbmodel))
                    {
                        LogManagement.Create(LogType.Error, "Group validation failed!", String.Format("SIP account {0} is already allocated to {1}",
                            model.GetCallNumber(), SIPFound.ToString()));
                        return null;
                    }
                }

                if (model.GetCallType() == CallGroupType.Multicast_Paging)
                {
                    if (String.IsNullOrWhiteSpace(model.GetMulticastAddress()) || String.IsNullOrWhiteSpace(model.MulticastPort))
                    {
                        LogManagement.Create(LogType.Error, "Group validation failed!", "Multicast paging address is not valid");
                        return null;
                    }
                }
            }

            return dbmodel;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public static Dictionary<String, Server.Models.MessagingGroup> GetMessagingGroup()
        { return messageGroupListUUID; }
        public static Server.Models.MessagingGroup GetMessagingGroup(string id)
        {
            if (id == null) { return null; }
            if (messageGroupListUUID.ContainsKey(id))
            {
                return messageGroupListUUID[id];
            }
            return null;
        }

        /// <summary>
        /// Returns groups whose name, a linked flat's name, or a linked resident's last or first
        /// name contains the search text, ignoring case. Each group is added at most once, because
        /// each stage moves on to the next group as soon as it matches.
        /// </summary>
        public static ICollection<Server.Models.MessagingGroup> GetMessagingGroupFromSearch(string search)
        {
            // The search text is lower-cased once here; a null search throws at this call.
            search = search.ToLower();
            LinkedList<Server.Models.MessagingGroup> groups = new LinkedList<Server.Models.MessagingGroup>();
            bool bAddedToList;
            foreach (Server.Models.MessagingGroup group in messageGroupListUUID.Values)
            {
                bAddedToList = false;
                if (group.GetName().ToLower().Contains(search))
                {
                    groups.AddLast(group);
                    continue;
                }
                foreach (Flat flat in group.GetFlat())
                {
                    if (flat.GetName().ToLower().Contains(search))
                    {
                        groups.AddLast(group);
                        bAddedToList = true;
                        break;
                    }
                }
                if (bAddedToList) { continue; }
                foreach (UserResident res in group.GetUser())
                {
                    if (res.GetLastName().ToLower().Contains(search))
                    {
                        groups.AddLast(group);
                        break;
                    }
                    if (res.GetFirstName().ToLower().Contains(search))
                    {
                        groups.AddLast(group);
                        break;
                    }
                }
            }
            return groups;
        }

        /// <summary>
        /// Scans every group rather than reading messageGroupListSIP. Returns the first
        /// call-enabled group whose call number equals SIPID exactly, or null if there is none.
        /// </summary>
        public static Server.Models.MessagingGroup GetMessagingGroupFromSIPID(string SIPID)
        {
            foreach (Server.Models.MessagingGroup group in messageGroupListUUID.Values)
            {
                if (group.IsCallFeatureEnabled() && group.GetCallNumber().Equals(SIPID)) { return group; }
            }
            return null;
        }


        /// <summary>
        /// Validates the panel, stores it, then indexes it by GUID, IP and SIP call ID.
        /// </summary>
        public static DoorPanel AddModel(DoorPanel model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                model.CreateTheObj();
                LinkModel(model);

                LogManagement.Create(LogType.ConciergeProfile, String.Format("New entrance panel {0} added successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to add entrance panel {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Unlinks the panel under its old IP and call ID, applies the new values, then relinks it
        /// under the new ones.
        /// </summary>
        public static DoorPanel UpdateModel(DoorPanel model)
        {
            DoorPanel dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                UnlinkModel(dbmodel);
                dbmodel.UpdateTheObj(model);
                LinkModel(dbmodel);

                LogManagement.Create(LogType.ConciergeProfile, String.Format("Entrance panel {0} updated successfully", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to update entrance panel {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the stored record, then the panel's three index entries.
        /// </summary>
        public static Server.Models.DoorPanel RemoveModel(Server.Models.DoorPanel model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.RemoveTheObj();
                UnlinkModel(model);

                LogManagement.Create(LogType.ConciergeProfile, String.Format("Door Panel {0} Removed", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to Remove Door Panel {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the registered panel for update or delete, the argument for add, or null after
        /// logging why. For add and update it checks the location, name, unlock timings, IPv4
        /// network settings, camera feed and SIP account fields. It also checks that no other
        /// object holds the panel's IP, its call ID, or its combination of location and name.
        /// </summary>
        public static Server.Models.DoorPanel IsModelValid(Server.Models.DoorPanel model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device ID reference is not valid");
                return null;
            }

            Server.Models.DoorPanel dbmodel = model;
            bool bKeyExist = doorPanelListUUID.ContainsKey(model.GetGUID());
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = doorPanelListUUID[model.GetGUID()];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device ID reference already exist");
                    return null;
                }
            }

            // Estate and building must be names in the configuration lists.
            if (!config.GetEstateList().Contains(model.GetEstate()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device Estate is not valid");
                return null;
            }
            if (!config.GetBuildingList().Contains(model.GetBuilding()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device Building is not valid");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.DeviceName))
            { // Check if name id empty
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device name is not valid");
                return null;
            }

            if (model.Network == null)
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device missing required network information");
                return null;
            }

            if (model.SipAccount == null)
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device missing required SIP account information");
                return null;
            }

            // UnlockDelay may be 0 to 9 and UnlockTimeout 1 to 9, so a delay of 0 passes while a
            // timeout of 0 fails.
            if (model.UnlockDelay < 0 || model.UnlockDelay > 9)
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device unlock delay is not valid");
                return null;
            }
            if (model.UnlockTimeout <= 0 || model.UnlockTimeout > 9)
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device unlock timeout is not valid");
                return null;
            }

            // The panel needs its IP, subnet, gateway, DNS and NTP all in IPv4 form. NTP is
            // required here but is not checked for access controllers.
            if (!IsValidIPV4Format(model.Network.IP))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device missing valid IP address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.GetSubnet()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device missing valid Subnet Mask address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.GetGateway()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device missing valid Gateway address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.DNS))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device missing valid DNS address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.NTP))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device missing valid NTP address information");
                return null;
            }
            // A camera feed address is required only while the panel's IP camera is enabled.
            if (model.IsIPCameraEnabled() && String.IsNullOrWhiteSpace(model.IPCameraAddress))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device missing valid RTSP camera feed");
                return null;
            }

            // The IP must not be held by a monitor, another panel or a controller. On update, the
            // panel may keep its own address.
            BaseObj ipFound = DataManagement.GetDeviceFromIP(model.Network.IP);
            if (ipFound != null)
            {
                if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && ipFound != dbmodel))
                {
                    string tmpString = string.Empty;
                    switch (ipFound.GetType().Name)
                    {
                        case "IndoorMonitor": tmpString = ((IndoorMonitor)ipFound).GetFlat().ToString();
                            break;
                        case "DoorPanel": tmpString = ipFound.ToString();
                            break;
                        case "AccessController": tmpString = ipFound.ToString();
                            break;
                        default: tmpString = "Unkonwn Device";
                            break;
                    }

                    LogManagement.Create(LogType.Error, "Entrance panel validation failed!", String.Format("IP address {0} is already allocated to {1}",
                            model.Network.IP, tmpString));
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.SipAccount.GetCallID()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device SIP call extension not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.SipAccount.GetServerIP()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device SIP server IP not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.SipAccount.GetUsername()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device SIP extension username not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.SipAccount.GetPassword()))
            {
                LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device SIP extension password not defined");
                return null;
            }
            // Validation writes to the incoming model: a blank backup SIP server is set to the
            // main server IP, even if a later check then rejects the model.
            if (String.IsNullOrWhiteSpace(model.SipAccount.GetBackupServerIP()))
            {
                model.SipAccount.SetBackupServerIP(model.SipAccount.GetServerIP());
            }

            // The call ID must not belong to a flat, a group, another panel or the concierge
            // account.
            BaseObj sipFound = DataManagement.GetDeviceFromSIP(model.SipAccount.GetCallID());
            if (sipFound != null)
            {
                if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && sipFound != dbmodel))
                {
                    LogManagement.Create(LogType.Error, "Entrance panel validation failed!", String.Format("SIP account {0} is already allocated to {1}",
                        model.SipAccount.GetCallID(), sipFound.ToString()));
                    return null;
                }
            }


            // Check if there is another device with the exact estate, building and name
            Server.Models.DoorPanel existingDevice = null;
            // The key joins estate, building and name and lower-cases them. The first registered
            // panel with that key decides: any match refuses an add, and on update only a match
            // with some other panel refuses it.
            string uniqBuilding = (model.GetEstate() + model.GetBuilding() + model.DeviceName).ToLower();
            foreach (Server.Models.DoorPanel target in doorPanelListUUID.Values)
            {
                if ((target.GetEstate() + target.GetBuilding() + target.DeviceName).ToLower().Equals(uniqBuilding))
                {
                    existingDevice = target;
                    break; // There is a exact object with the following values
                }
            }

            if (existingDevice != null)
            {
                if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && existingDevice != dbmodel))
                {
                    LogManagement.Create(LogType.Error, "Entrance panel validation failed!", "Device with the exact Estate, Building and Name already exist");
                    return null;
                }
            }

            return dbmodel;
        }

        /// <summary>
        /// Adds the GUID entry, then adds the SIP and IP entries only when that data is present and
        /// the key is still free, so an existing holder keeps its key.
        /// </summary>
        private static void LinkModel(Server.Models.DoorPanel model)
        {
            doorPanelListUUID.Add(model.UUID, model);
            if (model.SipAccount != null && !String.IsNullOrWhiteSpace(model.SipAccount.GetCallID()) && !doorPanelListSIP.ContainsKey(model.SipAccount.GetCallID())) { doorPanelListSIP.Add(model.SipAccount.GetCallID(), model); }
            if (model.Network != null && !String.IsNullOrWhiteSpace(model.Network.IP) && !doorPanelListIP.ContainsKey(model.Network.GetIP())) { doorPanelListIP.Add(model.Network.GetIP(), model); }
        }

        /// <summary>
        /// Removes the entries under the panel's current call ID and IP, so it has to run before
        /// UpdateTheObj changes them.
        /// </summary>
        private static void UnlinkModel(Server.Models.DoorPanel model)
        {
            doorPanelListUUID.Remove(model.UUID);
            if (model.SipAccount != null && !String.IsNullOrWhiteSpace(model.SipAccount.GetCallID()) && doorPanelListSIP.ContainsKey(model.SipAccount.GetCallID())) { doorPanelListSIP.Remove(model.SipAccount.GetCallID()); }
            if (model.Network != null && !String.IsNullOrWhiteSpace(model.Network.GetIP()) && doorPanelListIP.ContainsKey(model.Network.GetIP())) { doorPanelListIP.Remove(model.Network.GetIP()); }
        }

        /// <summary>
        /// Panels in a community area are included whatever the filters say. Other panels must
        /// match estate and building exactly, and a null filter matches any value.
        /// </summary>
        public static ICollection<DoorPanel> GetDoorPanel(string estate, string building)
        {
            List<DoorPanel> outdoorlist = new List<DoorPanel>();
            foreach (DoorPanel outdoorpanel in doorPanelListUUID.Values)
            {
                if(outdoorpanel.IsCommunityArea()) { outdoorlist.Add(outdoorpanel); continue; }
                if (estate != null && !outdoorpanel.GetEstate().Equals(estate)) { continue; }
                if (building != null && !outdoorpanel.GetBuilding().Equals(building)) { continue; }
                outdoorlist.Add(outdoorpanel);
            }

            return outdoorlist;
        }

        public static Dictionary<String, DoorPanel> GetDoorPanel()
        { return doorPanelListUUID; }

        public static DoorPanel GetDoorPanel(string id)
        {
            if (id == null) { return null; }
            if (doorPanelListUUID.ContainsKey(id))
            {
                return doorPanelListUUID[id];
            }
            return null;
        }

        #endregion

        #region "FLATS NOTIFICATION UNITS"
        /// <summary>
        /// Validates and stores the flat, registers it, then refreshes forwarding on the door
        /// panels of its estate and building. After that, matching call groups push their SIP
        /// accounts.
        /// </summary>
        public static Flat AddModel(Flat model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.CreateTheObj();
                LinkModel(model);

                // Push Online configs to Door panels in Estate
                foreach (DoorPanel panel in GetDoorPanel(model.Estate, model.Building)) { panel.PushForwarding(); }

                // Groups without calling, in selection mode or doing multicast paging are skipped.
                // A null Estate, Building or Floor on a group matches any flat, so a group with
                // Estate "North" and the other two null pushes for each new flat in "North".
                foreach (Server.Models.MessagingGroup group in GetMessagingGroup().Values)
                {
                    if (!group.IsCallEnabled || group.IsSelectionMode || group.GroupCallType == CallGroupType.Multicast_Paging) { continue; }
                    if (group.Estate != null && !group.Estate.Equals(model.Estate)) { continue; }
                    if (group.Building != null && !group.Building.Equals(model.Building)) { continue; }
                    if (group.Floor != null && !group.Floor.Equals(model.Floor)) { continue; }
                    group.PushSIPAccount();
                }

                LogManagement.Create(LogType.ConciergeProfile, String.Format("New Location {0} Added Successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail To Add New Location {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Updates the registered flat and then spreads the change. SIP account changes reach its
        /// monitors, the door panels of its building are refreshed, its monitors get new
        /// configuration, and the call groups push their accounts.
        /// </summary>
        public static Flat UpdateModel(Flat model)
        {
            Flat dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                // The account counts as changed unless both sides have none, or both have one and
                // the two are Equal. Adding, removing or altering an account all set bSIPDirty.
                bool bSIPDirty = true;
                if (model.SipAccount == null && dbmodel.SipAccount == null) { bSIPDirty = false; }
                else if (model.SipAccount != null && dbmodel.SipAccount != null && model.SipAccount.Equals(dbmodel.SipAccount)) { bSIPDirty = false; }

                // The old account is taken off the flat, and the flat out of the indexes, before the
                // update, so the indexes are keyed by the new call ID and door entry ID afterwards.
                if (bSIPDirty)
                {
                    dbmodel.RemoveSIPAccount();
                }
                UnlinkModel(dbmodel);

                // Only the registered flat is updated. LinkModel below files it again under its
                // new call ID and door entry key.
                dbmodel.UpdateTheObj(model);

                LinkModel(dbmodel);
                if (bSIPDirty)
                {
                    // When the flat still has an account after the change, the account is pushed.
                    // It is also copied field by field into each monitor's SIP account, and each
                    // monitor is stored again.
                    if (dbmodel.SipAccount != null)
                    {
                        dbmodel.PushSIPAccount();
                        foreach (IndoorMonitor monitor in dbmodel.GetMonitors())
                        {
                            monitor.SipAccount.SetCallID(dbmodel.SipAccount.GetCallID());
                            monitor.SipAccount.SetServerIP(dbmodel.SipAccount.GetServerIP());
                            monitor.SipAccount.SetUsername(dbmodel.SipAccount.GetUsername());
                            monitor.SipAccount.SetPassword(dbmodel.SipAccount.GetPassword());
                            monitor.UpdateTheObj();
                        }
                    }
                    else
                    {
                        // When the account was removed, each monitor of the flat goes through
                        // RemoveModel(IndoorMonitor), which calls the flat's UnlinkMonitors for
                        // it. The loop repeats until GetMonitors is empty.
                        while (dbmodel.GetMonitors().Count > 0) { RemoveModel(dbmodel.GetMonitors().First()); }
                    }
                }

                // Push Online configs to Door panels in Estate
                foreach (DoorPanel panel in GetDoorPanel(dbmodel.Estate, dbmodel.Building)) { panel.PushForwarding(); }

                // Push Online configs to the monitors
                foreach (IndoorMonitor monitor in dbmodel.GetMonitors())
                {
                    // Each monitor of the flat gets a fresh config push and GenerateAutoP(false),
                    // whether or not the SIP account changed.
                    monitor.PushConfig(null);
                    monitor.GenerateAutoP(false);
                }

                // Push Online new config to existing groups
                foreach (Server.Models.MessagingGroup group in GetMessagingGroup().Values)
                {
                    // Unlike AddModel, no estate, building or floor filter is applied here. Each
                    // group that has calling on, is outside selection mode and is not multicast
                    // paging pushes its account.
                    if (!group.IsCallEnabled || group.IsSelectionMode || group.GroupCallType == CallGroupType.Multicast_Paging) { continue; }
                    group.PushSIPAccount();
                }

                LogManagement.Create(LogType.ConciergeProfile, String.Format("Location {0} Updated Successfully", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail To Update Location {0}", dbmodel.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the flat's dependants before the flat itself: monitors, residents and group
        /// memberships go first, then the stored flat and its index entries. The door panels of its
        /// building are refreshed last.
        /// </summary>
        public static Flat RemoveModel(Flat model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                // Each RemoveModel call takes the item off the flat, so the loop reads element 0
                // again until nothing is left.
                while (model.GetMonitors().Count() > 0)
                { RemoveModel(model.GetMonitors().ElementAt(0)); }

                // Residents are removed while the flat is still registered and linked, because
                // resident removal reads GetFlat().GetGroups().
                while (model.GetResidents().Count() > 0)
                { RemoveModel(model.GetResidents().ElementAt(0)); }

                foreach (MessagingGroup group in model.GetGroups())
                { group.RemoveFlat(model); }

                // The flat leaves flatListUUID before the door panels are refreshed, so the
                // forwarding push runs without it.
                model.RemoveTheObj();
                UnlinkModel(model);

                foreach (DoorPanel panel in GetDoorPanel(model.Estate, model.Building)) { panel.PushForwarding(); }

                LogManagement.Create(LogType.ConciergeProfile, String.Format("Location {0} removed successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, String.Format("Fail to remove location {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }


        /// <summary>
        /// Registers the flat under its GUID, under its call ID when it has an account, and under
        /// its door entry key when a door entry ID is set. A SIP or door entry key that is already
        /// held keeps its first owner.
        /// </summary>
        private static void LinkModel(Flat model)
        {
            flatListUUID.Add(model.UUID, model);
            if (model.SipAccount != null && !String.IsNullOrWhiteSpace(model.SipAccount.GetCallID()) && !flatListSIP.ContainsKey(model.SipAccount.GetCallID())) { flatListSIP.Add(model.SipAccount.GetCallID(), model); }
            
            
            if (String.IsNullOrWhiteSpace(model.GetDoorEntryID())) { return; }
            // For example, Estate "North", Building "B1" and door entry ID "12" give the key
            // "NorthB112". Case and leading zeros are kept as typed.
            string entry = model.GetEstate() + model.GetBuilding() + model.GetDoorEntryID();
            if (!flatListDoorEntry.ContainsKey(entry)) { flatListDoorEntry.Add(entry, model); }
        }

        /// <summary>
        /// Removes the entries under the flat's current call ID and door entry key, so it has to
        /// run before UpdateTheObj.
        /// </summary>
        private static void UnlinkModel(Flat model)
        {
            flatListUUID.Remove(model.UUID);
            if (model.SipAccount != null && !string.IsNullOrWhiteSpace(model.SipAccount.GetCallID())) { flatListSIP.Remove(model.SipAccount.GetCallID()); }
            
            
            if (String.IsNullOrWhiteSpace(model.GetDoorEntryID())) { return; }
            flatListDoorEntry.Remove(model.GetEstate() + model.GetBuilding() + model.GetDoorEntryID());
        }

        /// <summary>
        /// Returns the registered flat for update or delete, the argument for add, or null after
        /// logging why. For add and update it checks the door entry ID and its uniqueness, the
        /// location fields and the optional SIP account. It also checks that estate, building,
        /// floor and name together are unique.
        /// </summary>
        public static Flat IsModelValid(Flat model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Location validation failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Location validation failed!", "Object ID reference is not valid");
                return null;
            }

            bool bKeyExist = flatListUUID.ContainsKey(model.GetGUID());
            Flat dbmodel = model;
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = flatListUUID[model.GetGUID()];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Location validation failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Location validation failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (!String.IsNullOrWhiteSpace(model.GetDoorEntryID()))
            {
                int entryNumber = 0;
                // A failed parse leaves entryNumber at 0, which is then rejected. For example, "12a"
                // gives 0 and fails, "9900" fails, and "0105" parses to 105 and passes. The index
                // key keeps the raw text.
                Int32.TryParse(model.GetDoorEntryID(), out entryNumber);
                if (entryNumber <= 0 || entryNumber > 9899)
                {
                    LogManagement.Create(LogType.Error, "Location validation failed!", "Door entry call id not valid should be (1-9899)");
                    return null;
                }

                // The door entry key is built from the incoming values. On add, any existing
                // holder blocks it; on update, the flat may keep its own key.
                string entry = model.GetEstate() + model.GetBuilding() + model.GetDoorEntryID();
                if (flatListDoorEntry.ContainsKey(entry))
                { // Check to see if the DoorID is already in use
                    Flat DEUsedFlat = flatListDoorEntry[entry];
                    if (mode == DataManagement.MODE_ADD ||
                        (mode == DataManagement.MODE_UPDATE && DEUsedFlat != dbmodel))
                    {
                        LogManagement.Create(LogType.Error, "Location validation failed!", String.Format("Door entry id {0} is already allocated to {1}",
                            model.GetDoorEntryID(), DEUsedFlat.ToString()));
                        return null;
                    }
                }
            }

            if (String.IsNullOrWhiteSpace(model.GetEstate()))
            {
                LogManagement.Create(LogType.Error, "Location validation failed!", "Location estate not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.GetBuilding()))
            {
                LogManagement.Create(LogType.Error, "Location validation failed!", "Location building not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.GetFloor()))
            {
                LogManagement.Create(LogType.Error, "Location validation failed!", "Location floor not defined");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.GetName()))
            {
                LogManagement.Create(LogType.Error, "Location validation failed!", "Location name not defined");
                return null;
            }

            // A flat may have no SIP account at all. When one is given, the call ID, server,
            // username and password are required, and the call ID must not belong to another flat,
            // a door panel, a group or the concierge.
            if (model.SipAccount != null)
            {
                if (String.IsNullOrWhiteSpace(model.SipAccount.GetCallID()))
                {
                    LogManagement.Create(LogType.Error, "Location validation failed!", "Object SIP call extension not defined");
                    return null;
                }
                if (String.IsNullOrWhiteSpace(model.SipAccount.GetServerIP()))
                {
                    LogManagement.Create(LogType.Error, "Location validation failed!", "Object SIP server IP not defined");
                    return null;
                }
                if (String.IsNullOrWhiteSpace(model.SipAccount.GetUsername()))
                {
                    LogManagement.Create(LogType.Error, "Location validation failed!", "Object SIP extension username not defined");
                    return null;
                }
                if (String.IsNullOrWhiteSpace(model.SipAccount.GetPassword()))
                {
                    LogManagement.Create(LogType.Error, "Location validation failed!", "Object SIP extension password not defined");
                    return null;
                }
                // When the backup server is blank, it is filled in on the incoming model, as the
                // door panel validator also does.
                if (String.IsNullOrWhiteSpace(model.SipAccount.GetBackupServerIP()))
                {
                    model.SipAccount.SetBackupServerIP(model.SipAccount.GetServerIP());
                }

                BaseObj found = DataManagement.GetDeviceFromSIP(model.SipAccount.GetCallID());
                if (found != null)
                {
                    if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && found != dbmodel))
                    {
                        LogManagement.Create(LogType.Error, "Location validation failed!", String.Format("SIP account {0} is already allocated to {1}",
                            model.SipAccount.GetCallID(), found.ToString()));
                        return null;
                    }
                }
            }

            // Estate, building and floor must all be names in the configuration lists. The
            // lower-cased join of estate, building, floor and name must not match any other
            // registered flat.
            bool bEstateValid = true;
            if (config.GetEstateList().Contains(model.GetEstate()) &&
                config.GetBuildingList().Contains(model.GetBuilding()) &&
                config.GetFloorList().Contains(model.GetFloor()))
            {
                string uniqFlat = (model.GetEstate() + model.GetBuilding() + model.GetFloor() + model.GetName()).ToLower();
                foreach (Flat target in flatListUUID.Values)
                {
                    if (target != dbmodel &&
                        (target.GetEstate() + target.GetBuilding() + target.GetFloor() + target.GetName()).ToLower().Equals(uniqFlat))
                    {
                        bEstateValid = false;
                        LogManagement.Create(LogType.Error, "Location validation failed!", "Location with the exact Estate, Building, Floor and Name already exist");
                        break; // There is a exact object with the following values
                    }
                }
            }
            else
            {
                LogManagement.Create(LogType.Error, "Location validation failed!", "Check the following fileds: Estate, Building, Floor");
                return null;
            }

            if (!bEstateValid) { return null; }

            return dbmodel;
        }

        public static Flat GetFlat(string id)
        {
            if (id == null) { return null; }
            if (flatListUUID.ContainsKey(id))
            {
                return flatListUUID[id];
            }
            return null;
        }

        public static Dictionary<String, Flat> GetFlat()
        { return flatListUUID; }

        /// <summary>
        /// Filters flats by estate, building and floor; null means any value, and matches are exact
        /// and case-sensitive. With no search text, every flat that passes the filters is returned.
        /// Otherwise the text is matched, ignoring case, against the flat's name, tag and note,
        /// then against each resident's text, phone, vehicle registration, fob number and age.
        /// </summary>
        public static ICollection<Flat> GetFlat(string estate, string building, string floor, string search = null)
        {
            LinkedList<Flat> flatlist = new LinkedList<Flat>();
            foreach (Flat flat in flatListUUID.Values)
            {
                if (estate != null && !flat.GetEstate().Equals(estate)) { continue; }
                if (building != null && !flat.GetBuilding().Equals(building)) { continue; }
                if (floor != null && !flat.GetFloor().Equals(floor)) { continue; }
                if (String.IsNullOrWhiteSpace(search)) { flatlist.AddLast(flat); continue; }
                // The lower-cased search is stored back in the parameter, so later flats are
                // compared against the same lower-cased text.
                search = search.ToLower();

                if (flat.GetName().ToLower().Contains(search))
                {
                    flatlist.AddLast(flat);
                    continue;
                }
                if (flat.GetTag() !=null && flat.GetTag().ToLower().Contains(search))
                {
                    flatlist.AddLast(flat);
                    continue;
                }
                if (flat.GetNote1() != null && flat.GetNote1().ToLower().Contains(search))
                {
                    flatlist.AddLast(flat);
                    continue;
                }

                // Each resident check breaks out on its first match, so a flat is added at most
                // once.
                ICollection<UserResident> resident = flat.GetResidents();
                if (resident.Count <= 0) { continue; }
                foreach (UserResident res in resident)
                {
                    if (res.ToString().ToLower().Contains(search))
                    {
                        flatlist.AddLast(flat);
                        break;
                    }
                    if (res.GetPhone().ToLower().Contains(search))
                    {
                        flatlist.AddLast(flat);
                        break;
                    }
                    if (res.GetVehicleReg() != null && res.GetVehicleReg().ToLower().Contains(search))
                    {
                        flatlist.AddLast(flat);
                        break;
                    }
                    if (res.GetFob() != null && res.GetFob().AccessID.ToLower().Contains(search))
                    {
                        flatlist.AddLast(flat);
                        break;
                    }
                    // Age is compared through its text form, so a search for a digit matches any
                    // age whose text contains that digit.
                    if (res.GetAge().ToString().ToLower().Contains(search))
                    {
                        flatlist.AddLast(flat);
                        break;
                    }
                }
            }
            return flatlist;
        }


        #endregion


        #region "SERVICE PERSONS"
        /// <summary>
        /// Validates, stores and registers a service person under its GUID; no other index or link
        /// is made.
        /// </summary>
        public static UserService AddModel(UserService model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.CreateTheObj();
                LinkModel(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("New service person {0} successfully", model.ToString()), "", model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to add service person {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Only the registered object's fields change; service staff have no secondary index to
        /// refresh.
        /// </summary>
        public static UserService UpdateModel(UserService model)
        {
            UserService dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                dbmodel.UpdateTheObj(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Service personal {0} updated successfully", dbmodel.ToString()), "", dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to update service person {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the stored record and the register entry, then the person's fob. Fob removal in
        /// delete mode only checks that the fob is registered, so it still works after the person
        /// has left serviceListUUID.
        /// </summary>
        public static UserService RemoveModel(UserService model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }

            try
            {
                model.RemoveTheObj();
                UnlinkModel(model);
                Fob fob = model.GetFob();
                if (fob != null) { RemoveModel(fob); }
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Service person {0} removed successfully", model.ToString()), "", model);
                return model;
            }
            catch(Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to remove service Person {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }


        /// <summary>
        /// Returns the registered person for update or delete, the argument for add, or null after
        /// logging why. Last name, first name and job title are required.
        /// </summary>
        public static UserService IsModelValid(UserService model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Service person validation failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Service person validation failed!", "Object ID reference is not valid");
                return null;
            }

            UserService dbmodel = model;
            bool bKeyExist = serviceListUUID.ContainsKey(model.GetGUID());
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = serviceListUUID[model.GetGUID()];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Service person validation failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Service person validation failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.GetLastName()))
            {
                LogManagement.Create(LogType.Error, "Service person validation failed!", "Missing last name");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetFirstName()))
            {
                LogManagement.Create(LogType.Error, "Service person validation failed!", "Missing first name");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetJobTitle()))
            {
                LogManagement.Create(LogType.Error, "Service person validation failed!", "Missing job title first name");
                return null;
            }

            return dbmodel;
        }

        private static void LinkModel(UserService model)
        {
            serviceListUUID.Add(model.UUID, model);
        }

        private static void UnlinkModel(UserService model)
        {
            serviceListUUID.Remove(model.UUID);
        }

        /// <summary>
        /// A null ID is passed straight to ContainsKey, which throws ArgumentNullException.
        /// </summary>
        public static UserService GetService(string ID)
        {
            if (serviceListUUID.ContainsKey(ID))
            {
                return serviceListUUID[ID];
            }
            return null;
        }

        /// <summary>
        /// Returns the live value collection of the dictionary, which reflects later adds and
        /// removals.
        /// </summary>
        public static ICollection<UserService> GetServicePersonnel()
        {

            return serviceListUUID.Values;
        }

        /// <summary>
        /// A blank search returns every service person. Otherwise the lower-cased text is matched
        /// against last and first name, age, vehicle registration, note, email, job title and
        /// description, and then the fob number; each person is added at most once.
        /// </summary>
        public static ICollection<UserService> GetServicePersonnel(string search)
        {
            if (String.IsNullOrWhiteSpace(search)) { return serviceListUUID.Values; }
            search = search.ToLower();
            LinkedList<UserService> userList = new LinkedList<UserService>();
            foreach (UserService user in serviceListUUID.Values)
            {
                if (user.GetLastName().ToLower().Contains(search)) { userList.AddLast(user); continue; }
                if (user.GetFirstName().ToLower().Contains(search)) { userList.AddLast(user); continue; }
                if (user.GetAge().ToString().Contains(search)) { userList.AddLast(user); continue; }
                if (user.GetVehicleReg().ToLower().Contains(search)) { userList.AddLast(user); continue; }
                if (user.GetNote1().ToLower().Contains(search)) { userList.AddLast(user); continue; }
                if (user.GetEmail().ToLower().Contains(search)) { userList.AddLast(user); continue; }
                if (user.GetJobTitle().ToLower().Contains(search)) { userList.AddLast(user); continue; }
                if (user.GetJobDescription().ToLower().Contains(search)) { userList.AddLast(user); continue; }
                // The fob number is compared without lower-casing, so lower-case search text
                // cannot match upper-case letters in a fob number.
                if (user.GetFob() != null && user.GetFob().AccessID.Contains(search)) { userList.AddLast(user); continue; }
            }
            return userList;
        }
        #endregion "SERVICE PERSONS"


        #region "RESIDENT USERS"
        /// <summary>
        /// Validates, stores and registers the resident, which also links it to its flat.
        /// </summary>
        public static UserResident AddModel(UserResident model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.CreateTheObj();
                LinkModel(model);
                // GetFlat here reads the flat that LinkModel has just linked.
                LogManagement.Create(LogType.ConciergeProfile, String.Format("New resident {0} added successfully", model.ToString()), model.GetFlat().ToString(), model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to add new resident {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        public static UserResident UpdateModel(UserResident model)
        {
            // UserResident.UpdateTheObj keeps the stored FlatGUID, so an update never moves the
            // resident and its flat link stays as it is.
            UserResident dbmodel = IsModelValid(model, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                dbmodel.UpdateTheObj(model);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Resident {0} updated successfully", dbmodel.ToString()), dbmodel.GetFlat().ToString(), dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to update resident {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// The fob is removed first, then the resident is taken out of every group on its flat. The
        /// flat is kept for the log line written after the record is deleted.
        /// </summary>
        public static UserResident RemoveModel(UserResident model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                Fob fob = model.GetFob();
                if (fob != null) {
                    RemoveModel(fob);
                }
                // The groups are read from the resident's flat while the resident is still linked,
                // and each group drops the resident.
                foreach (MessagingGroup group in model.GetFlat().GetGroups())
                {
                    group.RemoveUser(model);
                }
                Flat flat = model.GetFlat();
                model.RemoveTheObj();
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Resident {0} removed successfully", model.ToString()), flat.ToString(), model);

                // UnlinkModel runs last. It removes the resident from residentListUUID and from
                // its flat's resident list, which is how the resident loop in RemoveModel(Flat)
                // comes to an end.
                UnlinkModel(model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to remove resident {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }


        /// <summary>
        /// Registers the resident. When its flat GUID names a registered flat, it also links the
        /// resident and the flat both ways.
        /// </summary>
        private static void LinkModel(UserResident model)
        {
            residentListUUID.Add(model.UUID, model);
            if (String.IsNullOrWhiteSpace(model.GetFlatGUID())) { return; }
            if (flatListUUID.ContainsKey(model.GetFlatGUID()))
            {
                Flat flat = flatListUUID[model.GetFlatGUID()];
                model.LinkFlat(flat);
                flat.LinkResidents(model);
            }
        }

        /// <summary>
        /// Removes the register entry and the flat's link to the resident. The resident's own flat
        /// link is not cleared here.
        /// </summary>
        private static void UnlinkModel(UserResident model)
        {
            residentListUUID.Remove(model.UUID);
            if (String.IsNullOrWhiteSpace(model.GetFlatGUID())) { return; }
            if (flatListUUID.ContainsKey(model.GetFlatGUID())) { flatListUUID[model.GetFlatGUID()].UnlinkResidents(model); }
        }

        /// <summary>
        /// Returns the registered resident for update or delete, the argument for add, or null
        /// after logging why. A registered flat and first and last names are required.
        /// </summary>
        public static UserResident IsModelValid(UserResident model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Resident validation failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Resident validation failed!", "Object ID reference is not valid");
                return null;
            }

            UserResident dbmodel = model;
            bool bKeyExist = residentListUUID.ContainsKey(model.GetGUID());
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = residentListUUID[model.GetGUID()];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Resident validation failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Resident validation failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.GetFlatGUID()))
            {
                LogManagement.Create(LogType.Error, "Resident validation failed!", "Location ID reference is not valid");
                return null;
            }
            if (!flatListUUID.ContainsKey(model.GetFlatGUID()))
            {
                LogManagement.Create(LogType.Error, "Resident validation failed!", "Location ID reference do not exist");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetLastName()))
            {
                LogManagement.Create(LogType.Error, "Resident validation failed!", "Missing resident last name");
                return null;
            }
            if (String.IsNullOrWhiteSpace(model.GetFirstName()))
            {
                LogManagement.Create(LogType.Error, "Resident validation failed!", "Missing resident first name");
                return null;
            }

            return dbmodel;
        }
        /// <summary>
        /// Calls truncatetable on the given model, then unlinks every registered resident from the
        /// register and from its flat.
        /// </summary>
        public static void truncate(UserResident model)
        {
            model.truncatetable();
            // Iterating a ToList snapshot is needed because UnlinkModel removes entries from the
            // dictionary being walked.
            foreach (UserResident user in residentListUUID.Values.ToList()) { UnlinkModel(user); }

        }

        /// <summary>
        /// A null ID is passed straight to ContainsKey, which throws ArgumentNullException.
        /// </summary>
        public static UserResident GetResident(String ID)
        {
            if (residentListUUID.ContainsKey(ID))
            {
                return residentListUUID[ID];
            }
            return null;
        }

        /// <summary>
        /// Returns the live value collection, not a copy.
        /// </summary>
        public static ICollection<UserResident> GetResidents()
        {
            return residentListUUID.Values;
        }

        /// <summary>
        /// Filters residents by their flat's estate, building and floor, with null meaning any
        /// value. A search text is matched, ignoring case, against names, age, vehicle
        /// registration, note, email, flat name and fob number, and each resident is added at most
        /// once.
        /// </summary>
        public static ICollection<UserResident> GetResidents(string estate, string building, string floor, string search = null)
        {
            LinkedList<UserResident> users = new LinkedList<UserResident>();
            foreach (UserResident user in residentListUUID.Values)
            {
                if (estate != null && !user.GetFlat().GetEstate().Equals(estate)) { continue; }
                if (building != null && !user.GetFlat().GetBuilding().Equals(building)) { continue; }
                if (floor != null && !user.GetFlat().GetFloor().Equals(floor)) { continue; }
                if (String.IsNullOrWhiteSpace(search))
                {
                    users.AddLast(user);
                    continue;
                }

                // The lower-cased search is stored back in the parameter, so it stays lower-cased
                // for the residents that follow.
                search = search.ToLower();
                if (user.GetLastName().ToLower().Contains(search)) { users.AddLast(user); continue; }
                if (user.GetFirstName().ToLower().Contains(search)) { users.AddLast(user); continue; }
                if (user.GetAge().ToString().Contains(search)) { users.AddLast(user); continue; }
                if (user.GetVehicleReg() != null && user.GetVehicleReg().ToLower().Contains(search)) { users.AddLast(user); continue; }
                if (user.GetNote1() != null && user.GetNote1().ToLower().Contains(search)) { users.AddLast(user); continue; }
                if (user.GetEmail() != null && user.GetEmail().ToLower().Contains(search)) { users.AddLast(user); continue; }
                if (user.GetFlat().GetName().ToLower().Contains(search)) { users.AddLast(user); continue; }
                if (user.GetFob() != null && user.GetFob().AccessID.Contains(search)) { users.AddLast(user); continue; }
            }
            return users;
        }
        #endregion "RESIDENT USERS"


        #region "INDOOR MONITORS
        /// <summary>
        /// Validates, stores and registers the monitor, which links it to its flat and indexes its
        /// IP.
        /// </summary>
        public static IndoorMonitor AddModel(IndoorMonitor model)
        {
            model = IsModelValid(model);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.CreateTheObj();
                LinkModel(model);
                // GetFlat in the log call reads the flat that LinkModel has just linked.
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Device {0} added successfully", model.ToString()), model.GetFlat().ToString(), model);
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to add new device {0}", model.ToString()), ex.Message);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Unlinks the monitor under its old flat and IP, applies the new values, then relinks it,
        /// so a changed flat or IP moves the monitor in the indexes.
        /// </summary>
        public static IndoorMonitor UpdateModel(IndoorMonitor monitor)
        {
            IndoorMonitor dbmodel = IsModelValid(monitor, DataManagement.MODE_UPDATE);
            if (dbmodel == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                UnlinkModel(dbmodel);
                dbmodel.UpdateTheObj(monitor);
                LinkModel(dbmodel);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Device {0} updated successfully", dbmodel.ToString()), dbmodel.GetFlat().ToString(), dbmodel);
                return dbmodel;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to update device {0}", dbmodel.ToString()), ex.Message, dbmodel);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the stored record and unlinks the monitor, then calls the flat's UnlinkMonitors
        /// again and logs. The log line is written only when the flat is still registered.
        /// </summary>
        public static IndoorMonitor RemoveModel(IndoorMonitor model)
        {
            model = IsModelValid(model, DataManagement.MODE_DELETE);
            if (model == null) { throw new Exception("Request failed, object validation failed!"); }
            try
            {
                model.RemoveTheObj();
                UnlinkModel(model);
                if (flatListUUID.ContainsKey(model.GetFlatGUID()))
                {
                    Flat flat = flatListUUID[model.GetFlatGUID()];
                    flat.UnlinkMonitors(model);
                    LogManagement.Create(LogType.ConciergeProfile, String.Format("Device {0} removed successfully", model.ToString()), flat.ToString(), model);
                }
                return model;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to remove device {0}", model.ToString()), ex.Message, model);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Registers the monitor and links it both ways with its flat when that flat is registered.
        /// It then indexes the monitor's IP when the IP is present and not already held.
        /// </summary>
        private static void LinkModel(IndoorMonitor model)
        {
            indoorMonitorListUUID.Add(model.UUID, model);
            if (!String.IsNullOrWhiteSpace(model.GetFlatGUID()) && flatListUUID.ContainsKey(model.GetFlatGUID()))
            {
                Flat flat = flatListUUID[model.GetFlatGUID()];
                model.LinkFlat(flat);
                flat.LinkMonitors(model);
            }

            if (model.Network == null) { return; }
            if (String.IsNullOrWhiteSpace(model.Network.GetIP())) { return; }
            if (!indoorMonitorListIP.ContainsKey(model.Network.GetIP()))
            {
                indoorMonitorListIP.Add(model.Network.GetIP(), model);
            }
        }

        /// <summary>
        /// Removes the GUID entry, the flat's link and the IP entry, using the monitor's current
        /// flat and IP, so it has to run before UpdateTheObj.
        /// </summary>
        private static void UnlinkModel(IndoorMonitor model)
        {
            indoorMonitorListUUID.Remove(model.UUID);
            if (String.IsNullOrWhiteSpace(model.GetFlatGUID())) { return; }
            if (flatListUUID.ContainsKey(model.GetFlatGUID())) { flatListUUID[model.GetFlatGUID()].UnlinkMonitors(model); }
            if (model.Network == null) { return; }
            if (String.IsNullOrWhiteSpace(model.Network.GetIP())) { return; }
            if (indoorMonitorListIP.ContainsKey(model.Network.GetIP()))
            { indoorMonitorListIP.Remove(model.Network.GetIP()); }
        }

        /// <summary>
        /// Returns the registered monitor for update or delete, the argument for add, or null after
        /// logging why. A monitor needs a registered flat, IPv4 values for IP, subnet, gateway, DNS
        /// and NTP, and an IP not held by another registered device.
        /// </summary>
        public static IndoorMonitor IsModelValid(IndoorMonitor model, int mode = 0)
        {
            if (model == null)
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Object reference is NULL");
                return null;
            }

            if (String.IsNullOrWhiteSpace(model.GetGUID()))
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Object ID reference is not valid");
                return null;
            }

            IndoorMonitor dbmodel = model;
            bool bKeyExist = indoorMonitorListUUID.ContainsKey(model.GetGUID());
            if (mode >= DataManagement.MODE_UPDATE)
            {
                if (bKeyExist)
                {
                    dbmodel = indoorMonitorListUUID[model.GetGUID()];
                    if (mode == DataManagement.MODE_DELETE) { return dbmodel; }
                }
                else
                {
                    LogManagement.Create(LogType.Error, "Device validation failed!", "Object ID reference do not exist");
                    return null;
                }
            }
            else
            {
                if (bKeyExist)
                {
                    LogManagement.Create(LogType.Error, "Device validation failed!", "Object ID reference already exist");
                    return null;
                }
            }

            if (String.IsNullOrWhiteSpace(model.GetFlatGUID()))
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Location ID reference is not valid");
                return null;
            }
            if (!flatListUUID.ContainsKey(model.GetFlatGUID()))
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Location ID reference do not exist");
                return null;
            }

            if (model.Network == null)
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Missing required network information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.IP))
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Missing valid IP address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.GetSubnet()))
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Missing valid Subnet Mask address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.GetGateway()))
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Missing valid Gateway address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.DNS))
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Missing valid DNS address information");
                return null;
            }
            if (!IsValidIPV4Format(model.Network.NTP))
            {
                LogManagement.Create(LogType.Error, "Device validation failed!", "Missing valid NTP address information");
                return null;
            }

            BaseObj found = DataManagement.GetDeviceFromIP(model.Network.IP);
            if (found != null)
            {
                if (mode == DataManagement.MODE_ADD ||
                    (mode == DataManagement.MODE_UPDATE && found != dbmodel))
                {
                    string tmpString = string.Empty;
                    string type = found.GetType().Name;
                    switch (type)
                    {
                        // For a monitor, the holder is named by its flat, read from flatListUUID
                        // by GUID. A monitor whose flat is not registered gets a fixed explanatory
                        // text instead.
                        case "IndoorMonitor":
                            {
                                IndoorMonitor monitor = found as IndoorMonitor;
                                if (flatListUUID.ContainsKey(monitor.GetFlatGUID()))
                                {
                                    tmpString = flatListUUID[monitor.GetFlatGUID()].ToString();
                                }
                                else
                                {
                                    tmpString = "IndoorMonitor: Database error, IP address assigned to an indoor monitor that has not linked to any location";
                                }
                            }
                            break;
                        case "DoorPanel": tmpString = found.ToString();
                            break;
                        case "AccessController": tmpString = found.ToString();
                            break;
                        default: tmpString = "Unkonwn Device";
                            break;
                    }


                    LogManagement.Create(LogType.Error, "Device validation failed!", String.Format("IP address {0} is already allocated to {1}",
                            model.Network.IP, tmpString));
                    return null;
                }
            }

            return dbmodel;
        }


        /// <summary>
        /// Returns the live value collection of all monitors.
        /// </summary>
        public static ICollection<IndoorMonitor> GetIndoorMonitor() { return indoorMonitorListUUID.Values; }
        public static IndoorMonitor GetIndoorMonitor(String id)
        {
            if (id == null) { return null; }
            if (indoorMonitorListUUID.ContainsKey(id))
            {
                return indoorMonitorListUUID[id];
            }
            return null;
        }
        #endregion


        #region "ADMINISTRATOR FUNCTIONS"
        /// <summary>
        /// Returns the admin stored under ID, or null when ID is null or unknown.
        /// </summary>
        public static UserAdmin GetUserAdmin(String ID)
        {
            if (ID == null) { return null; }
            if (adminList.ContainsKey(ID))
            {
                return adminList[ID];
            }
            return null;
        }

        /// <summary>
        /// Adds an admin without any IsModelValid check. Null input, a null GUID or a GUID already
        /// present return without doing anything. A storage error is logged and not rethrown, and
        /// the dictionary entry is added only after CreateTheObj succeeds.
        /// </summary>
        public static void AddUserAdmin(UserAdmin admin)
        {
            if (admin == null) { return; }
            if (admin.GetGUID() == null) { return; }
            if (adminList.ContainsKey(admin.GetGUID())) { return; }
            try
            {
                admin.CreateTheObj();
                adminList.Add(admin.GetGUID(), admin);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("New Concierge Admin {0} Created", admin.ToString()), "", admin);
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to Create Concierge Admin {0}", admin.ToString()), ex.Message, admin);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true when the registered admin with the same GUID has taken the new values.
        /// Returns false for null input, an unknown GUID, or a storage error, which is logged.
        /// </summary>
        public static Boolean UpdateAdmin(UserAdmin admin)
        {
            if (admin == null) { return false; }
            if (admin.GetGUID() == null) { return false; }
            if (!adminList.ContainsKey(admin.GetGUID())) { return false; }
            UserAdmin dbAdmin = adminList[admin.GetGUID()];
            try
            {
                dbAdmin.UpdateTheObj(admin);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Concierge Admin {0} Updated", dbAdmin.ToString()), "", dbAdmin);
                return true;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to Updated Concierge Admin {0}", dbAdmin.ToString()), ex.Message, dbAdmin);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns true when the admin has been deleted from storage and from the dictionary. The
        /// dictionary entry is removed only after RemoveTheObj succeeds, so the catch block can
        /// still read it for the log line.
        /// </summary>
        public static Boolean RemoveUserAdmin(String ID)
        {
            if (ID == null) { return false; }
            if (!adminList.ContainsKey(ID)) { return false; }
            try
            {
                UserAdmin dbAdmin = adminList[ID];
                dbAdmin.RemoveTheObj();
                adminList.Remove(ID);
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Concierge Admin {0} removed", dbAdmin.ToString()), "", dbAdmin);
                return true;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Fail to Remove Concierge Admin {0}", adminList[ID].ToString()), ex.Message, adminList[ID]);
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Accepts only a config with the same GUID as the loaded one, then passes its values to
        /// the loaded object through UpdateTheObj. False means null input, a different GUID, or a
        /// logged storage error.
        /// </summary>
        public static Boolean UpdateSystemConfig(SystemConfig sysconfig)
        {
            if (sysconfig == null) { return false; }
            if (!sysconfig.GetGUID().Equals(config.GetGUID())) { return false; }
            try
            {
                config.UpdateTheObj(sysconfig);
                LogManagement.Create(LogType.ConciergeProfile, "System Configuration Updated");
                return true;
            }
            catch (Exception ex)
            {
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
                return false;
            }
        }
        #endregion



        /// <summary>
        /// Finds which registered object holds a SIP call ID, searching flats, door panels, groups
        /// and then the concierge account. The first match wins, and null means no holder was
        /// found.
        /// </summary>
        public static BaseObj GetDeviceFromSIP(String SIPCallID)
        {
            if (SIPCallID == null) { return null; }
            if (flatListSIP.ContainsKey(SIPCallID)) { return flatListSIP[SIPCallID]; }
            if (doorPanelListSIP.ContainsKey(SIPCallID)) { return doorPanelListSIP[SIPCallID]; }
            if (messageGroupListSIP.ContainsKey(SIPCallID)) { return messageGroupListSIP[SIPCallID]; }
            if (config.GetConciergeSIPAccount().GetCallID().Equals(SIPCallID)) { return config; }
            return null;
        }

        /// <summary>
        /// Finds which registered device holds an IP, searching monitors, door panels and access
        /// controllers in that order. Null means the IP is free in those indexes.
        /// </summary>
        public static BaseObj GetDeviceFromIP(string IP)
        {
            if (IP == null) { return null; }
            if (indoorMonitorListIP.ContainsKey(IP)) { return indoorMonitorListIP[IP]; }
            if (doorPanelListIP.ContainsKey(IP)) { return doorPanelListIP[IP]; }
            if (accessControlListIP.ContainsKey(IP)) { return accessControlListIP[IP]; }
            return null;
        }

        /// <summary>
        /// True only for text that IPAddress.TryParse reads as an IPv4 address. Null, unparsable
        /// text and IPv6 literals all give false.
        /// </summary>
        public static bool IsValidIPV4Format(string IP)
        {
            if (IP == null) { return false; }
            IPAddress ip;
            bool isIpV4 = IPAddress.TryParse(IP, out ip);
            if (isIpV4)
            {
                AddressFamily addrFamily = ip.AddressFamily;
                if (addrFamily == AddressFamily.InterNetwork)
                {
                    return true;
                }

                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Position of the estate name in the configuration list, or -1 when the name is null or
        /// absent. The match is case-sensitive.
        /// </summary>
        public static int GetEstateIndex(string estate)
        {
            if (estate == null) { return -1; }
            return config.EstateList.IndexOf(estate);
        }

        /// <summary>
        /// Same as GetEstateIndex, for the building list.
        /// </summary>
        public static int GetBuildingIndex(string building)
        {
            if (building == null) { return -1; }
            return config.BuildingList.IndexOf(building);
        }

        /// <summary>
        /// Position of the panel within GetDoorPanel for its estate and building. That list
        /// includes community-area panels and follows dictionary order, so the index can change as
        /// panels are added or removed.
        /// </summary>
        public static int GetDoorpanelIndex(DoorPanel panel)
        {
            if (panel == null) { return -1; }
            return GetDoorPanel(panel.Estate, panel.Building).ToList().IndexOf(panel);
        }

        /// <summary>
        /// Position of the monitor within its flat's monitor list, or -1 when the monitor is null,
        /// has no flat or is not in the list.
        /// </summary>
        public static int GetDeviceIndex(IndoorMonitor device)
        {
            if (device == null) { return -1; }
            if (device.GetFlat() == null) { return -1; }
            return device.GetFlat().GetMonitors().ToList().IndexOf(device);
        }
    }
}
