using System;
using FendeLio;
using FendeLio.Messages;
using System.Windows.Forms;

namespace EROLAddin.Templates
{
	/// <summary>
	/// Raised when some operations on templates return errors. Supposedly, makes no harm.
	/// </summary>
	class TemplateErrorException : ERException
	{
		public TemplateErrorException(string message)
			: base(message)
		{
		}
		/// <summary>
		/// Each extra argument is stored in Data under "arg0", "arg1" and onward, in order; a null
		/// array adds nothing.
		/// </summary>
		public TemplateErrorException(string message, Exception innerException, params object[] args) : base(message, innerException)
		{
			if (args != null)
			{
				int i = 0;
				foreach (object arg in args)
				{
					this.Data["arg" + i] = arg;
					i++;
				}
			}
		}
	}
}
