/*
 * Converts the server's configuration between the in-memory data store and a line-based text
 * format of "Key = value" entries. Export walks the global system config, every flat with its SIP
 * account and monitors, and every door panel, and writes each as a block of key lines ended by a
 * blank line. Import first validates the whole file and stops with an error report if any line is
 * malformed. Only then does it optionally delete all flats and door panels and replay the lines in
 * groups, which SetGlobal, SetLocation and SetDoorPanel turn into models and push to clients
 * through ClientManagement. Those helpers append problems to the shared sb buffer, whose text
 * becomes LastErrorReport when the import ends.
 */
using Server.Controllers;
using Server.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Server.Management
{
    public static class BackupManagement
    {
        /// <summary>
        /// Last Import/Export Error Report 
        /// </summary>
        public static string LastErrorReport;

        /// <summary>
        /// Error buffer shared by Import and the Set helpers; Import clears it at the start, so a
        /// report covers a single import.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Builds the text that Import reads back: a global block, then one block per flat and one
        /// per door panel. A flat without a SIP account gets only its Concierge.Location line,
        /// which matches Import's rule that monitor lines must follow a SIP line.
        /// </summary>
        public static string Export()
        {
            StringBuilder sbAll = new StringBuilder();
            sbAll.Append("Concierge.Global = \r\n");
            sbAll.Append("Concierge.Global.Estate = ");
            // ConvertList joins the names with commas, so estates A and B give
            // "Concierge.Global.Estate = A,B".
            sbAll.Append(ConvertList(DataManagement.SYSTEMCONFIG.EstateList));
            sbAll.Append("\r\n");
            sbAll.Append("Concierge.Global.Building = ");
            sbAll.Append(ConvertList(DataManagement.SYSTEMCONFIG.BuildingList));
            sbAll.Append("\r\n");
            sbAll.Append("Concierge.Global.Floor = ");
            sbAll.Append(ConvertList(DataManagement.SYSTEMCONFIG.FloorList));
            sbAll.Append("\r\n");

            sbAll.Append("Concierge.Global.SIPServerIP = " + DataManagement.SYSTEMCONFIG.SIPServerIP);
            sbAll.Append("\r\n");

            // Call ID and password, the two fields that Import's field count for this key
            // requires.
            sbAll.Append(string.Format("Concierge.Global.SIPAccount = {0},{1}",
                DataManagement.SYSTEMCONFIG.ConciergeSIPAccount.SipCallID, DataManagement.SYSTEMCONFIG.ConciergeSIPAccount.SipPassword));
            sbAll.Append("\r\n");
            sbAll.Append("\r\n");

            foreach (var flat in DataManagement.GetFlat().Values)
            {
                sbAll.Append(string.Format("Concierge.Location = {0},{1},{2},{3}\r\n",
                    flat.Estate, flat.Building, flat.Floor, flat.Name));

                var flatsip = flat.SipAccount;
                // A flat with no SIP account also gets no monitor lines.
                if (flatsip == null)
                    continue;

                sbAll.Append(string.Format("Concierge.Location.SIP = {0},{1},{2}\r\n",
                    flatsip.SipCallID, flatsip.SipPassword, flatsip.SipServerIP1));

                var monitor = flat.GetMonitors();
                foreach (var m in monitor)
                {
                    // Five fields in the order type, IP, user, password, MAC, which SetLocation
                    // reads as indexes 0 to 4; the enum name written here is what SetLocation
                    // matches the type against.
                    sbAll.Append(string.Format("Concierge.Location.Monitor = {0},{1},{2},{3},{4}\r\n",
                        m.type.ToString(), m.Network.IP, m.ConfigUsername, m.ConfigPassword, m.Network.MAC));
                }
                sbAll.Append("\r\n");
            }

            foreach (var dp in DataManagement.GetDoorPanel().Values)
            {
                sbAll.Append(string.Format("Concierge.DoorPanel = {0},{1},{2},{3}\r\n",
                    dp.Estate, dp.Building, dp.DeviceName, dp.type.ToString()));

                sbAll.Append(string.Format("Concierge.DoorPanel.Network = {0},{1}\r\n",
                    dp.Network.IP, dp.Network.MAC));

                sbAll.Append(string.Format("Concierge.DoorPanel.SIP = {0},{1},{2}\r\n",
                    dp.SipAccount.SipCallID, dp.SipAccount.SipPassword, dp.SipAccount.SipServerIP1));

                // The fourth field is empty when no IP camera is used, but the line still has four
                // fields, as Import requires.
                sbAll.Append(string.Format("Concierge.DoorPanel.Config = {0},{1},{2},{3}\r\n",
                    dp.ConfigUsername, dp.ConfigPassword, dp.UseIPCamera, dp.UseIPCamera ? dp.IPCameraAddress : ""));
                sbAll.Append("\r\n");
            }
            return sbAll.ToString();
        }

        /// <summary>
        /// Loads a file in Export's format. With remove true, all door panels and flats are deleted
        /// and the global lists are replaced. With false, the imported entries are added to what
        /// exists. A missing file returns at once and leaves LastErrorReport as it was.
        /// </summary>
        public static void Import(string file, bool remove)
        {
            if (!File.Exists(file))
                return;

            sb.Clear();
            List<string> allLines = new List<string>();
            // Encoding.Default reads the file in the platform's default encoding.
            using (StreamReader sr = new StreamReader(@file, Encoding.Default))
            {
                var line = sr.ReadLine();
                int lineindex = 0;
                while (line != null)
                {
                    // Counted before blank and comment lines are skipped, so the number in an
                    // error message is the file's 1-based line number.
                    lineindex++;
                    if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
                    {
                        line = sr.ReadLine();
                        continue;
                    }
                        

                    // Only a '#' in the first column marks a comment; an indented '#' line goes on
                    // to parsing.
                    if (line[0] == '#')
                    {
                        line = sr.ReadLine();
                        continue;
                    }
                        

                    // A line without '=' gives null and is reported.
                    var ss = GetKeyValue(line);
                    if (ss == null)
                    {
                        //无效的行
                        sb.Append(string.Format("Error in Line {0}: {1}\r\n\r\n",
                            lineindex, line));
                    }
                    else
                    {
                        string key = ss[0];
                        // Checks the number of comma fields for each key. Keys not listed here,
                        // such as the estate, building, floor and server address lines, pass
                        // unchecked. These counts are what let the Set helpers index the split
                        // fields directly.
                        switch (key)
                        {
                            case "concierge.global.sipaccount":
                            case "concierge.doorpanel.network":
                                if (ss[1].Split(',').Length != 2)
                                    sb.Append(string.Format("Error in Line {0}: {1}\r\n\r\n",
                                        lineindex, line));
                                break;
                            case "concierge.doorpanel.sip":
                            case "concierge.location.sip":
                                if (ss[1].Split(',').Length != 3)
                                    sb.Append(string.Format("Error in Line {0}: {1}\r\n\r\n",
                                        lineindex, line));
                                break;
                            case "concierge.doorpanel":
                            case "concierge.doorpanel.config":
                            case "concierge.location":
                                bool useIPCamera;
                                // The door panel's camera flag must be true or false.
                                if (ss[1].Split(',').Length != 4 || (key == "concierge.doorpanel.config" && !bool.TryParse(ss[1].Split(',')[2].Trim(), out useIPCamera)))
                                    sb.Append(string.Format("Error in Line {0}: {1}\r\n\r\n",
                                        lineindex, line));
                                break;
                            case "concierge.location.monitor":
                                if (ss[1].Split(',').Length != 5)
                                    sb.Append(string.Format("Error in Line {0}: {1}\r\n\r\n",
                                        lineindex, line));
                                break;
                        }
                    }

                    // Bad lines are kept too, but they are never replayed, because any error stops
                    // the import below.
                    allLines.Add(line);
                    line = sr.ReadLine();
                }
                sr.Close();
            }

            // Any validation error aborts before anything is deleted or added, so a faulty file
            // leaves the data as it was.
            if (sb.Length > 0)
            {
                LastErrorReport = sb.ToString();
                return;
            }

            LastErrorReport = null;
            //如果要求移除全部数据
            if (remove)
            {
                // Takes the first entry again on each pass and ends only when GetDoorPanel reports
                // no entries, so each RemoveModel call must take the item out of that collection.
                // Door panels are removed before flats.
                while (DataManagement.GetDoorPanel().Count > 0)
                {
                    var item = DataManagement.GetDoorPanel().First().Value;
                    //删除数据
                    DataManagement.RemoveModel(item);
                    //通知所有客户端有新数据
                    ClientManagement.NotifyMsgDelete(item, null); //发送给其他终端
                }
                while (DataManagement.GetFlat().Count > 0)
                {
                    var item = DataManagement.GetFlat().First().Value;
                    //删除数据
                    DataManagement.RemoveModel(item);
                    //通知所有客户端有新数据
                    ClientManagement.NotifyMsgDelete(item, null); //发送给其他终端
                }       
            }
            ///循环处理
            for (int i = 0; i < allLines.Count; i++)
            {
                // Walks the lines by index; each group case below moves i forward past the lines
                // it consumes.
                var ss = GetKeyValue(allLines[i]);
                // After validation every kept line parses, so this branch is not reached.
                if (ss == null)
                {
                    continue;
                }
                    

                string key = ss[0];
                // Only the three group headers start processing. Other keys met outside a group
                // are skipped, for example a Concierge.Global.Estate line with no Concierge.Global
                // line before it.
                switch (key)
                {
                    case "concierge.global"://全局变量部分
                        {
                            var globals = new List<string[]>();
                            // Collects the global lines that follow the header. On the first other
                            // key, i is stepped back one so that the outer loop's i++ lands on
                            // that line. Example: header at 0, estate at 1, floor at 2, location
                            // at 3. i moves to 3, the default case sets it to 2, and the outer
                            // loop advances to 3 and handles the location.
                            for (; i < allLines.Count; )
                            {
                                bool bIsOK = false;
                                var tt = GetKeyValue(allLines[i]);
                                key = tt[0];
                                switch (key)
                                {
                                    case "concierge.global": i++; break;//第一行
                                    case "concierge.global.estate"://小区
                                    case "concierge.global.building"://楼宇
                                    case "concierge.global.floor"://楼层
                                    case "concierge.global.sipserverip"://SIP Server
                                    case "concierge.global.sipaccount":// SIP 账号
                                        globals.Add(tt);
                                        i++;
                                        break;
                                    default: i--; bIsOK = true; break;
                                }
                                if (bIsOK)
                                    break;
                            }
                            // remove is passed on so that each list key replaces the stored list
                            // instead of extending it.
                            SetGlobal(globals, remove);
                        }
                        break;
                    case "concierge.doorpanel"://设置门口机
                        {
                            var dps = new List<string[]>();
                            dps.Add(ss);
                            // Skips the header, which is already added, and gathers the network,
                            // SIP and config lines that follow it; the step back at the default
                            // case works as in the global block.
                            i++;
                            for (; i < allLines.Count; )
                            {
                                bool bIsOK = false;
                                var tt = GetKeyValue(allLines[i]);
                                key = tt[0];
                                switch (key)
                                {
                                    case "concierge.doorpanel.network":
                                    case "concierge.doorpanel.sip":
                                    case "concierge.doorpanel.config":
                                        dps.Add(tt);
                                        i++;
                                        break;
                                    default: i--; bIsOK = true; break;
                                }
                                if (bIsOK)
                                    break;
                            }
                            SetDoorPanel(dps);
                        }
                        break;
                    case "concierge.location"://小区
                        {
                            var location = new List<string[]>();
                            location.Add(ss);
                            // Gathers the SIP and monitor lines of this flat; the next
                            // Concierge.Location line ends the group and starts a new flat.
                            i++;
                            for (; i < allLines.Count; )
                            {
                                bool bIsOK = false;
                                var tt = GetKeyValue(allLines[i]);
                                key = tt[0];
                                switch (key)
                                {
                                    case "concierge.location.sip":
                                    case "concierge.location.monitor":
                                        location.Add(tt);
                                        i++;
                                        break;
                                    default: i--; bIsOK = true; break;
                                }
                                if (bIsOK)
                                    break;
                            }
                            SetLocation(location);
                        }
                        break;
                }
            }


            // sb now holds only errors from the Set helpers, because validation errors returned
            // earlier. Such an error skips just its own group, while the other groups have already
            // been saved.
            if (sb.Length <= 0)
            {
                LastErrorReport = "Data Import was successful!";
                return;
            }

            LastErrorReport = sb.ToString();
        }

        /// <summary>
        /// Applies the collected global lines to the system config in order, then saves it once and
        /// notifies clients, even when no line changed anything.
        /// </summary>
        private static void SetGlobal(List<string[]> values, bool remove)
        {
            foreach (var item in values)
            {
                var key = item[0];
                switch (key)
                {
                    case "concierge.global.estate"://小区
                        // With remove the list is emptied first, so the file's list replaces the
                        // stored one; otherwise the entries are added to it. Blank entries are
                        // skipped: "A, ,B" adds A and B.
                        if (remove)
                            DataManagement.SYSTEMCONFIG.EstateList.Clear();
                        var ests = item[1].Split(',');
                        foreach (var est in ests)
                        {
                            if (string.IsNullOrEmpty(est) || string.IsNullOrWhiteSpace(est))
                                continue;
                            DataManagement.SYSTEMCONFIG.AddEstate(est.Trim());
                        }
                        break;
                    case "concierge.global.building"://楼宇
                        if (remove)
                            DataManagement.SYSTEMCONFIG.BuildingList.Clear();
                        var buildings = item[1].Split(',');
                        foreach (var build in buildings)
                        {
                            if (string.IsNullOrEmpty(build) || string.IsNullOrWhiteSpace(build))
                                continue;
                            DataManagement.SYSTEMCONFIG.AddBuilding(build.Trim());
                        }
                        break;
                    case "concierge.global.floor"://楼层
                        if (remove)
                            DataManagement.SYSTEMCONFIG.FloorList.Clear();
                        var floors = item[1].Split(',');
                        foreach (var floor in floors)
                        {
                            if (string.IsNullOrEmpty(floor) || string.IsNullOrWhiteSpace(floor))
                                continue;
                            DataManagement.SYSTEMCONFIG.AddFloor(floor.Trim());
                        }
                        break;
                    case "concierge.global.sipserverip"://SIP Server
                        // A blank value leaves the stored server address unchanged; continue moves
                        // on to the next collected line.
                        if (string.IsNullOrEmpty(item[1]) || string.IsNullOrWhiteSpace(item[1]))
                            continue;
                        DataManagement.SYSTEMCONFIG.SIPServerIP = item[1].Trim();
                        // The concierge account's server address is set to match the global one.
                        DataManagement.SYSTEMCONFIG.ConciergeSIPAccount.SipServerIP = 
                            DataManagement.SYSTEMCONFIG.SIPServerIP;
                        break;
                    case "concierge.global.sipaccount":// SIP 账号
                        var sip = item[1].Split(',');
                        //sip[0]=账号 sip[1]=密码
                        DataManagement.SYSTEMCONFIG.ConciergeSIPAccount.SipCallID = sip[0].Trim();
                        // The call ID also serves as the user name.
                        DataManagement.SYSTEMCONFIG.ConciergeSIPAccount.SipUserName = sip[0].Trim();
                        DataManagement.SYSTEMCONFIG.ConciergeSIPAccount.SipPassword = sip[1].Trim();
                        break;
                }
            }

            //保存更新
            DataManagement.SYSTEMCONFIG.UpdateTheObj();
            ClientManagement.NotifyMsgInsert(DataManagement.SYSTEMCONFIG, null);
        }

        /// <summary>
        /// Builds one flat from a Concierge.Location group, together with its monitors. Nothing is
        /// added to the store until the whole group has been read, so an error return leaves
        /// nothing of this group saved.
        /// </summary>
        private static void SetLocation(List<string[]> values)
        {
            Flat flat = BaseObj.NewInstance<Flat>();
            List<IndoorMonitor> monitors = new List<IndoorMonitor>();
            foreach (var v in values)
            {
                var key = v[0];
                switch (key)
                {
                    case "concierge.location":
                        {
                            var a = v[1].Split(',');
                            flat.SetEstate(a[0].Trim());
                            flat.SetBuilding(a[1].Trim());
                            flat.SetFloor(a[2].Trim());
                            flat.SetName(a[3].Trim());
                        }
                        break;
                    case "concierge.location.sip":
                        {
                            var a = v[1].Split(',');
                            // Constructed from the concierge account; the ID, user name, password
                            // and first server address are then set from the line's three fields.
                            var sipAcc = new SIPAccountInfo(DataManagement.SYSTEMCONFIG.ConciergeSIPAccount);
                            sipAcc.SipCallID = a[0].Trim();
                            sipAcc.SipUserName = a[0].Trim();
                            sipAcc.SipPassword = a[1].Trim();
                            sipAcc.SipServerIP1 = a[2].Trim();
                            flat.SetSIPAccount(sipAcc);
                        }
                        break;
                    case "concierge.location.monitor":
                        // Monitors take the flat's SIP account, so a monitor line before the SIP
                        // line rejects the whole flat, and the group's lines are echoed into the
                        // report.
                        if (flat.SipAccount == null)
                        {
                            sb.Append("#Error: Concierge.Location.Monitor must come after Concierge.Location.SIP\r\n");
                            foreach (var tt in values)
                            {
                                sb.AppendFormat("{0} = {1}", tt[0], tt[1]);
                                sb.Append("\r\n");
                            }
                            sb.Append("\r\n");
                            return;
                        }
                        var b = v[1].Split(',');
                        var monitor = BaseObj.NewInstance<IndoorMonitor>();
                        key = b[0].Trim();
                        // Matching is exact and case-sensitive on the trimmed name, so "g9" is
                        // rejected.
                        switch (key)
                        {
                            case "General": monitor.type = DeviceType.General; break;
                            case "G9": monitor.type = DeviceType.G9; break;
                            case "I2": monitor.type = DeviceType.I2; break;
                            case "ICare": monitor.type = DeviceType.ICare; break;
                            case "Android": monitor.type = DeviceType.Android; break;
                            case "AudioHandset": monitor.type = DeviceType.AudioHandset; break;
                            case "A3": monitor.type = DeviceType.A3; break;
                            case "C3": monitor.type = DeviceType.C3; break;
                            default:
                                sb.Append("#Error: Concierge.Location.Monitor Type is not valid\r\n" +
                                    "Valid Value: G9, I2, ICare, Android, AudioHandset, A3, C3, General\r\n");
                                foreach (var tt in values)
                                {
                                    sb.AppendFormat("{0} = {1}", tt[0], tt[1]);
                                    sb.Append("\r\n");
                                }
                                sb.Append("\r\n");
                                return;
                        }

                        // Fields are read by index: 0 type, 1 IP, 2 user, 3 password, 4 MAC.
                        monitor.ConfigUsername = b[2].Trim();
                        monitor.ConfigPassword = b[3].Trim();
                        // Built from the concierge network; IP and MAC are then set from this
                        // line.
                        var net = new NetworkInfo(DataManagement.SYSTEMCONFIG.ConciergeNetwork);
                        net.IP = b[1].Trim();
                        net.MAC = b[4].Trim();
                        monitor.Network = net;
                        // All monitors of the flat share the same SIP account object and are
                        // linked to the flat by its UUID.
                        monitor.SipAccount = flat.SipAccount;
                        monitor.DeviceName = "Intercome Device";
                        monitor.Timeout = 120;
                        monitor.FlatGUID = flat.UUID;

                        monitors.Add(monitor);
                        break;
                }
            }

            // The flat is added and announced before its monitors.
            DataManagement.AddModel(flat);
            //通知所有客户端有新数据
            ClientManagement.NotifyMsgInsert(flat, null); //发送给其他终端
            //添加
            foreach (var monitor in monitors)
            {

                DataManagement.AddModel(monitor);
                //通知所有客户端有新数据
                ClientManagement.NotifyMsgInsert(monitor, null); //发送给其他终端
            }
        }

        /// <summary>
        /// Builds one door panel from a Concierge.DoorPanel group. It first requires network, SIP
        /// and config lines, then checks the model type, and adds the panel only when both checks
        /// pass. Each failure writes the group's lines into sb and returns without saving.
        /// </summary>
        private static void SetDoorPanel(List<string[]> values)
        {
            // Counts matching lines, not distinct keys.
            int found = 0;
            foreach (var v in values)
            {
                switch (v[0])
                {
                    case "concierge.doorpanel.network": found++; break;
                    case "concierge.doorpanel.sip": found++; break;
                    case "concierge.doorpanel.config": found++; break;
                }
            }
            if(found < 3)
            {
                sb.Append("#Error: Door Panel missing Required Fields\r\n" + 
                    "Required Fileds: Concierge.DoorPanel.Network, Concierge.DoorPanel.SIP, Concierge.DoorPanel.Config\r\n");
                foreach (var v in values)
                {
                    sb.AppendFormat("{0} = {1}", v[0], v[1]);
                    sb.Append("\r\n");
                }
                sb.Append("\r\n");
                return;
            }

            DoorPanel dp = BaseObj.NewInstance<DoorPanel>();
            foreach (var v in values)
            {
                switch (v[0])
                {
                    case "concierge.doorpanel":
                        var a = v[1].Split(',');
                        // Only A3 or C3 is accepted for a panel, matched exactly and with case
                        // after trimming.
                        if (!a[3].Trim().Equals("A3") && !a[3].Trim().Equals("C3"))
                        {
                            sb.Append("#Error: Only 'A3' or 'C3' is allowed for the Door Panel\r\n");
                            foreach (var tt in values)
                            {
                                sb.AppendFormat("{0} = {1}", tt[0], tt[1]);
                                sb.Append("\r\n");
                            }
                            sb.Append("\r\n");
                            return;
                        }
                        dp.SetEstate(a[0].Trim());
                        dp.SetBuilding(a[1].Trim());
                        dp.DeviceName = a[2].Trim();
                        if (a[3].Trim().Equals("A3"))
                            dp.type = DeviceType.A3;
                        else if (a[3].Trim().Equals("C3"))
                            dp.type = DeviceType.C3;
                        break;
                    case "concierge.doorpanel.network":
                        var b = v[1].Split(',');
                        // Built from the concierge network; IP and MAC are then set from this
                        // line.
                        NetworkInfo net = new NetworkInfo(DataManagement.SYSTEMCONFIG.ConciergeNetwork);
                        net.IP = b[0].Trim();
                        net.MAC = b[1].Trim();
                        dp.Network = net;
                        break;
                    case "concierge.doorpanel.sip":
                        var c = v[1].Split(',');
                        // Constructed from the concierge account, then filled from the line: the
                        // call ID, also used as the user name, then the password and the first
                        // server address.
                        SIPAccountInfo sipAcc = new SIPAccountInfo(DataManagement.SYSTEMCONFIG.ConciergeSIPAccount);
                        sipAcc.SipCallID = c[0].Trim();
                        sipAcc.SipUserName = c[0].Trim();
                        sipAcc.SipPassword = c[1].Trim();
                        sipAcc.SipServerIP1 = c[2].Trim();
                        dp.SipAccount = sipAcc;
                        break;
                    case "concierge.doorpanel.config":
                        var d = v[1].Split(',');
                        dp.ConfigUsername = d[0].Trim();
                        dp.ConfigPassword = d[1].Trim();
                        // bool.Parse cannot fail here, because Import's first pass checked this
                        // field with TryParse.
                        dp.SetUseIPCamera(bool.Parse(d[2].Trim()));
                        //门口机有两个摄像头，分开配置
                        if (dp.UseIPCamera)
                            dp.SetRTSPAddress(d[3].Trim());

                        switch (dp.type)
                        {
                            case DeviceType.A3:
                            case DeviceType.C3:
                                dp.SetBuiltInRTSPAddress(string.Format("rtsp://{0}:{1}@{2}:8554/ch01",
                                    Uri.EscapeDataString(dp.ConfigUsername ?? ""), Uri.EscapeDataString(dp.ConfigPassword ?? ""), dp.Network.IP));
                                break;
                        }
                        break;
                }
            }
            // These fixed timeouts are set on every imported panel, whatever the file says.
            dp.Timeout = 120;
            dp.UnlockTimeout = 5;
            DataManagement.AddModel(dp);
            //通知所有客户端有新数据
            ClientManagement.NotifyMsgInsert(dp, null); //发送给其他终端
        }

        /// <summary>
        /// Joins the items with commas and returns an empty string for a null or empty list. A
        /// comma is added only once the builder holds text, so ["", "B"] gives "B".
        /// </summary>
        private static string ConvertList(ICollection<string> list)
        {
            StringBuilder sb = new StringBuilder();
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    if (sb.Length <= 0)
                    {
                        sb.Append(item);
                    }
                    else
                    {
                        sb.Append("," + item);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits at the first '=' only, so values may themselves contain '='. The key is trimmed
        /// and lowercased, which makes key matching case-insensitive: "Concierge.Global.Floor"
        /// becomes "concierge.global.floor". Returns null when the line has no '='.
        /// </summary>
        private static string[] GetKeyValue(string line)
        {
            var ss = line.Split(new char[] { '=' }, 2);
            if (ss.Length != 2)
                return null;
            ss[0] = ss[0].Trim().ToLower();
            ss[1] = ss[1].Trim();
            return ss;
        }
    }

}
