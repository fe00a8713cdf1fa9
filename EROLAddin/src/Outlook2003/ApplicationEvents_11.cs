/*
 * Declares, as a COM import, Outlook application events with their dispatch IDs; Outlook calls a
 * sink implementing this interface, so each method is an event, not something the add-in invokes.
 * The runtime supplies the method bodies, and the MarshalAs attributes fix how arguments arrive:
 * items as IDispatch, pages and search objects as interface pointers, and NewMailEx's argument as
 * a BSTR.
 */
namespace Outlook2003
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeLibType((short) 0x1000), InterfaceType((short) 2), Guid("0006302C-0000-0000-C000-000000000046")]
    public interface ApplicationEvents_11
    {
        /// <summary>
        /// Cancel goes in and out by reference, so a handler that sets it to true stops the item
        /// being sent.
        /// </summary>
        [DispId(0xf002), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ItemSend([In, MarshalAs(UnmanagedType.IDispatch)] object Item, [In, Out] ref bool Cancel);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xf003)]
        void NewMail();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xf004)]
        void Reminder([In, MarshalAs(UnmanagedType.IDispatch)] object Item);
        [DispId(0xf005), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OptionsPagesAdd([In, MarshalAs(UnmanagedType.Interface)] object Pages);
        [DispId(0xf006), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Startup();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xf007)]
        void Quit();
        [DispId(0xfa6a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AdvancedSearchComplete([In, MarshalAs(UnmanagedType.Interface)] object SearchObject);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xfa6b)]
        void AdvancedSearchStopped([In, MarshalAs(UnmanagedType.Interface)] object SearchObject);
        [DispId(0xfa90), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void MAPILogonComplete();
        /// <summary>
        /// New items arrive as entry IDs in one string rather than as objects.
        /// </summary>
        [DispId(0xfab5), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig, MethodCodeType=MethodCodeType.Runtime)]
        void NewMailEx([In, MarshalAs(UnmanagedType.BStr)] string EntryIDCollection);
    }
}
