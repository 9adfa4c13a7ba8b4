/*
 * Declares the Task Scheduler COM interfaces used to build and inspect scheduled tasks: actions,
 * triggers, repetition patterns, registration info and registered tasks. Each is marked ComImport
 * with a fixed Guid and TypeIdentifier, so the runtime binds it to the native interface and treats
 * it as equivalent to any other declaration with the same Guid. The _VtblGap methods reserve
 * vtable slots between the declared members so each member is reached at its native position; the
 * last number in each name is the slot count. Properties pass strings as BStr and interfaces as
 * COM interface pointers.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace TaskScheduler
{
    [DefaultMember("Item"), Guid("02820E19-7B98-4ED2-B2E8-FDCCCEFF619B"), TypeIdentifier]
    [ComImport]
    public interface IActionCollection : IEnumerable
    {
        /// <summary>
        /// Reserves five slots ahead of Create so Create is reached at its native index; it is not
        /// meant to be called.
        /// </summary>
        void _VtblGap1_5();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IAction Create([In] _TASK_ACTION_TYPE Type);
    }

    [Guid("126C5CD8-B288-41D5-8DBF-E491446ADC5C"), TypeIdentifier]
    [ComImport]
    public interface IDailyTrigger : ITrigger
    {
        void _VtblGap1_3();

        [DispId(3)]
        IRepetitionPattern Repetition
        {
            [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }

        void _VtblGap2_2();

        [DispId(5)]
        string StartBoundary
        {
            [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        void _VtblGap3_2();

        [DispId(7)]
        bool Enabled
        {
            [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }

    [TypeIdentifier, Guid("4C3D624D-FD6B-49A3-B9B7-09CB3CD3F047"), ComImport]
    public interface IExecAction : IAction
    {
        void _VtblGap1_3();

        [DispId(10)]
        string Path
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(11)]
        string Arguments
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    /// <summary>
    /// DefaultMember Path matches the DispId 0 given to Path, the identifier COM uses for an
    /// object's default value.
    /// </summary>
    [Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E"), DefaultMember("Path"), ComImport, TypeIdentifier]
    public interface IRegisteredTask
    {
        [DispId(1)]
        string Name
        {
            [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(0)]
        string Path
        {
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        void _VtblGap1_1();

        [DispId(3)]
        bool Enabled
        {
            [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        void _VtblGap2_3();

        [DispId(8)]
        DateTime LastRunTime
        {
            [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        void _VtblGap3_2();

        [DispId(12)]
        DateTime NextRunTime
        {
            [DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(13)]
        ITaskDefinition Definition
        {
            [DispId(13), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52"), DefaultMember("Item"), TypeIdentifier, ComImport]
    public interface IRegisteredTaskCollection : IEnumerable
    {
        [DispId(0x60020000)]
        int Count
        {
            [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        void _VtblGap1_1();

        /// <summary>
        /// DispId -4 is the standard COM new-enumerator identifier, and the custom marshaler wraps
        /// the native IEnumVARIANT as an IEnumerator so the collection works with foreach.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [Guid("416D8B73-CB41-4EA1-805C-9BE9A5AC4A74"), TypeIdentifier, ComImport]
    public interface IRegistrationInfo
    {
        [DispId(1)]
        string Description
        {
            [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        string Author
        {
            [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [TypeIdentifier, Guid("7FB9ACF1-26BE-400E-85B5-294B9C75DFD6"), ComImport]
    public interface IRepetitionPattern
    {
        [DispId(1)]
        string Interval
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
