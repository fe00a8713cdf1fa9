/*
 * Declares the COM dispatch interface Office hands to ribbon callbacks, exposing the control's Id,
 * Context and Tag by fixed dispatch IDs.
 */
using System;
using System.Runtime.InteropServices;

namespace Office2007
{
  [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("000C0395-0000-0000-C000-000000000046")]
  public interface IRibbonControl
  {
    [DispId(1)] string Id { get; }
    [DispId(2)] object Context { get; }
    [DispId(3)] string Tag { get; }
  }
}
