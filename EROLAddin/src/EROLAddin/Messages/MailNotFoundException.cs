/*
 * Exception type deriving from ERException; both constructors only pass the message, and
 * optionally an inner exception, to the base.
 */
using System;

using FendeLio;

namespace EROLAddin.Messages
{
	internal class MailNotFoundException : ERException
	{
		public MailNotFoundException(string message) : base(message)
		{
		}

		public MailNotFoundException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
