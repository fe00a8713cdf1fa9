/*
 * Wraps a native folder-picker library that works with a Redemption RDOSession. A PickFolderLib
 * holds one native library handle, created on first use by InitLib and released by DoneLib or
 * Dispose. Each PickFolders call creates a picker, preselects the given folders, shows it modally,
 * copies the chosen folders out through unmanaged buffers and destroys the picker. The PickFolder
 * overloads and the RDOFolder variant convert to and from FolderID around it. The picking methods
 * pass failures to the overridable errLogger and warLogger hooks and return null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using Redemption;

namespace PickFolder4Team
{
	/// <summary>
	/// Identifies a folder by entry and store ID; FolderPath is filled only for folders returned by
	/// the picker.
	/// </summary>
	class FolderID
	{
		public string EntryID;
		public string StoreID;
		public string FolderPath;
		public FolderID( string sEntryID, string sStoreID )
		{
			EntryID		=	sEntryID;
			StoreID		=	sStoreID;
			FolderPath	=	null;
		}
		public FolderID( string sEntryID, string sStoreID, string sFolderPath )
		{
			EntryID		=	sEntryID;
			StoreID		=	sStoreID;
			FolderPath	=	sFolderPath;
		}
	};

	class PickFolderLib : IDisposable
	{
		/// <summary>
		/// The native functions return 0 on success; every caller here treats any other value as a
		/// failure code for the loggers.
		/// </summary>
		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolderLib_Init( ref IntPtr hLib,
													  [MarshalAs(UnmanagedType.LPWStr)] string szwProductCode,
													  [MarshalAs(UnmanagedType.LPWStr)] string szwLangID,
													  [MarshalAs(UnmanagedType.LPWStr)] string szwFileMask,
													  int bLog );

		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolderLib_Init2( ref IntPtr hLib,
													   [MarshalAs(UnmanagedType.LPWStr)] string szwProductCode,
													   [MarshalAs(UnmanagedType.LPWStr)] string szwLangID,
													   [MarshalAs(UnmanagedType.LPWStr)] string szwFileMask,
													   int bLog,
													   [MarshalAs(UnmanagedType.LPWStr)] string szwLogNameExt );

		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolderLib_Done( IntPtr hLib );

		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolder_Create( IntPtr hLib,
													 ref IntPtr phPickFolder,
													 RDOSession oRDOSession,
													 [MarshalAs(UnmanagedType.I4)] EPickFolderFlags nFlags,
													 [MarshalAs(UnmanagedType.LPWStr)] string szEntryID,
													 [MarshalAs(UnmanagedType.LPWStr)] string szStoreID );

		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolder_SetSelFolder( IntPtr hPickFolder,
														   [MarshalAs(UnmanagedType.LPWStr)] string szEntryID,
														   [MarshalAs(UnmanagedType.LPWStr)] string szStoreID );

		[DllImport("PickFolder4Team.dll")]
		private static extern IntPtr PickFolder_DoModal( IntPtr hPickFolder,
														 IntPtr hwndParent );

		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolder_GetSelCount( IntPtr hPickFolder, ref int pcFolders );

		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolder_GetSelFolder2( IntPtr hPickFolder,
															int index,
															IntPtr swEntryID, int cchEntryID,
															IntPtr swStoreID, int cchStoreID,
															IntPtr swFolderPath, int cchFolderPath );

		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolder_Done( IntPtr hPickFolder );

		[DllImport("PickFolder4Team.dll")]
		private static extern int PickFolderNew_DoModal( IntPtr hLib,
														 IntPtr hwndParent,
														 RDOSession oRDOSession,
														 IntPtr swParentEntryID, int cchParentEntryID,
														 IntPtr szParentStoreID, int cchParentStoreID,
														 IntPtr swName, int cchName,
														 ref int nItemType );

		[DllImport("PickFolder4Team.dll")]
		private static extern int ReleaseRDOSession( RDOSession oRDOSession );

		private const string dbgMODULENAME	=	"PickFolderLib";
		private const string DLL_NAME		=	"PickFolder4Team.dll";
		/// <summary>
		/// Settings kept from the constructor and passed to the native init whenever InitLib finds
		/// no handle.
		/// </summary>
		private class InitParams
		{
			public string ProductCode;
			public string LangID;
			public string FileMask;
			public bool UseLog;
			public string LogNameExt;
		};

		InitParams m_ip	  = new InitParams();
		IntPtr	   m_hLib = IntPtr.Zero;

		/// <summary>
		/// Defaults: language EN, the ini file mask shown, logging off and an empty log extension,
		/// so InitLib uses PickFolderLib_Init.
		/// </summary>
		public PickFolderLib( string sProductCode )
			: this( sProductCode, "EN", "*_PickFolder4Team.ini", false, "" )
		{
		}

		public PickFolderLib( string sProductCode, string sLangID, string sFileMask, bool bUseLog, string sLogNameExt )
		{
			m_ip.ProductCode	= sProductCode;
			m_ip.LangID			= sLangID;
			m_ip.FileMask		= sFileMask;
			m_ip.UseLog			= bUseLog;
			m_ip.LogNameExt		= sLogNameExt;
		}

		/// <summary>
		/// Empty hooks for subclasses to log through; warLogger takes the code last, while
		/// errLogger takes it second.
		/// </summary>
		protected virtual void warLogger( string sFrom, string sDesc, int lNum )
		{
		}

		protected virtual void errLogger( string sFrom, int lNum, string sDesc )
		{
		}

		/// <summary>
		/// Returns true at once when a handle exists. A non-empty LogNameExt selects
		/// PickFolderLib_Init2, and logging is passed as -1 or 0. LogNameExt must not be null,
		/// since reading its Length throws; the catch logs that and returns false.
		/// </summary>
		public bool InitLib()
		{
			if( m_hLib != IntPtr.Zero )
				return true;

			try {
				int hr;
				if( m_ip.LogNameExt.Length == 0 )
					hr = PickFolderLib_Init( ref m_hLib, m_ip.ProductCode, m_ip.LangID, m_ip.FileMask, ( m_ip.UseLog ) ? -1 : 0 );
				else
					hr = PickFolderLib_Init2( ref m_hLib, m_ip.ProductCode, m_ip.LangID, m_ip.FileMask, ( m_ip.UseLog ) ? -1 : 0, m_ip.LogNameExt );
				if( hr != 0 ) {
					errLogger( "PickFolderLib.InitLib", hr, "PickFolderLib_Init"  );
					return false;
				}
				return true;
			}
			catch( Exception e ) {
				errLogger( "PickFolderLib.InitLib", 0, e.ToString() );
				return false;
			}
		}

		/// <summary>
		/// The handle is cleared even when the native call reports failure, so a later InitLib
		/// creates a new one.
		/// </summary>
		public void DoneLib()
		{
			if( m_hLib != IntPtr.Zero ) {
				int hr = PickFolderLib_Done( m_hLib );
				if( hr != 0 )
					errLogger( "PickFolderLib.DoneLib", 0, "Assert failed in \"PickFolderLib_Done == 0\"" );
				m_hLib = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			DoneLib();
		}

		/// <summary>
		/// Returns the first folder picked, or null when nothing is picked or anything fails; a
		/// null oFolderID opens the picker with no preselection.
		/// </summary>
		public FolderID PickFolder( RDOSession oSession, FolderID oFolderID, IntPtr hwndParent, EPickFolderFlags nFlags )
		{
			List<FolderID>	lstFolderID	= null;
			List<FolderID>	lstPicked	= null;
			FolderID		oPicked		= null;
			try {
				lstFolderID = new List<FolderID>();
				if( oFolderID != null )
					lstFolderID.Add( oFolderID );
				lstPicked	= PickFolders( oSession, lstFolderID, hwndParent, nFlags );
				if( lstPicked != null &&
					lstPicked.Count > 0 )
						oPicked = lstPicked[0];
						
			}
			catch( Exception e ) {
				errLogger( "PickFolderLib.PickFolder(ID)", 0, e.ToString() );
			}
			return oPicked;
		}

		/// <summary>
		/// Resolves the picked IDs through oSession.GetFolderFromID; a resolution failure is logged
		/// and gives null.
		/// </summary>
		public RDOFolder PickFolder( RDOSession oSession, RDOFolder oFolder, IntPtr hwndParent, EPickFolderFlags nFlags )
		{
			FolderID	oFolderID	= null;
			RDOFolder	oFolderR	= null;
			try {
				if( oFolder != null )
					oFolderID = new FolderID( oFolder.EntryID, oFolder.StoreID );

				oFolderID = PickFolder( oSession, oFolderID, hwndParent, nFlags );

				if( oFolderID != null )
					oFolderR = oSession.GetFolderFromID( oFolderID.EntryID, oFolderID.StoreID, Type.Missing );

			}
			catch( Exception e ) {
				errLogger( "PickFolderLib.PickFolder(RDOFolder)", 0, e.ToString() );
			}
			return oFolderR;
		}

		/// <summary>
		/// Returns null when the library cannot start, the picker cannot be created, the dialog
		/// returns anything but 1, or the count fails. If reading one folder fails, the folders
		/// read before it are returned.
		/// </summary>
		public List<FolderID> PickFolders( RDOSession			oSession,
										   List<FolderID>		lstFolderID,
										   IntPtr				hwndParent,
										   EPickFolderFlags		nFlags )
		{
			IntPtr	hPickFolder	   = IntPtr.Zero;
			int		hr			   = 0;
			IntPtr sw_EntryID	  = IntPtr.Zero;
			// Buffer sizes are in UTF-16 characters; AllocHGlobal takes bytes, hence the factor of
			// 2 below.
			int    cch_EntryID	  = 512;
			IntPtr sw_StoreID	  = IntPtr.Zero;
			int    cch_StoreID	  = 1024;
			IntPtr sw_FolderPath  = IntPtr.Zero;
			int    cch_FolderPath = 4096;
			string	EntryID;
			string	StoreID;
			string	FolderPath;
			int		cFolders	   = 0;
			IntPtr	ret;
			List<FolderID> lstFolders = null;

			try {
				if( !InitLib() )
					return null;

				EntryID	 = null;
				StoreID = null;
				// The first folder becomes the picker's initial folder in PickFolder_Create.
				if( lstFolderID != null &&
					lstFolderID.Count >= 1 ) {
					EntryID = lstFolderID[0].EntryID;
					StoreID = lstFolderID[0].StoreID;
				}

				sw_EntryID	   = Marshal.AllocHGlobal( cch_EntryID * 2 );
				sw_StoreID	   = Marshal.AllocHGlobal( cch_StoreID * 2 );
				sw_FolderPath  = Marshal.AllocHGlobal( cch_FolderPath * 2 );

				hr = PickFolder_Create( m_hLib, ref hPickFolder, oSession, nFlags, EntryID, StoreID );
				if( hr != 0 ) {
					errLogger( "PickFolderLib.PickFolders(ID)", hr, "PickFolder_Create" );
				}
				else {
					// With two or more folders, each one, the first included, is also passed to
					// PickFolder_SetSelFolder from last to first; a failure there is only a
					// warning.
					if( lstFolderID != null &&
						lstFolderID.Count > 1 ) {
						for( int i = lstFolderID.Count - 1; i >= 0; i-- ) {
							EntryID = lstFolderID[i].EntryID;
							StoreID = lstFolderID[i].StoreID;
							hr = PickFolder_SetSelFolder( hPickFolder, EntryID, StoreID );
							if( hr != 0 )
								warLogger( "PickFolderLib.PickFolders(ID)", "PickFolder_SetSelFolder", hr );
						}
					}

					ret	= PickFolder_DoModal( hPickFolder, hwndParent );
					// Only a return of 1 leads to reading the selection.
					if( ret == new IntPtr( 1 ) ) {
						hr = PickFolder_GetSelCount( hPickFolder, ref cFolders );
						if( hr != 0 ) {
							errLogger( "PickFolderLib.PickFolders(ID)", hr, "PickFolder_GetSelCount" );
						}
						else {
							lstFolders = new List<FolderID>();

							for( int i = 0; i < cFolders; i++ ) {
								hr = PickFolder_GetSelFolder2( hPickFolder, i,
															   sw_EntryID, cch_EntryID,
															   sw_StoreID, cch_StoreID,
															   sw_FolderPath, cch_FolderPath );
								if( hr != 0 ) {
									errLogger( "PickFolderLib.PickFolders(ID)", hr, "PickFolder_GetSelFolder" );
									break;
								}

								// Each string is read up to its first null character, and the same
								// buffers are reused for every index.
								EntryID		= Marshal.PtrToStringUni( sw_EntryID );
								StoreID		= Marshal.PtrToStringUni( sw_StoreID );
								FolderPath	= Marshal.PtrToStringUni( sw_FolderPath );

								lstFolders.Add( new FolderID( EntryID, StoreID, FolderPath ) );
							}

							// Clearing the handle keeps the cleanup below from releasing it a
							// second time.
							PickFolder_Done( hPickFolder );
							hPickFolder = IntPtr.Zero;
						}
					}
				}
			}
			catch( Exception e ) {
				errLogger( "PickFolderLib.PickFolders(ID)", 0, e.ToString() );
			}

			// Cleanup runs both after success and after a logged exception; its own exceptions are
			// swallowed so the result is still returned.
			try {
				if( sw_EntryID != IntPtr.Zero )
					Marshal.FreeHGlobal( sw_EntryID );
				if( sw_StoreID != IntPtr.Zero )
					Marshal.FreeHGlobal( sw_StoreID );
				if( sw_FolderPath != IntPtr.Zero )
					Marshal.FreeHGlobal( sw_FolderPath );
				if( hPickFolder != IntPtr.Zero )
					PickFolder_Done( hPickFolder );
			}
			catch {
			}

			return lstFolders;
		}

		/// <summary>
		/// Folders that GetFolderFromID cannot open are logged and skipped, so the list can be
		/// shorter than the selection; null means the picker gave no result. A null or empty
		/// lstFolder opens the picker with no preselection.
		/// </summary>
		public List<RDOFolder> PickFolders(	RDOSession			oSession,
											List<RDOFolder>		lstFolder,
											IntPtr				hwndParent,
											EPickFolderFlags	nFlags )
		{
			List<FolderID>	lstFolderID = null;
			List<FolderID>	lstFolderID2= null;
			RDOFolder		oFolder		= null;
			List<RDOFolder> lstOut		= null;
			try {
				if( !InitLib() )
					return null;

				if( lstFolder != null &&
					lstFolder.Count > 0 ) {
					lstFolderID = new List<FolderID>();
					for( int i = 0; i < lstFolder.Count; i++ )
						lstFolderID.Add( new FolderID( lstFolder[i].EntryID, lstFolder[i].StoreID ) );
				}

				lstFolderID2 = PickFolders( oSession, lstFolderID, hwndParent, nFlags );
				if( lstFolderID2 != null ) {
					lstOut = new List<RDOFolder>();
					for( int i = 0; i < lstFolderID2.Count; i++ ) {
						try {
							oFolder = oSession.GetFolderFromID( lstFolderID2[i].EntryID, lstFolderID2[i].StoreID, Type.Missing );
							lstOut.Add( oFolder );
						}
						catch( Exception e ) {
							errLogger( "PickFolderLib.PickFolders(RDOFolder)", 0, "GetFolderFromID exception: " + e.ToString() );
						}
						oFolder = null;
					}
				}
			}
			catch( Exception e ) {
				errLogger( "PickFolderLib.PickFolders(RDOFolder)", 0, e.ToString() );
			}
			return lstOut;
		}

		/// <summary>
		/// Passes the session to the library's own release function and returns its code.
		/// </summary>
		public int ReleaseRDOSessionCPP( RDOSession oRDOSession )
		{
			return ReleaseRDOSession( oRDOSession );
		}
	}
}
