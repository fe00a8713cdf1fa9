/*
 * Wraps the Skype4COM client object. It creates the COM object, hooks its attachment and
 * online-status events, and raises AttachStatusChanged and OnlineStatusChanged with values read
 * back from the object. Attach asks for an attach without waiting. With AutoAttach on, the event
 * handler attaches again whenever the status is not success. Most queries catch and log COM
 * exceptions and return false, Unknown or -1. Dispose unhooks the events and releases the COM
 * object, and after that the same queries return those values.
 */
using System;
using System.Runtime.InteropServices;
using SKYPE4COMLib;
using FendeLio;


namespace ERService
{
	//
	//	SkypeAPI
	//

	internal class SkypeAPI: IDisposable
	{
		#region Skype API interface

		public delegate void AttachStatusChangedHandler(TAttachmentStatus nStatus);
		public event AttachStatusChangedHandler AttachStatusChanged;

		public delegate void OnlineStatusChangedHandler(TOnlineStatus nStatus);
		public event OnlineStatusChangedHandler OnlineStatusChanged;
		#endregion


		//
		//	Private members
		//
		#region Private members

		private const string dbgMODULENAME	= "SkypeAPI";		// Used in log warnings, errors, ...

		private SkypeClass						m_SkypeAPI					= null;
		private bool							m_bAutoAttach				= true;

		/// <summary>
		/// The handlers are kept in fields so that Done can remove the same delegate instances.
		/// </summary>
		private _ISkypeEvents_AttachmentStatusEventHandler	m_delegateAttachmentStatus	= null;
		private _ISkypeEvents_OnlineStatusEventHandler		m_delegateOnlineStatus		= null;

		#endregion Private members


		#region Constructor & Destructor

		public SkypeAPI()
			: this(true)
		{
		}

		public SkypeAPI(bool bAutoAttach)
			: this(bAutoAttach, 3000)
		{
		}

		/// <summary>
		/// Creates the Skype4COM object and hooks its events; attaches at once when asked to.
		/// nTimeout (ms) is not used: Attach never waits.
		/// </summary>
		public SkypeAPI(bool bAutoAttach, int nTimeout)
		{
			m_SkypeAPI = new SkypeClass();
			m_bAutoAttach = bAutoAttach;

			m_delegateAttachmentStatus = new _ISkypeEvents_AttachmentStatusEventHandler(SkypeAPI_AttachmentStatus);
			m_delegateOnlineStatus = new _ISkypeEvents_OnlineStatusEventHandler(SkypeAPI_OnlineStatus);
			((_ISkypeEvents_Event)m_SkypeAPI).AttachmentStatus += m_delegateAttachmentStatus;
			((_ISkypeEvents_Event)m_SkypeAPI).OnlineStatus += m_delegateOnlineStatus;

			if( m_bAutoAttach )
				Attach();
		}

		#endregion Constructor & Destructor

		#region Public methods

		//
		//	Init & Destruct
		//
		#region Public methods - Init & Destruct

		//
		//	Destructor
		//
		public void Dispose()
		{
			Done();
		}

		/// <summary>
		/// Each step checks for null and then nulls its field, so a second Dispose does nothing. If
		/// any step throws, the fields are dropped without further unhooking and a garbage
		/// collection is forced.
		/// </summary>
		private void Done()
		{
			try
			{
				//
				//	Unhook events
				//
				if( m_delegateAttachmentStatus != null )
				{
					if( m_SkypeAPI != null )
						((_ISkypeEvents_Event)m_SkypeAPI).AttachmentStatus -= m_delegateAttachmentStatus;

					m_delegateAttachmentStatus		  = null;
				}

				if( m_delegateOnlineStatus != null )
				{
					if( m_SkypeAPI != null )
						((_ISkypeEvents_Event)m_SkypeAPI).OnlineStatus -= m_delegateOnlineStatus;

					m_delegateOnlineStatus = null;
				}

				//
				//	Release OLE object
				//
				if( m_SkypeAPI != null )
				{
					Marshal.ReleaseComObject( m_SkypeAPI );
					m_SkypeAPI = null;
				}
			}
			catch( Exception e )
			{
				Globals.logError( "SkypeAPI.Done", e );

				//
				//	Just in case...
				//
				m_delegateAttachmentStatus	= null;
				m_delegateOnlineStatus		= null;
				m_SkypeAPI					= null;

				GC.Collect();
			}

		}
		#endregion Public methods - Init & Destruct

		#region Public methods - Skype API access methods

		public bool IsSkypeRunning()
		{
			bool b = false;

			try
			{
				// Returns false when the client query throws, which includes every call after
				// Dispose.
				b = m_SkypeAPI.Client.IsRunning;
			}
			catch( Exception e )
			{
				Globals.logError( "SkypeAPI.IsSkypeRunning", e );
			}

			return b;
		}

		public bool RunSkype()
		{
			bool bOK;
			try
			{
				// Starts the client only when it is not running. True means no exception was
				// raised, not that the client is up yet.
				if( !m_SkypeAPI.Client.IsRunning )
					m_SkypeAPI.Client.Start( false, false );

				bOK = true;
			}
			catch( Exception e )
			{
				Globals.logError( "SkypeAPI.RunSkype", e );
				bOK = false;
			}

			return bOK;
		}


		public bool AutoAttach
		{
			get	{ return m_bAutoAttach; }
			set
			{
				if( m_bAutoAttach != value )
				{
					// Only a change from false to true attaches. Turning it off leaves an existing
					// attachment in place.
					m_bAutoAttach = value;

					if( m_bAutoAttach )
						this.Attach();
				}
			}
		}

		public bool IsAttached()
		{
			return IsAttached(true);
		}

		/// <summary>
		/// Success counts as attached. Pending authorization and not-available count only when
		/// bForce is false, so IsAttached() on a pending client returns false.
		/// </summary>
		public bool IsAttached(bool bForce)
		{
			TAttachmentStatus	nSt = this.AttachStatus;

			switch( nSt )
			{
			case TAttachmentStatus.apiAttachUnknown:
				return false;

			case TAttachmentStatus.apiAttachSuccess:
				return true;

			case TAttachmentStatus.apiAttachPendingAuthorization:
			case TAttachmentStatus.apiAttachNotAvailable:
				return (bForce ? false : true);

			case TAttachmentStatus.apiAttachRefused:
				return false;

			default:
				return false;
			}
		}


		public void Attach()
		{
			bool bWait = false;
			TAttachmentStatus	nSt = this.AttachStatus;

			try
			{
				// bWait is false, so the call returns without waiting, and the status read next
				// can still be pending.
				m_SkypeAPI.Attach( 5, bWait );
			}
			catch( Exception e )
			{
				// A failure is logged only if Skype was not already reported as unavailable before
				// the call.
				if( nSt != TAttachmentStatus.apiAttachNotAvailable )
					Globals.logError( "SkypeAPI.Attach", e );
			}
		}


		public TAttachmentStatus AttachStatus
		{
			get
			{
				// Unknown is also the result when the object is gone or the query throws.
				TAttachmentStatus	nRes = TAttachmentStatus.apiAttachUnknown;


				if( m_SkypeAPI == null )
					Globals.logAssert( false, "SkypeAPI.AttachStatus(Get)", "m_SkypeAPI != null" );
				else
				{
					try
					{
						nRes = m_SkypeAPI.AttachmentStatus;
					}
					catch( Exception e )
					{
						Globals.logError( "SkypeAPI.AttachStatus(Get)", e );
					}
				}


				return nRes;
			}
		}



		public SkypeAPIAuthorization Authorization
		{
			get
			{
				return AttachStatus2Authorization( AttachStatus );
			}
		}

		public static SkypeAPIAuthorization AttachStatus2Authorization( TAttachmentStatus nStatus )
		{
			switch( nStatus )
			{
			case TAttachmentStatus.apiAttachSuccess:
				return SkypeAPIAuthorization.Granted;
			case TAttachmentStatus.apiAttachPendingAuthorization:
				return SkypeAPIAuthorization.Pending;
			case TAttachmentStatus.apiAttachRefused:
				return SkypeAPIAuthorization.Refused;
			default:
				return SkypeAPIAuthorization.Unknown;
			}
		}

		/// <summary>
		/// The event argument is not used. Listeners receive the status read again after any
		/// re-attach.
		/// </summary>
		private void  SkypeAPI_AttachmentStatus( TAttachmentStatus nStatus_ )
		{
			//	Re-attaching to Skype API Manually
			//
			//	If the AttachmentStatus of the client remains at 3 for any reason,
			//	a forced call to Attach has to be made even when the network
			//	connection has been restored.

			if( AutoAttach && !IsAttached() )
				Attach();

			if( AttachStatusChanged != null )
				AttachStatusChanged( AttachStatus );
		}


		#endregion Public methods - Skype API access methods
		#endregion Public methods

		#region Private methods

		private void SkypeAPI_OnlineStatus(User pUser, TOnlineStatus nStatus)
		{
			OnOnlineStatusChanged();
		}

		protected virtual void  OnOnlineStatusChanged()
		{
			if( OnlineStatusChanged != null )
				OnlineStatusChanged( OnlineStatus );
		}

		public TOnlineStatus OnlineStatus
		{
			get
			{
				// -1 lies outside the enum and is returned when no status can be read.
				if( m_SkypeAPI == null )
					return (TOnlineStatus)(-1);


				// Reading this property can start an attach. Because Attach does not wait, a
				// status still pending or unknown at this point yields -1.
				if( !IsAttached() )
					Attach();


				switch( AttachStatus )
				{
				case TAttachmentStatus.apiAttachSuccess:
					return m_SkypeAPI.CurrentUser.OnlineStatus;

				case TAttachmentStatus.apiAttachNotAvailable:
					return TOnlineStatus.olsOffline;

				default:
					return (TOnlineStatus)(-1);
				}
			}
		}

		#endregion Private methods

	}
}
