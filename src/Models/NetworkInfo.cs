/*
 * Holds one device's network settings as six strings, serialized to JSON by name. It has a copying
 * constructor and value equality over all six fields.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Web;

namespace Server.Models
{
    public class NetworkInfo
    {
        [JsonProperty]
        public string IP { get; set; }
        [JsonProperty]
        public string Subnet{ get; set; }

        [JsonProperty]
        public string Gateway { get; set; }

        [JsonProperty]
        public string DNS { get; set; }
        [JsonProperty]
        public string NTP { get; set; }
        [JsonProperty]
        public string MAC { get; set; }

        public NetworkInfo() : base() { }
        /// <summary>
        /// Copies all six fields, so the source must not be null. Strings are immutable, so later
        /// changes to either object leave the other unchanged.
        /// </summary>
        public NetworkInfo(NetworkInfo info)
        {
            IP = info.IP;
            Subnet = info.Subnet;
            Gateway = info.Gateway;
            DNS = info.DNS;
            NTP = info.NTP;
            MAC = info.MAC;
        }
        public NetworkInfo(string ip, string subnet, string gateway, string dns, string ntp, string mac)
        {
            this.IP = ip;
            this.Subnet = subnet;
            this.Gateway = gateway;
            this.DNS = dns;
            this.NTP = ntp;
            this.MAC = mac;
        }
        /// <summary>
        /// The Get and Set methods below reach the same six properties, and none of them checks its
        /// value.
        /// </summary>
        public string GetSubnet()
        {
            return this.Subnet;
        }

        public string GetGateway()
        {
            return this.Gateway;
        }

        public string GetDNS()
        {
            return this.DNS;
        }

        public string GetNTP()
        {
            return this.NTP;
        }

        public string GetMAC()
        {
            return this.MAC;
        }

        public string GetIP()
        {
            return this.IP;
        }

        public void SetSubnet(string value)
        {
            this.Subnet = value;
        }

        public void SetGateway(string value)
        {
            this.Gateway = value;
        }

        public void SetDNS(string value)
        {
            this.DNS = value;
        }

        public void SetNTP(string value)
        {
            this.NTP = value;
        }

        public void SetMAC(string value)
        {
            this.MAC = value;
        }

        public void SetIP(string value)
        {
            this.IP = value;
        }
        /// <summary>
        /// Equality compares the six fields joined by line breaks, so a null field equals an empty
        /// one; GetHashCode is not overridden to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null and objects of any other type are never equal.
            if (obj == null)
                return false;
            NetworkInfo o = obj as NetworkInfo;
            if (o == null)
                return false;
            // The comparison is ordinal and case-sensitive, so a MAC written aa:bb and one written
            // AA:BB make the objects unequal.
            StringBuilder sb1 = new StringBuilder(this.IP);
            sb1.Append('\n').Append(this.Subnet);
            sb1.Append('\n').Append(this.Gateway);
            sb1.Append('\n').Append(this.DNS);
            sb1.Append('\n').Append(this.NTP);
            sb1.Append('\n').Append(this.MAC);
            StringBuilder sb2 = new StringBuilder(o.IP);
            sb2.Append('\n').Append(o.Subnet);
            sb2.Append('\n').Append(o.Gateway);
            sb2.Append('\n').Append(o.DNS);
            sb2.Append('\n').Append(o.NTP);
            sb2.Append('\n').Append(o.MAC);
            if (sb1.ToString().Equals(sb2.ToString()))
                return true;
            else
                return false;
        }
    }
}
