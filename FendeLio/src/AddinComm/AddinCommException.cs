using System;
using System.Runtime.Remoting;
using FendeLio.Logging;

namespace FendeLio.AddinComm
{
	/// <summary>
	/// Gets thrown when port (directory) is busy.
	/// </summary>
	class PortIsBusyException : ERException
	{
		/// <summary>
		/// Kept separately so handlers can read the port name without parsing the message.
		/// </summary>
		public readonly string		Portname;

		/// <summary>
		/// The message embeds the port name in quotes, e.g. "Port ("p1") is busy)".
		/// </summary>
		public PortIsBusyException(string portname, Exception innerException)
			: base(string.Format("Port (\"{0}\") is busy)", portname), innerException)
		{
			Portname	=	portname;
		}
	}

	/// <summary>
	/// Indicates that the server has rejected connection.
	/// 
	/// Normally happens if we didn't give him our name in addition
	/// (server then thinks it's a garbage query).
	/// 
	/// Also may happen if server doesn't accept our version.
	/// </summary>
	class ServerRejectsRequestsException : RemotingException
	{
		/// <summary>
		/// Derives from RemotingException so existing remoting catch blocks also catch it.
		/// </summary>
		public ServerRejectsRequestsException(string message)
			: base(message)
		{}
	}

	/// <summary>
	/// Raised if trying to execute command of a mode.
	/// </summary>
	class ExecCmdModeException : RemotingException
	{
		public readonly AddinCommCmds Cmds;

		public ExecCmdModeException(string message, AddinCommCmdsBase cmds)
			: base(message)
		{
			// The cast yields null when cmds is not an AddinCommCmds, so Cmds may be null.
			this.Cmds = cmds as AddinCommCmds;
		}
	}

	/// <summary>
	/// Indicates that our peer doesn't know about us.
	/// 
	/// Normally happens after some of the objects have been reset and timed out.
	/// We should then reconnect.
	/// </summary>
	public class PeerDoesntKnowAboutUsException : RemotingException
	{
		/// <summary>
		/// Callers are expected to catch this and reconnect rather than treat it as fatal.
		/// </summary>
		public PeerDoesntKnowAboutUsException(string message) : base(message)
		{}
	}
}
