/*
 * Turns a TEventType into a short English label. OK_ValidCard and OK_Entry share the label Access
 * Granted.
 */
using System.Web;

namespace Server.Models
{
    public static class TEventTypeParse
    {
        public static string Get(TEventType type)
        {
            switch (type)
            {
                case TEventType.NOALARM: return "No Alarm Information";
                case TEventType.DISALARM: return "Alarm Dismiss";
                case TEventType.NULL: return "No Information";
                case TEventType.ERROR_InvalidCard: return "Unknown Fob";
                case TEventType.OK_ValidCard: return "Access Granted";
                case TEventType.ERROR_InvalidTimeInfo: return "Time Not Allowed";
                case TEventType.OK_Entry: return "Access Granted";
                case TEventType.ALARM_Door: return "Power Cut";
                case TEventType.ALARM_OpenTooLong: return "Open Too Long";
                case TEventType.ERROR_DoorLocked: return "Door Locked";
                case TEventType.OK_ExitViaPushButton: return "Push Button Exit";
            }
            // A member not listed returns its identifier. An undefined numeric value returns its
            // digits, such as "42".
            return type.ToString();
        }
    }
}
