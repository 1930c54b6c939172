/*
 * Enumerations shared by the messages: subscription kinds and matching producer topics, target
 * consoles, client types, notification options and sub-types, update flags and the kinds of Edge
 * Drive activity. Values are stored and compared as integers, as App_ExecuteSPExternCppSharp does
 * when it checks a subscription Type column against ServiceCommCell_Properties_List (7), so
 * reordering members changes what stored numbers mean.
 */
using System;

namespace ApiMsg
{
    // Where several names share one value, the first declared name is the one ToString() gives;
    // the other names follow all first names.

    public enum SubscriptionType
    {
        /// <summary>
        /// Counting on from 1 gives ServiceCommCell_Properties_List the value 7 and
        /// acShareNotifyMsg the value 10.
        /// </summary>
        JOBS = 1,
        SUBTYPE_ALERT,
        EVENTS,
        SUBTYPE_BLR,
        LIVE_LOGS,
        ACTIVE_DIRECTORY,
        ServiceCommCell_Properties_List,
        SUBTYPE_EDGE_AUDIT,
        MOBILE_APP_REGISTERED,
        acShareNotifyMsg,
        JOB = JOBS,
        ALERT = SUBTYPE_ALERT,
        EVENT = EVENTS,
        BLR = SUBTYPE_BLR,
        LIVELOGS = LIVE_LOGS,
        SERVICE_COMMCELL = ServiceCommCell_Properties_List
    }

    public enum ProducerTopics
    {
        /// <summary>
        /// With INVALID_TOPIC at 0, topics 1 to 8 carry the same numbers as the first eight
        /// SubscriptionType members; for example, CVMQTOPIC_EDGE_AUDIT and SUBTYPE_EDGE_AUDIT are
        /// both 8.
        /// </summary>
        INVALID_TOPIC = 0,
        JOBS,
        CVMQTOPIC_ALERT,
        ACTIVITY_EVENTS,
        CVMQTOPIC_BLR,
        ACTIVITY_LIVELOGS,
        ACTIVEDIRECTORY_NOTIFIER,
        CommServServiceCommCell,
        CVMQTOPIC_EDGE_AUDIT,
        PUSH_NOTIFIER = JOBS,
        ALERT_NOTIFIER = CVMQTOPIC_ALERT,
        EVENT_NOTIFIER = ACTIVITY_EVENTS,
        BLR_NOTIFIER = CVMQTOPIC_BLR,
        LIVELOGS_NOTIFIER = ACTIVITY_LIVELOGS,
        SERVICE_NOTIFIER = CommServServiceCommCell
    }

    public enum NotificationTargetConsoleType
    {
        WebConsole = 1,
        MobileApp = 2,
        /// <summary>
        /// 3 is the bitwise OR of WebConsole (1) and MobileApp (2), though this enum has no [Flags]
        /// attribute.
        /// </summary>
        EveryConsole = 3,
        CONSOLE = WebConsole,
        DESKTOP = WebConsole,
        NOTIFY_TARGET_CV_CONSOLE = WebConsole,
        NEW_COMET = WebConsole,
        MOBILEAPP = MobileApp,
        MOBILE = MobileApp,
        NOTIFY_TARGET_MOBILE_CONSOLE = MobileApp,
        ALL = EveryConsole,
        BOTH = EveryConsole
    }

    public enum DM2ClientType
    {
        REST_API_CLIENT = 1,
        REST_UNAUTHENTICATED_API_CLIENT,
        WEB_APP,
        WINDOWS,
        IOS,
        ANDROID,
        ccClientDM2ConsoleMAC,
        ccClientDM2ConsoleICAP,
        ccClientDM2ConsoleFILEITWEBACCES,
        ccClientDM2ConsoleCURL,
        IPHONE = IOS,
        ccClientDM2ConsoleIOS = IOS,
        ccClientDM2ConsoleANDROID = ANDROID
    }

    public enum NotificationOption
    {
        Single = 1,
        Summary,
        BATCH_ACTIVITY_NOTIFICATION = Summary
    }

    public enum SubscriptionSubType
    {
        EVENTING_STATE_CHANGED_RECOVERY_END = 1,
        SUB_V5_NAV_JOB_HISTORY,
        SUB_V5_REGISTER_WITH_NOTIFER,
        EDGE_ACTIVITY,
        EDGE_AUDIT,
        CVFS_INDEXING
    }

    /// <summary>
    /// With [Flags], setting both bits gives 3, whose ToString is "UPDATE_ALERT, UPDATE_ALERT_MSG".
    /// </summary>
    [Flags]
    public enum UpdateType
    {
        UPDATE_ALERT = 1,
        UPDATE_ALERT_MSG = 2
    }

    public enum EdgeActivityType
    {
        /// <summary>
        /// None (0) is the value of an unset field; the kinds then run from 1 to 23, ending with
        /// ConfigureEdgeDrive.
        /// </summary>
        None = 0,
        CreateFolder,
        CreateFile,
        Rename,
        RenameFolder,
        FileMove,
        FolderMove,
        FileDelete,
        FolderDelete,
        FileDownload,
        FolderDownload,
        FolderShared,
        FileShared,
        FolderUpdateShareSettings,
        FileUpdateShareSettings,
        FolderDeleteShare,
        FileDeleteShare,
        FilePreview,
        PutBackFolderFromTrash,
        PutBackFileFromTrash,
        DeleteFolderFromTrash,
        DeleteFileFromTrash,
        EmptyTrash,
        ConfigureEdgeDrive
    }
}
