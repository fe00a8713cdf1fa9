/*
 * Looks up a native window handle for an Outlook window object by reading its Caption property
 * through reflection and passing it to FindWindow. IsValid reports whether a handle was found.
 */
using System;
using System.Runtime.InteropServices;

namespace EROLAddin.Gui
{
	internal class OutlookWin32Window
	{
		[DllImport("user32", EntryPoint = "FindWindow")]
		public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
		
		private IntPtr hWnd = IntPtr.Zero;
		public OutlookWin32Window(Object windowObject)
		{
			if (windowObject != null)
			{
				// A missing Caption property, a failed invocation or a null caption all end up
				// here and leave the handle at zero.
				try
				{
					String strCaption = windowObject.GetType()
						.InvokeMember("Caption",
						System.Reflection.BindingFlags.GetProperty, null, windowObject, null).ToString();

					hWnd = OutlookWin32Window.FindWindow("rctrl_renwnd32" + new char(), strCaption);
				}
				catch
				{
					hWnd = IntPtr.Zero;
				}
			}
			else
				hWnd = IntPtr.Zero;
		}

		public IntPtr Handle { get { return hWnd; } }

		public bool IsValid() { return !System.IntPtr.Zero.Equals(hWnd); }
	}
}
