using System;
using System.Runtime.InteropServices;

namespace Office2007
{
    /// <summary>
    /// For use within Callback Methods to Force a redraw (Invalidate) of the Ribbon
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI
    {
        // Methods
        [DispId(1)]
        void Invalidate();
        /// <summary>
        /// Redraws one control by its id instead of the whole ribbon, which Invalidate would do.
        /// </summary>
        [DispId(2)]
        void InvalidateControl(string ControlID);
    }
}
