using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using log4net;
using log4net.Config;

namespace FendeLio.Logging
{
	/// <summary>
	/// ERLogger.
	/// Provides logging of different levels (via log4net), logs messages which need to be passed to user 
	/// to local file to simplify support
	/// </summary>
	public class ERLogger: ILog, log4net.Core.ILoggerWrapper
	{
		/// <summary> Message box asking question kinds for Question() method </summary>
		public enum QuestionType
		{
			YES_NO = 0,
			YES_NO_CANCEL,
			OK_CANCEL,
			YesNo = YES_NO
		};
		/// <summary> Answer kinds for Question() method </summary>
		public enum Answer
		{
			YES	= 0,
			NO,
			CANCEL,
			Yes = YES
		}

		private static bool		initialized = false;	// Static class initialization flag
		private static bool		log4netInit = false;

		private ILog			log = null;
		private System.Type		loggedObjectType;

		/// <summary>
		/// Default logging level to use in methods like Log(), LogFormat() etc 
		/// </summary>
		public LogLevel			DefaultLogLevel;

		private static string	m_sErrFilename = null;			// Filename for error logging. Is used as flag set
		private static string	m_sAssemblyFileVersion = null;	// File version string of assembly containing this class
		private StreamWriter	m_fErr = null;					// Stream for writing errors to

		/// <summary>
		/// Basic constructor
		/// </summary>
		/// <param name="type">Type of object logging is performed from</param>
		public ERLogger(System.Type type)
		: this(type, LogLevel.DEBUG)
		{}

		/// <summary>
		/// Basic constructor
		/// </summary>
		/// <param name="type">Type of object logging is performed from</param>
		/// <param name="defaultLogLevel">Default log level to use in Log() method by default</param>
		public ERLogger(System.Type type, LogLevel defaultLogLevel)
		{
			// Before InitializeLoggingSubsystem has run, the instance keeps default field values
			// and never gets a log4net logger, so only the error file and message boxes can act.
			if(initialized)
			{
				DefaultLogLevel		= defaultLogLevel;
				loggedObjectType	= type;
				if(IsLog4NetEnabled)
				{
					log	= LogManager.GetLogger(type);
				}
			}
		}

		/// <summary>
		/// General initilization
		/// </summary>
		/// <param name="ownerAssembly">Assembly whose config is going to be used to initialize logging core</param>
		public static void InitializeLoggingSubsystem(System.Reflection.Assembly ownerAssembly)
		{
			// Configuration runs at most once per process; later calls with any assembly only set
			// the initialized flag.
			if(!log4netInit && ownerAssembly != null)
			{
				try
				{
					// The config file is looked up next to the assembly's code base, e.g.
					// "C:\x\Core.dll" gives "C:\x\Core.dll.config".
					string filename = ERUtils.FileUri2Filename(ownerAssembly.CodeBase);

					FileInfo fi = new FileInfo(filename + ".config");
					XmlConfigurator.Configure(fi);

					// The error file lives in the user's roaming application data, named after the
					// assembly, e.g. Core.dll gives "Core.err". A non-empty value here is what
					// enables error-file output in Log and LogFormatEx.
					m_sErrFilename = System.IO.Path.Combine(
												System.IO.Path.Combine(
													Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
													@"braveBex\EmailResponder"),
												System.IO.Path.GetFileNameWithoutExtension(ownerAssembly.Location) + ".err");
					// The version prefix is resolved only once; a failed or missing lookup leaves
					// an empty string so later lines still get a prefix.
					if(m_sAssemblyFileVersion == null)
					{
						try
						{
							m_sAssemblyFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(ownerAssembly.Location).FileVersion;
						}
						catch(System.Exception)
						{
							// just ignore - not a very important deal
						}
						if(m_sAssemblyFileVersion == null)
						{
							m_sAssemblyFileVersion = "";
						}
					}
				}
				catch(System.Exception e)
				{
					// On failure the exception escapes before initialized is set, so loggers
					// created afterwards stay inert until a later call succeeds.
					log4netInit = false;
					throw new LoggingInitException("log4net", e);
				}

				log4netInit = true;
			}
			// Reached also when ownerAssembly is null: loggers then get their level and type but
			// no log4net logger.
			initialized = true;
		}

		/// <summary>
		/// Returns True if log4net logging is enabled
		/// </summary>
		public static bool IsLog4NetEnabled
		{
			get { return log4netInit; }
		}

		/// <summary>
		/// Returns True if logging buses are enabled (and thus by default logging is possible)
		/// </summary>
		public static bool IsEnabled
		{
			// Both flags are needed; log4netInit alone can be true only after initialized is also
			// set.
			get { return initialized && IsLog4NetEnabled; }
		}

		private static System.Windows.Forms.MessageBoxIcon LogLevel2MsgBoxIcon(LogLevel level)
		{
			switch(level)
			{
			// DEBUG and INFO share the information icon, and any level outside the five gets it
			// too.
			case LogLevel.DEBUG:	return System.Windows.Forms.MessageBoxIcon.Information;
			case LogLevel.INFO:		return System.Windows.Forms.MessageBoxIcon.Information;
			case LogLevel.WARN:		return System.Windows.Forms.MessageBoxIcon.Warning;
			case LogLevel.ERROR:	return System.Windows.Forms.MessageBoxIcon.Exclamation;
			case LogLevel.FATAL:	return System.Windows.Forms.MessageBoxIcon.Error;
			}
			return System.Windows.Forms.MessageBoxIcon.Information;
		}

		private static System.Windows.Forms.MessageBoxButtons QuestionType2MsgBoxButtons(QuestionType type)
		{
			switch(type)
			{
			case QuestionType.YES_NO:		return System.Windows.Forms.MessageBoxButtons.YesNo;
			case QuestionType.YES_NO_CANCEL:return System.Windows.Forms.MessageBoxButtons.YesNoCancel;
			case QuestionType.OK_CANCEL:	return System.Windows.Forms.MessageBoxButtons.OKCancel;
			}
			// An unknown question type falls back to a single OK button.
			return System.Windows.Forms.MessageBoxButtons.OK;
		}

		private static Answer DialogResult2Answer(System.Windows.Forms.DialogResult result)
		{
			switch(result)
			{
			// OK counts as YES so OK_CANCEL questions can be read with the same yes/no logic; any
			// result other than the listed ones, such as closing the box, is treated as CANCEL.
			case System.Windows.Forms.DialogResult.OK:
			case System.Windows.Forms.DialogResult.Yes:
				return Answer.YES;
			case System.Windows.Forms.DialogResult.No:
				return Answer.NO;
			case System.Windows.Forms.DialogResult.Cancel:
				return Answer.CANCEL;
			}
			return Answer.CANCEL;
		}

		private static string LogLevel2MsgBoxCaption(LogLevel level)
		{
			string caption;
			switch(level)
			{
			case LogLevel.DEBUG:	caption = "Debugging message";		break;
			case LogLevel.INFO:		caption = "Information";			break;
			case LogLevel.WARN:		caption = "Warning";				break;
			case LogLevel.ERROR:	caption = "Problem";				break;
			case LogLevel.FATAL:	caption = "Critical problem";	break;
			default:				caption = "Message of unknown severity";	break;
			}
			// The caption always starts with the application name, e.g. "<AppName> - Warning".
			return String.Format("{0} - {1}", ERUtils.AppName, caption);
		}

		/// <summary>
		/// Wrapper function for inform user with proper icons and header depending on type
		/// </summary>
		/// <param name="level">Message level</param>
		/// <param name="message">Message text</param>
		public static bool InformUser(LogLevel level, string message)
		{
			return InformUserEx(level, false, message);
		}

		/// <summary>
		/// Informs user via message box for errors, or for any level when forced.
		/// </summary>
		/// <param name="level">Message level</param>
		/// <param name="bForce">If true no matter what log level, user will be informed</param>
		/// <param name="message">Message text</param>
		public static bool InformUserEx(LogLevel level, bool bForce, string message)
		{
			bool informUser = false;
			// Without force, only ERROR and FATAL reach the user; lower levels return false and
			// show nothing.
			switch(level)
			{
			case LogLevel.ERROR:
			case LogLevel.FATAL:
				informUser = true;
				break;
			default:
				informUser = false;
				break;
			}
			if(informUser || bForce)
			{
				MessageBox.Show(message,
								LogLevel2MsgBoxCaption(level),
								MessageBoxButtons.OK,
								LogLevel2MsgBoxIcon(level),
								MessageBoxDefaultButton.Button1);
				// The return value tells callers whether a modal box was actually shown.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Informs user with a formatted message.
		/// </summary>
		public static bool InformUser(LogLevel level, string format, params object[] args)
		{
			return InformUser(level, String.Format(format, args));
		}

		/// <summary>
		/// Informs user via message box about problem
		/// </summary>
		/// <param name="message">Message text</param>
		public static bool InformUser(string message)
		{
			return InformUser(LogLevel.ERROR, message);
		}

		/// <summary>
		/// Shows exception (reason and all related stacked internal exceptions). 
		/// If reason is not empty, it comes as the first explanation line.
		/// </summary>
		public static void ShowException(string reason, System.Exception e)
		{
			// The full exception text, including inner exceptions and stack, goes into the box
			// after a blank line.
			MessageBox.Show(
					String.Format("{0}\n\n", String.IsNullOrEmpty(reason) ? "Exception occured..." : reason) +
					e.ToString() + "\n",
					LogLevel2MsgBoxCaption(LogLevel.FATAL),
					MessageBoxButtons.OK,
					LogLevel2MsgBoxIcon(LogLevel.FATAL),
					MessageBoxDefaultButton.Button1);
		}


		/// <summary>
		/// Calls ShowException() with reason set to empty.
		/// </summary>
		public static void ShowException(System.Exception e)
		{
			ShowException(null, e);
		}

		/// <summary>
		/// Logs current stacktrace
		/// </summary>
		public void LogStacktrace()
		{
			// Debug is an empty method in this class, so this call currently produces no output.
			this.Debug((new System.Diagnostics.StackTrace(true)).ToString());
		}

		/// <summary>
		/// Along with informing user outside, logs the message itself.
		/// Passed message object's ToString() method is implicitly called.
		/// </summary>
		/// <param name="message">Message to be logged</param>
		public void Log(object message, Exception exception)
		{
			this.Log(this.DefaultLogLevel, message, exception);
		}

		/// <summary>
		/// Along with informing user outside, logs the message itself.
		/// Passed message object's ToString() method is implicitly called.
		/// </summary>
		/// <param name="level">Message level</param>
		/// <param name="message">Message to be logged</param>
		public void Log(LogLevel level, object message, Exception exception)
		{
			// log is null when the logger was built before initialization, so this guard is needed
			// even when log4net is enabled.
			if(IsLog4NetEnabled && log != null)
			{
				switch(level)
				{
				case LogLevel.DEBUG:
							if(exception == null)
								log.Debug(message);
							else
								log.Debug(message, exception);
							break;
				case LogLevel.INFO:
							if(exception == null)
								log.Info(message);
							else
								log.Info(message, exception);
							break;
				case LogLevel.WARN:	
							if(exception == null)
								log.Warn(message);
							else
								log.Warn(message, exception);
							break;
				case LogLevel.ERROR:
							if(exception == null)
								log.Error(message);
							else
								log.Error(message, exception);
							break;
				case LogLevel.FATAL:
							if(exception == null)
								log.Fatal(message);
							else
								log.Fatal(message, exception);
							break;
				}
			}
			// Only WARN and above go to the per-user file, and only once an error filename was set
			// during initialization.
			if(level >= LogLevel.WARN && !string.IsNullOrEmpty(m_sErrFilename))
			{
				// The exception text is appended on a new indented line after the message.
				this.Log2Err(message.ToString() + (exception != null ? ("\n\t" + exception.ToString()) : ""), level);
			}
			// message is dereferenced here and above, so a null message throws. The user only sees
			// ERROR and FATAL messages.
			InformUser(level, message.ToString());
		}

		/// <summary>
		/// Along with informing user outside, logs the message itself.
		/// </summary>
		/// <param name="format">Format string with substitutions</param>
		/// <param name="args">Arguments to substitute in format</param>
		public void LogFormat(IFormatProvider provider, string format, params object [] args)
		{
			this.LogFormat(this.DefaultLogLevel, provider, format, args);
		}

		/// <summary>
		/// Along with informing user outside, logs the message itself.
		/// </summary>
		public void LogFormat(LogLevel level, IFormatProvider provider, string format, params object [] args)
		{
			// Auto leaves the decision to the level: a box appears only for ERROR and FATAL.
			this.LogFormatEx(LogInformUser.Auto, level, provider, format, args);
		}

		/// <summary>
		/// Along with informing user outside, logs the message itself.
		/// </summary>
		public void LogFormatEx(LogInformUser nInformUser, LogLevel level, IFormatProvider provider, string format, params object [] args)
		{
			if(IsLog4NetEnabled && log != null)
			{
				switch(level)
				{
				case LogLevel.DEBUG:
					// With null args the format string is logged verbatim, so braces in it are not
					// treated as placeholders.
					if(args == null)
						log.Debug(format);
					else if(provider == null)
						log.DebugFormat(format, args);
					else
						log.DebugFormat(provider, format, args);
					break;
				case LogLevel.INFO:
					if(args == null)
						log.Info(format);
					else if(provider == null)
						log.InfoFormat(format, args);
					else
						log.InfoFormat(provider, format, args);
					break;
				case LogLevel.WARN:
					if(args == null)
						log.Warn(format);
					else if(provider == null)
						log.WarnFormat(format, args);
					else
						log.WarnFormat(provider, format, args);
					break;
				case LogLevel.ERROR:
					if(args == null)
						log.Error(format);
					else if(provider == null)
						log.ErrorFormat(format, args);
					else
						log.ErrorFormat(provider, format, args);
					break;
				case LogLevel.FATAL:
					if(args == null)
						log.Fatal(format);
					else if(provider == null)
						log.FatalFormat(format, args);
					else
						log.FatalFormat(provider, format, args);
					break;
				}
			}
			if(level >= LogLevel.WARN && !string.IsNullOrEmpty(m_sErrFilename))
			{
				string msg = "";
				// The file text mirrors the log4net branch: verbatim when args is null, otherwise
				// formatted with the provider when one is given.
				if(args == null)
					msg = format.ToString();
				else if(provider == null)
					msg = string.Format(format, args);
				else
					msg = string.Format(provider, format, args);
				this.Log2Err(msg, level);
			}
			// No suppresses the box entirely; Yes forces it for any level; Auto shows it only for
			// ERROR and FATAL.
			if(nInformUser != LogInformUser.No)
			{
				InformUserEx(level, nInformUser == LogInformUser.Yes, args == null ? format : String.Format(format, args));
			}
		}

		/// <summary>
		/// Returns True if Debug output should be produced.
		/// </summary>
		public bool IsDebugEnabled
		{
			get
			{
				// Short-circuit order matters: log is only read after IsEnabled is true.
				return IsEnabled && log != null && log.IsDebugEnabled;
			}
		}
		/// <summary>
		/// Returns True if Info output should be produced.
		/// </summary>
		public bool IsInfoEnabled
		{
			get
			{
				return IsEnabled && log != null && log.IsInfoEnabled;
			}
		}
		/// <summary>
		/// Returns True if Warn output should be produced.
		/// </summary>
		public bool IsWarnEnabled
		{
			get
			{
				return IsEnabled && log != null && log.IsWarnEnabled;
			}
		}
		/// <summary>
		/// Returns True if Error output should be produced.
		/// </summary>
		public bool IsErrorEnabled
		{
			get
			{
				return IsEnabled && log != null && log.IsErrorEnabled;
			}
		}
		/// <summary>
		/// Returns True if Fatal output should be produced.
		/// </summary>
		public bool IsFatalEnabled
		{
			get
			{
				return IsEnabled && log != null && log.IsFatalEnabled;
			}
		}
		/// <summary>
		/// Returns the underlying <see cref="log4net.Core.ILogger"/> implementation.
		/// </summary>
		public log4net.Core.ILogger Logger
		{
			get
			{
				// Returns null rather than throwing when log4net was never configured.
				return (!IsLog4NetEnabled || this.log == null) ? null : this.log.Logger;
			}
		}

		/// <summary>
		/// Calls to this method are removed by the compiler unless DEBUG is defined, including
		/// evaluation of their arguments.
		/// </summary>
		[Conditional("DEBUG")]
		private void _Debug(object message, Exception exception)
		{
			Log(LogLevel.DEBUG, message, exception);
		}
		[Conditional("DEBUG")]
		private void _DebugFormat(IFormatProvider provider, string format, params object [] args)
		{
			LogFormat(LogLevel.DEBUG, provider, format, args);
		}

		// ILog implementation
		/// <summary>
		/// Debug messages are ignored.
		/// </summary>
		public void Debug(object message)		{}

		/// <summary>
		/// Debug messages are ignored.
		/// </summary>
		public void Debug(object message, Exception exception){}

		/// <summary>
		/// Debug messages are ignored.
		/// </summary>
		/// <param name="provider">An <see cref="IFormatProvider"/> that supplies culture-specific formatting information.</param>
		/// <param name="format">A feature common format string</param>
		/// <param name="args">An object array containing zero or more objects to format</param>
		public void DebugFormat(IFormatProvider provider, string format, params object [] args)
		{}

		/// <summary>
		/// Debug messages are ignored.
		/// </summary>
		public void DebugFormat(string format, params object [] args){}

		/// <summary>
		/// Debug messages are ignored.
		/// </summary>
		public void DebugFormat(string format, object arg0){}

		/// <summary>
		/// Debug messages are ignored.
		/// </summary>
		public void DebugFormat(string format, object arg0, object arg1)
		{}

		/// <summary>
		/// Debug messages are ignored.
		/// </summary>
		public void DebugFormat(string format, object arg0, object arg1, object arg2)
		{}

		/// <summary>
		/// Logs a message object with the <c>INFO</c> level.
		/// </summary>
		public void Info(object message)		{ Log(LogLevel.INFO, message, null); }
		/// <summary>
		/// Logs a message object with the <c>INFO</c> level.
		/// </summary>
		public void Info(object message, Exception exception)	{ Log(LogLevel.INFO, message, exception); }

		/// <summary>
		/// Logs a formatted message string with the <c>INFO</c> level.
		/// </summary>
		public void InfoFormat(IFormatProvider provider, string format, params object [] args)
		{ LogFormat(LogLevel.INFO, provider, format, args); }

		/// <summary>
		/// Logs a formatted message string with the <c>INFO</c> level.
		/// </summary>
		public void InfoFormat(string format, params object [] args)				{ LogFormat(LogLevel.INFO, null, format, args); }
		/// <summary>
		/// Logs a formatted message string with the <c>INFO</c> level.
		/// </summary>
		public void InfoFormat(string format, object arg0)							{ LogFormat(LogLevel.INFO, null, format, arg0); }
		/// <summary>
		/// Logs a formatted message string with the <c>INFO</c> level.
		/// </summary>
		public void InfoFormat(string format, object arg0, object arg1)				{ LogFormat(LogLevel.INFO, null, format, arg0, arg1); }
		/// <summary>
		/// Logs a formatted message string with the <c>INFO</c> level.
		/// </summary>
		public void InfoFormat(string format, object arg0, object arg1, object arg2){ LogFormat(LogLevel.INFO, null, format, arg0, arg1, arg2); }


		/// <summary>
		/// Logs a message object with the <c>WARN</c> level.
		/// </summary>
		public void Warn(object message)		{ Log(LogLevel.WARN, message, null); }
		/// <summary>
		/// Logs a message object with the <c>WARN</c> level.
		/// </summary>
		public void Warn(object message, Exception exception)	{ Log(LogLevel.WARN, message, exception); }

		/// <summary>
		/// Logs a formatted message string with the <c>WARN</c> level.
		/// </summary>
		public void WarnFormat(IFormatProvider provider, string format, params object [] args)
		{ LogFormat(LogLevel.WARN, provider, format, args); }

		/// <summary>
		/// Logs a formatted message string with the <c>WARN</c> level.
		/// </summary>
		public void WarnFormat(string format, params object [] args)				{ LogFormat(LogLevel.WARN, null, format, args); }
		/// <summary>
		/// Logs a formatted message string with the <c>WARN</c> level.
		/// </summary>
		public void WarnFormat(string format, object arg0)							{ LogFormat(LogLevel.WARN, null, format, arg0); }
		/// <summary>
		/// Logs a formatted message string with the <c>WARN</c> level.
		/// </summary>
		public void WarnFormat(string format, object arg0, object arg1)				{ LogFormat(LogLevel.WARN, null, format, arg0, arg1); }
		/// <summary>
		/// Logs a formatted message string with the <c>WARN</c> level.
		/// </summary>
		public void WarnFormat(string format, object arg0, object arg1, object arg2){ LogFormat(LogLevel.WARN, null, format, arg0, arg1, arg2); }

		/// <summary>
		/// Logs a message object with the <c>ERROR</c> level.
		/// </summary>
		public void Error(object message)				{ Log(LogLevel.ERROR, message, null); }
		/// <summary>
		/// Logs a message object with the <c>ERROR</c> level.
		/// </summary>
		public void Error(object message, Exception exception)	{ Log(LogLevel.ERROR, message, exception); }

		/// <summary>
		/// Logs a formatted message string with the <c>ERROR</c> level.
		/// </summary>
		public void ErrorFormat(IFormatProvider provider, string format, params object [] args)
		{ LogFormat(LogLevel.ERROR, provider, format, args); }

		/// <summary>
		/// Logs a formatted message string with the <c>ERROR</c> level.
		/// </summary>
		public void ErrorFormat(string format, params object [] args)				{ LogFormat(LogLevel.ERROR, null, format, args); }
		/// <summary>
		/// Logs a formatted message string with the <c>ERROR</c> level.
		/// </summary>
		public void ErrorFormat(string format, object arg0)							{ LogFormat(LogLevel.ERROR, null, format, arg0); }
		/// <summary>
		/// Logs a formatted message string with the <c>ERROR</c> level.
		/// </summary>
		public void ErrorFormat(string format, object arg0, object arg1)			{ LogFormat(LogLevel.ERROR, null, format, arg0, arg1); }
		/// <summary>
		/// Logs a formatted message string with the <c>ERROR</c> level.
		/// </summary>
		public void ErrorFormat(string format, object arg0, object arg1, object arg2){ LogFormat(LogLevel.ERROR, null, format, arg0, arg1, arg2); }

		/// <summary>
		/// Logs a message object with the <c>FATAL</c> level.
		/// </summary>
		public void Fatal(object message)					{ Log(LogLevel.FATAL, message, null); }
		/// <summary>
		/// Logs a message object with the <c>FATAL</c> level.
		/// </summary>
		public void Fatal(object message, Exception exception)	{ Log(LogLevel.FATAL, message, exception); }

		/// <summary>
		/// Logs a formatted message string with the <c>FATAL</c> level.
		/// </summary>
		public void FatalFormat(IFormatProvider provider, string format, params object [] args)
		{ LogFormat(LogLevel.FATAL, provider, format, args); }

		/// <summary>
		/// Logs a formatted message string with the <c>FATAL</c> level.
		/// </summary>
		public void FatalFormat(string format, params object [] args)				{ LogFormat(LogLevel.FATAL, null, format, args); }
		/// <summary>
		/// Logs a formatted message string with the <c>FATAL</c> level.
		/// </summary>
		public void FatalFormat(string format, object arg0)							{ LogFormat(LogLevel.FATAL, null, format, arg0); }
		/// <summary>
		/// Logs a formatted message string with the <c>FATAL</c> level.
		/// </summary>
		public void FatalFormat(string format, object arg0, object arg1)			{ LogFormat(LogLevel.FATAL, null, format, arg0, arg1); }
		/// <summary>
		/// Logs a formatted message string with the <c>FATAL</c> level.
		/// </summary>
		public void FatalFormat(string format, object arg0, object arg1, object arg2){ LogFormat(LogLevel.FATAL, null, format, arg0, arg1, arg2); }


		/// <summary>
		/// Checks if a specified <paramref name="condition"/> is true. If the condition is false, logs the specified
		/// message object with the given level.
		/// </summary>
		/// <param name="condition">Condition to be checked</param>
		/// <param name="message">message object to be logged</param>
		public void Assert(bool condition, LogLevel level, string message, Exception exception)
		{
			// The message is logged, filed and possibly shown only when the condition fails.
			if(!condition)
				Log(level, message, exception);
		}
		/// <summary>
		/// Checks if a specified <paramref name="condition"/> is true. If the condition is false, logs the specified
		/// message object with the <see cref="DefaultLogLevel"/> level.
		/// </summary>
		/// <param name="condition">Condition to be checked</param>
		/// <param name="message">message object to be logged</param>
		public void Assert(bool condition, string message, Exception exception)
		{ Assert(condition, DefaultLogLevel, message, exception); }

		/// <summary>
		/// Checks if a specified <paramref name="condition"/> is true. If the condition is false, logs the specified
		/// message object with the <see cref="DefaultLogLevel"/> level.
		/// </summary>
		/// <param name="condition">Condition to be checked</param>
		/// <param name="message">message object to be logged</param>
		public void Assert(bool condition, string message)
		{ Assert(condition, DefaultLogLevel, message, null); }

		/// <summary>
		/// Checks if a specified <paramref name="condition"/> is true. If the condition is false, logs the specified
		/// message with the given level.
		/// </summary>
		/// <param name="condition">Condition to be checked</param>
		/// <param name="format">A feature common format string</param>
		/// <param name="args">An object array containing zero or more objects to format</param>
		public void AssertFormat(bool condition, LogLevel level, string format, params string [] args)
		{
			// The string arguments are passed on as an object array, so they fill placeholders as
			// usual.
			if(!condition)
				LogFormat(level, null, format, args);
		}
		/// <summary>
		/// Checks if a specified <paramref name="condition"/> is true. If the condition is false, logs the specified
		/// message with the <see cref="DefaultLogLevel"/> level.
		/// </summary>
		/// <param name="condition">Condition to be checked</param>
		/// <param name="format">A feature common format string</param>
		/// <param name="args">An object array containing zero or more objects to format</param>
		public void AssertFormat(bool condition, string format, params string [] args)
		{AssertFormat(condition, DefaultLogLevel, format, args); }
		// ILog implementation - end


		private Answer Question(LogLevel level, QuestionType type, Exception exception, string format, params string[] args)
		{
			// Without arguments the text is shown as given, so literal braces in a plain question
			// are allowed.
			string message		=	args != null && args.Length > 0 ? string.Format(format, args) : format;
			// The first button is the default, so pressing Enter answers YES or OK.
			DialogResult result	=	MessageBox.Show(
							message,			// Text
							ERUtils.AppName + " - Question",	// Caption
							QuestionType2MsgBoxButtons(type),	// Buttons
							MessageBoxIcon.Question,			// Icon
							MessageBoxDefaultButton.Button1	// Default button (YES)
						);

			Answer ans			=	DialogResult2Answer(result);
			// Every question and its answer are logged at DEBUG, regardless of the level passed
			// in.
			Log(LogLevel.DEBUG, string.Format("ASKED QUESTION - {0}. Answer was - {1}", message, ans.ToString()), exception);
			return ans;
		}

		/// <summary>
		/// Poses question to user and logs it.
		/// Note that function must be used only for yes/no-like questions - there is no difference between 'ok' and
		/// 'cancel' for it.
		/// </summary>
		public Answer Question(LogLevel level, QuestionType type, string message, Exception exception)
		{
			return Question(level, type, exception, message);
		}

		/// <summary>
		/// Poses question to user and logs it
		/// Note that function must be used only for yes/no-like questions - there is no difference between 'ok' and
		/// 'cancel' for it.
		/// </summary>
		public Answer Question(QuestionType type, string message)
		{
			return Question(LogLevel.INFO, type, null, message);
		}

		/// <summary>
		/// Poses question to user and logs it.
		/// Note that function must be used only for yes/no-like questions - there is no difference between 'ok' and
		/// 'cancel' for it.
		/// </summary>
		public Answer QuestionFormat(LogLevel level, QuestionType type, string format, params string[] args)
		{
			return Question(level, type, null, format, args);
		}

		/// <summary>
		/// Poses question to user and logs it
		/// Note that function must be used only for yes/no-like questions - there is no difference between 'ok' and
		/// 'cancel' for it.
		/// </summary>
		public Answer QuestionFormat(QuestionType type, string format, params string[] args)
		{
			return Question(LogLevel.INFO, type, null, format, args);
		}


		/// <summary>
		/// Writes one line per call to the shared error file; every failure is swallowed so logging
		/// can never break the caller.
		/// </summary>
		private void Log2Err(string sText, LogLevel nType)
		{
			try
			{
				// The timestamp uses the current culture's default date format.
				string sType = System.DateTime.Now.ToString() + " ";
				switch(nType)
				{
				// DEBUG and INFO never reach the file even if a caller passes them.
				case LogLevel.DEBUG:
				case LogLevel.INFO:
					return;
				case LogLevel.ERROR:
				case LogLevel.FATAL:
					sType = (m_sAssemblyFileVersion ?? "?") + " " + sType + "Err";
					break;
				case LogLevel.WARN:
					sType = (m_sAssemblyFileVersion ?? "?") + " " + sType + "War";
					break;
				default:
					return;
				}
				if(loggedObjectType == null || string.IsNullOrEmpty(loggedObjectType.FullName))
				{
					sType	+=	": " + sText;
				}
				else
				{
					sType	+=	string.Format(" in {0}: {1}", loggedObjectType.FullName, sText);
				}
				if(m_fErr == null && !string.IsNullOrEmpty(m_sErrFilename))
				{
					// The stream is opened lazily, once per logger instance, in append mode with
					// read and write sharing so the file can be viewed and other loggers can append
					// while the add-in runs.
					m_fErr	=	new System.IO.StreamWriter(File.Open(m_sErrFilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), System.Text.Encoding.UTF8);
				}
				if(m_fErr != null)
				{
					m_fErr.BaseStream.Seek(0, SeekOrigin.End);
					m_fErr.WriteLine(sType);
					// Flushing after each line keeps the file current if the process ends without
					// Dispose.
					m_fErr.Flush();
				}
			}
			catch(System.Exception)
			{
				// All exceptions silently.
			}
		}

		/// <summary>
		/// Releases associated resources.
		/// </summary>
		public void Dispose()
		{
			// Release associated resources
			if(m_fErr != null)
			{
				// Clearing the field lets a later Log2Err call reopen the file instead of writing
				// to a closed stream.
				m_fErr.Dispose();
				m_fErr = null;
			}
		}
	};
};
