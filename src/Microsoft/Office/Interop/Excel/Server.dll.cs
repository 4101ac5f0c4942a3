/*
 * Declares shared server types. Two embedded COM interfaces expose a few Excel workbook and
 * worksheet members. A help-page direction enum and a documentation-provider contract serve the
 * help pages. Numeric enums name device actions, call groups, device kinds, door states, message
 * status, keys, log categories, access-controller event codes, credential kinds and remote door
 * commands. Nothing here has a body: Excel implements the interfaces through COM, implementing
 * classes supply the provider, and the enums only tie names to numbers.
 */
using System;
using System.Web.UI;
using MySql.Data.MySqlClient;
using System.Timers;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// ComImport with this Guid makes the runtime treat _Workbook as the COM interface with that
    /// IID. TypeIdentifier lets it count as equivalent to the same interface embedded in other
    /// assemblies. With no InterfaceType attribute the interface is dual, so calls bind by vtable
    /// slot, and adding or reordering members can shift which Excel member a call reaches.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("000208DA-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface _Workbook
    {
        /// <summary>
        /// LCIDConversion(3) makes the marshaler append a locale identifier as the fourth unmanaged
        /// argument, after the three VARIANTs. MarshalAs Struct sends each object as a VARIANT, so
        /// an argument may be a boolean, a string or a missing value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.LCIDConversion(3)]
        [System.Runtime.InteropServices.DispId(277)]
        void Close([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object SaveChanges,
        [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Filename,
        [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object RouteWorkbook);

        [System.Runtime.InteropServices.DispId(485)]
        Microsoft.Office.Interop.Excel.Sheets Sheets
        {
            // The getter returns a COM interface pointer wrapped in a runtime callable wrapper,
            // which holds a reference to Excel's object until that wrapper is released.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(485)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Binds like _Workbook but with its own IID, and UsedRange is its only declared member.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("000208D8-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface _Worksheet
    {
        [System.Runtime.InteropServices.DispId(412)]
        Microsoft.Office.Interop.Excel.Range UsedRange
        {
            // LCIDConversion(0) makes the locale identifier the getter's only input argument,
            // ahead of the returned Range pointer.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(412)]
            [System.Runtime.InteropServices.LCIDConversion(0)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
}

namespace Server.Areas.HelpPage
{
    // Summary:
    //     Indicates whether the sample is used for request or response
    public enum SampleDirection
    {
        // Summary:
        //     Sample is used for request.
        Request = 0,
        //
        // Summary:
        //     Sample is used for response.
        Response = 1,
    }
}

namespace Server.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// Implementations answer two separate lookups, one for a member such as a property or method
    /// and one for a whole type, so a type's text and its members' texts come from different calls.
    /// </summary>
    public interface IModelDocumentationProvider
    {
        // Summary:
        //     Gets the documentation based on System.Reflection.MemberInfo.
        //
        // Parameters:
        //   member:
        //     The member the documentation need to be generat.
        //
        // Returns:
        //     Returns the documentation.
        string GetDocumentation(System.Reflection.MemberInfo member);
        //
        // Summary:
        //     Gets the documentation based on System.Type.
        //
        // Parameters:
        //   type:
        //     The type the documentation need to be generat.
        //
        // Returns:
        //     Returns the documentation.
        string GetDocumentation(Type type);
    }
}

namespace Server.Models
{
    /// <summary>
    /// Every enum here sets explicit values, so an integer from storage or a message maps to a name
    /// by number, not by position, and changing a value changes what existing numbers mean. A field
    /// that is never assigned holds 0, which is None here.
    /// </summary>
    public enum ActionFunction
    {
        None = 0,
        Reboot = 1,
        AutoPNow = 2,
        DNDOn = 3,
        DNDOff = 4,
        MakeCall = 5,
        CallEnd = 6,
        Reset = 7,
        Hold = 8,
        UnHold = 9,
        Conference = 10,
        Transfer = 11,
        Enter = 12,
        Back = 13,
    }
    public enum CallGroupType
    {
        Unknown = 0,
        Paging = 1,
        Multicast_Paging = 2,
        Ring_All = 3,
        Disabled = 4,
    }
    public enum DeviceType
    {
        General = 0,
        A3 = 1,
        C3 = 2,
        G9 = 3,
        I2 = 4,
        ICare = 5,
        Android = 6,
        AudioHandset = 7,
        S12 = 8,
    }
    /// <summary>
    /// An unset DoorState is 0, UNKNOW, not OPEN or CLOSE.
    /// </summary>
    public enum DoorState
    {
        UNKNOW = 0,
        OPEN = 1,
        CLOSE = 2,
        LOCK = 3,
        UNLOCK = 4,
    }
    public enum FlatMessageStatus
    {
        NONE = 0,
        SEND = 1,
        SUCCESS = 2,
        ERROR = 3,
    }
    public enum KEYS
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Speaker = 3,
        Forward = 4,
        VolumeUp = 5,
        VolumeDown = 6,
        MSG = 7,
        Up = 8,
        Down = 9,
        Left = 10,
        Right = 11,
        Hook = 12,
        Home = 13,
        Mute = 14,
    }
    /// <summary>
    /// All is 0, so a default LogType means All rather than General.
    /// </summary>
    public enum LogType
    {
        All = 0,
        General = 1,
        AccessControl = 2,
        FobInfo = 3,
        DoorAlarm = 4,
        FireAlarm = 5,
        VoiceCall = 6,
        DoorEntryCall = 7,
        Message = 8,
        Non_General = 9,
        ConciergeProfile = 10,
        Error = 11,
        MissedCall = 12,
    }
    // Summary:
    //     mqtt消息类型
    public enum TEventType
    {
        /// <summary>
        /// Negative codes sit below zero, so a new TEventType field defaults to OK_ValidCard (0),
        /// not NULL (-1). An empty event has to be set to NULL explicitly.
        /// </summary>
        NOALARM = -3,
        DISALARM = -2,
        NULL = -1,

        //  正常信息
        OK_ValidCard = 0,           //  1. 开锁
        /// <summary>
        /// The numbered notes beside members follow their own sequence, not the values:
        /// ERROR_WrongPin = 4 carries note 4 but ERROR_RepeatEntry = 6 carries note 5.
        /// </summary>
        ERROR_InvalidCard = 1,      //  2. 无效卡
        ERROR_NoTimeInfo = 2,
        ERROR_InvalidTimeInfo = 3,
        ERROR_WrongPin = 4,         //  4. 密码错
        ERROR_DoubleCard = 5,
        ERROR_RepeatEntry = 6,      //  5. 重复进
        ERROR_RepeatExit = 7,       //  6. 重复出
        ALARM_DoorNotOpen = 8,      //  门打开后超时，被关上，发生一次
        OTHER_Notice = 9,           //  7. 通知消息
        OK_Exit = 10,               //  8. 外出
        OK_Entry = 11,              //  9. 进入
        OK_OpenWithCardAndPin = 12, //  10. 卡+密码开锁
        OK_OpenWithDoubleCard = 13, //  11. 双卡开锁
        OK_OpenWithPin = 14,        //  12. 超级密码开锁
        OK_NoRestriction = 15,      //  13. 免重卡
        ERROR_InvalidCardEntry = 16,//  14. 无效进入卡
        ERROR_InvalidCardExit = 17,
        ERROR_BlackListEntry = 18,  //  15. 黑名单进入卡
        ERROR_BlackListExit = 19,
        OK_EntryWithCardAndPin = 20,
        OK_ExitWithCardAndPin = 21,
        OK_DoubleEntry = 22,
        OK_DoubleExit = 23,
        OK_PinEntry = 24,
        OK_PinExit = 25,
        OK_EntryWithNoRestriction = 26,
        OK_ExitWithNoRestriction = 27,
        ERROR_EntryNoAllowed = 28,  //  16. 非法进入
        ERROR_ExitNoAllowed = 29,   //  17. 非法出去
        ERROR_AttendanceReCheckin = 30,
        ERROR_ConfirmCardReplacement = 31,
        /// <summary>
        /// Values jump from 31 to 39 and leave other gaps. Casting a gap number such as 35 yields a
        /// TEventType with no name, for which Enum.IsDefined is false and ToString returns "35".
        /// </summary>
        ALARM_ReaderAntiDemolition = 39,
        ALARM_OutputA = 40,
        ALARM_OutputB = 41,
        ALARM_Threatened = 47,
        ALARM_AntiDemolition = 48,
        ALARM_AntiRepatriation = 49,
        ALARM_Panic = 50,
        ALARM_Duress = 51,
        ALARM_Energency = 52,
        ERROR_Hardware = 53,
        ERROR_NoConnection = 54,    //  18. 通讯断开
        ERROR_InvalidSerialNumber = 55,
        ALARM_Door = 56,
        ALARM_OpenTooLong = 57,
        ALARM_DoorNotLock = 58,
        OK_ExitViaPushButton = 59,
        ERROR_MultiCardReadyEntry = 60, //  19. 多卡状态下刷了进入卡
        ERROR_MultiCardReadyExit = 61,  //  20. 多卡状态下刷了退出卡
        ERROR_MultiCardEntry = 62,      //  21. 多卡状态下有效进入
        ERROR_MultiCardExit = 63,       //  22. 多卡状态下刷了退出卡
        ERROR_MultiCardOpen = 64,
        ERROR_MultiCardOpenTimeout = 65,
        ALARM_Fire = 72,
        ALRAM_DoorLockTogether = 73,
        OTHER_ControllerStarted = 75,
        OTHER_InvalidDoor = 76,
        OK_Connected = 86,          //  23. 通讯正常
        ERROR_DoorLocked = 89,
        ERROR_Door1NotClose = 90,
        ERROR_Door2NotClose = 91,
        ERROR_Door3NotClose = 92,
        ERROR_Door4NotClose = 93,
        ALARM_ExitTimeout = 97,
        OK_DoorOpen = 100,
        OK_DoorClose = 101,
    }
}

namespace Server.Models.CloudAccess
{
    public enum AccessType
    {
        /// <summary>
        /// Values skip 7 and 8, so those integers cast to unnamed AccessType values. A default
        /// field is NET_DATA_TYPE_CARD.
        /// </summary>
        NET_DATA_TYPE_CARD = 0,
        NET_DATA_TYPE_ORCode = 1,
        NET_DATA_TYPE_PIN = 2,
        NET_DATA_TYPE_BUTTON = 3,
        NET_DATA_TYPE_PC = 4,
        NET_DATA_TYPE_ALARM = 5,
        NET_DATA_TYPE_CHINA = 6,
        NET_DATA_TYPE_BASE64 = 9,
        NET_DATA_TYPE_Finger = 10,
        NET_DATA_TYPE_VienFinger = 11,
        NET_DATA_TYPE_RFID = 12,
        NET_DATA_TYPE_FACE = 13,
    }

    public enum RemoteAction
    {
        /// <summary>
        /// A default RemoteAction is OPEN_DOOR_A, because that name has the value 0. Door B's four
        /// actions repeat door A's in the same order, offset by four: LOCK_DOOR_A = 2 and
        /// LOCK_DOOR_B = 6. The long-open pair sits apart at 12 and 13.
        /// </summary>
        OPEN_DOOR_A = 0,
        CLOSE_DOOR_A = 1,
        LOCK_DOOR_A = 2,
        UNLOCK_DOOR_A = 3,
        OPEN_DOOR_B = 4,
        CLOSE_DOOR_B = 5,
        LOCK_DOOR_B = 6,
        UNLOCK_DOOR_B = 7,
        OPEN_FIRE_ALARM = 8,
        CLOSE_FIRE_ALARM = 9,
        OPEN_ALARM_OUTPUT = 10,
        CLOSE_ALARM_OUTPUT = 11,
        LONG_OPEN_DOOR_A = 12,
        LONG_OPEN_DOOR_B = 13,
    }
}
