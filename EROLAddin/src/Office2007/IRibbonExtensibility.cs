/*
 * Declares the COM dispatch interface through which Office asks an add-in for its ribbon XML,
 * keyed by ribbon ID.
 */
using System;
using System.Runtime.InteropServices;

namespace Office2007
{
  [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("000C0396-0000-0000-C000-000000000046")]
  public interface IRibbonExtensibility
  {
    // Methods
    [DispId(1)]
    string GetCustomUI(string RibbonID);
  }
}
