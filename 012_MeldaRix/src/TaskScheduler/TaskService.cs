/*
 * Declares the COM interfaces of the Windows Task Scheduler 2.0 API used to connect to the
 * service, list a folder's registered tasks, and build and register a task definition. A connected
 * ITaskService hands out folders and new definitions. A definition exposes triggers, settings and
 * actions. A folder registers the definition under a path. Calls are bound by slot position, so
 * each interface must mirror the native layout slot for slot.
 */
using System.Runtime.InteropServices;
namespace TaskScheduler
{
    // Task Scheduler 2.0 (taskschd.dll) declarations used by TaskSchedulerWrapper. Members are in
    // vtable order; _VtblGapN_M placeholders stand for M slots that are not called.

    public enum _TASK_ACTION_TYPE { TASK_ACTION_EXEC = 0 }
    public enum _TASK_TRIGGER_TYPE2 { TASK_TRIGGER_TIME = 1, TASK_TRIGGER_DAILY = 2, TASK_TRIGGER_WEEKLY = 3 }
    public enum _TASK_CREATION { TASK_CREATE_OR_UPDATE = 6 }
    public enum _TASK_LOGON_TYPE { TASK_LOGON_NONE = 0 }
    public enum _TASK_COMPATIBILITY { TASK_COMPATIBILITY_V2 = 2 }
    public enum _TASK_INSTANCES_POLICY { TASK_INSTANCES_QUEUE = 1 }

    /// <summary>
    /// TypeIdentifier together with the Guid lets the runtime treat this interface as equivalent to
    /// any other declaration that carries the same GUID.
    /// </summary>
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), TypeIdentifier, ComImport]
    public interface ITaskService
    {
        [DispId(1)]
        ITaskFolder GetFolder([In, MarshalAs(UnmanagedType.BStr)] string Path);

        /// <summary>
        /// Reserves the one slot between GetFolder and NewTask. Without it, NewTask and every later
        /// member would call the wrong native method.
        /// </summary>
        void _VtblGap1_1();

        [DispId(3)]
        ITaskDefinition NewTask([In] uint flags);

        /// <summary>
        /// Each optional argument crosses as a VARIANT.
        /// </summary>
        [DispId(4)]
        void Connect([In, Optional, MarshalAs(UnmanagedType.Struct)] object serverName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object user,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object domain, [In, Optional, MarshalAs(UnmanagedType.Struct)] object password);

        /// <summary>
        /// Reports whether Connect has succeeded; GetFolder and NewTask need a connection.
        /// </summary>
        [DispId(5)]
        bool Connected { get; }
    }

    /// <summary>
    /// Coclass interface of CLSID 0F87369F-A4E5-4CFC-BD3E-73E6154572DD.
    /// </summary>
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), TypeIdentifier, ComImport]
    public interface TaskScheduler : ITaskService
    {
    }

    [Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC"), TypeIdentifier, ComImport]
    public interface ITaskFolder
    {
        /// <summary>
        /// Counts here are slots, not members. A property's getter and setter each occupy their own
        /// slot.
        /// </summary>
        void _VtblGap1_7();

        [DispId(8)]
        IRegisteredTaskCollection GetTasks(int flags);

        void _VtblGap2_2();

        /// <summary>
        /// Path crosses as a BSTR, while the user, password and sddl cross as VARIANTs. Flags is a
        /// plain int, so a _TASK_CREATION value has to be cast.
        /// </summary>
        [DispId(11)]
        IRegisteredTask RegisterTaskDefinition([In, MarshalAs(UnmanagedType.BStr)] string Path, [In] ITaskDefinition pDefinition, [In] int flags,
            [In, MarshalAs(UnmanagedType.Struct)] object UserId, [In, MarshalAs(UnmanagedType.Struct)] object password,
            [In] _TASK_LOGON_TYPE LogonType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object sddl);
    }

    [Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6"), TypeIdentifier, ComImport]
    public interface ITaskDefinition
    {
        [DispId(1)]
        IRegistrationInfo RegistrationInfo { get; set; }

        [DispId(2)]
        ITriggerCollection Triggers { get; set; }

        [DispId(7)]
        ITaskSettings Settings { get; set; }

        /// <summary>
        /// Reserves four slots between the Settings accessors and the Actions getter.
        /// </summary>
        void _VtblGap1_4();

        [DispId(13)]
        IActionCollection Actions { get; set; }
    }

    [Guid("8FD4711D-2D02-4C8C-87E3-EFF699DE127E"), TypeIdentifier, ComImport]
    public interface ITaskSettings
    {
        /// <summary>
        /// Six slots come before MultipleInstances; the gaps below keep the later properties on
        /// their native slots.
        /// </summary>
        void _VtblGap1_6();

        [DispId(6)]
        _TASK_INSTANCES_POLICY MultipleInstances { get; set; }

        void _VtblGap2_10();

        [DispId(12)]
        bool RunOnlyIfNetworkAvailable { get; set; }

        void _VtblGap3_2();

        [DispId(14)]
        bool Enabled { get; set; }

        void _VtblGap4_4();

        [DispId(17)]
        _TASK_COMPATIBILITY Compatibility { get; set; }

        [DispId(18)]
        bool Hidden { get; set; }
    }

    [Guid("85DF5081-1B24-4F32-878A-D9D14DF4CB77"), TypeIdentifier, ComImport]
    public interface ITriggerCollection
    {
        void _VtblGap1_3();

        /// <summary>
        /// Returns the base ITrigger. To reach StartBoundary or DaysOfWeek, the result is cast to
        /// ITimeTrigger or IWeeklyTrigger, which performs a QueryInterface for that GUID.
        /// </summary>
        [DispId(2)]
        ITrigger Create([In] _TASK_TRIGGER_TYPE2 Type);
    }

    /// <summary>
    /// Declares no members and serves only as the common type that Create returns.
    /// </summary>
    [Guid("09941815-EA89-4B5B-89E0-2A773801FAC3"), TypeIdentifier, ComImport]
    public interface ITrigger
    {
    }

    [Guid("B45747E0-EBA7-4276-9F29-85C5BB300006"), TypeIdentifier, ComImport]
    public interface ITimeTrigger : ITrigger
    {
        void _VtblGap1_7();

        /// <summary>
        /// Holds the start time as a BSTR in the API's ISO 8601 date-time text.
        /// </summary>
        [DispId(5)]
        string StartBoundary { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        void _VtblGap2_2();

        [DispId(7)]
        bool Enabled { get; set; }
    }

    [Guid("5038FC98-82FF-436D-8728-A512A57C9DC1"), TypeIdentifier, ComImport]
    public interface IWeeklyTrigger : ITrigger
    {
        void _VtblGap1_7();

        [DispId(5)]
        string StartBoundary { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        void _VtblGap2_2();

        [DispId(7)]
        bool Enabled { get; set; }

        /// <summary>
        /// This is a bit mask with one bit per weekday, starting at Sunday = 1. For example, Monday
        /// plus Wednesday is 2 | 8 = 10.
        /// </summary>
        [DispId(25)]
        short DaysOfWeek { get; set; }
    }

    [Guid("BAE54997-48B1-4CBE-9965-D6BE263EBEA4"), TypeIdentifier, ComImport]
    public interface IAction
    {
    }
}
