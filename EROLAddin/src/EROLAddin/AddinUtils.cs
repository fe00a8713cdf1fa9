/*
 * Small helpers built on Redemption and Windows Forms. GetCurrentUserName reads the current
 * Outlook user through SafeCurrentUser, returns an empty string on any exception, and calls
 * Cleanup in every case. MAPIUtils creates one shared MAPIUtils object on first use, and its
 * setter releases the old object when another value is assigned. The logger is created only on
 * failure paths and is named after AddinApp.
 */
using System;
using FendeLio;
using FendeLio.Logging;
using Redemption;
using System.Windows.Forms;

namespace EROLAddin
{
	static class AddinUtils
	{
		private static ERLogger log;

		static private void InitLogger()
		{
			if (log == null)
				log = new ERLogger(typeof(AddinApp));
		}

		public static string GetCurrentUserName()
		{
			string username;
			SafeCurrentUser su = null;
			try
			{
				su = new SafeCurrentUserClass();
				username = su.Name;
			}
			catch (Exception)
			{
				InitLogger();
				log.Warn("Exception while getting current Outlook username (Redemption.SafeCurrentUser). Returning empty string...");
				username = String.Empty;
			}
			finally
			{
				try
				{
					if (su != null)
						su.Cleanup();
				}
				catch { }
			}

			return username;
		}

		static MAPIUtilsClass mapiUtils = null;
		public static MAPIUtilsClass MAPIUtils
		{
			get
			{
				// If creation throws, null is returned and the next access tries again.
				if (mapiUtils == null)
				{
					try { mapiUtils = new MAPIUtilsClass(); }
					catch (Exception e)
					{
						InitLogger();
						log.Warn("Unable to create MAPIUtils object...", e);

						mapiUtils = null;
					}
				}
				return mapiUtils;
			}
			set
			{
				// Assigning null releases the current object, so the next get creates a new one.
				if (mapiUtils != value)
				{
					ERUtils.ReleaseCOM(mapiUtils);

					mapiUtils = value;
				}
			}
		}

		public static void SendKeys(string keys)
		{
			System.Windows.Forms.SendKeys.Send(keys);
		}
	}
}
