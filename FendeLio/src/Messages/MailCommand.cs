using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FendeLio.Messages
{
    /// <summary>
    /// A command sent by e-mail, in the subject: the command word, its arguments, then the
    /// password, each in double quotes when it holds spaces, e.g. <c>ChangeStatus "Busy" "secret"</c>,
    /// <c>TurnOffOutlook "secret"</c>, <c>GetLicense "secret"</c>. The command word is matched
    /// without regard to letter case, the password exactly.
    /// </summary>
    public class MailCommand
    {
        private static readonly Regex tokenRegex = new Regex("\"([^\"]*)\"|(\\S+)");

        protected string error;
        private readonly string commandText;
        private readonly string[] tokens;
        private readonly MailCommands command = MailCommands.Unrecognized;

        public MailCommand(string commandText)
        {
            this.commandText = (commandText ?? "").Trim();
            List<string> t = new List<string>();
            foreach (Match m in tokenRegex.Matches(this.commandText))
                t.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            tokens = t.ToArray();
            if (tokens.Length > 0)
                foreach (MailCommands c in Enum.GetValues(typeof(MailCommands)))
                    if (c != MailCommands.Unrecognized && string.Equals(tokens[0], c.ToString(), StringComparison.OrdinalIgnoreCase))
                        command = c;
        }

        private int ArgumentCount { get { return command == MailCommands.ChangeStatus ? 1 : 0; } }

        /// <summary>Null when the command is known and has its arguments and a password; else the error text.</summary>
        public string ValidateSyntax()
        {
            if (command == MailCommands.Unrecognized)
                return Globals.Lang["ERR_CMDMAIL_UNRECOGNIZED_COMMAND"];
            if (tokens.Length != ArgumentCount + 2 || Array.Exists(tokens, string.IsNullOrEmpty))
                return string.Format(Globals.Lang["ERR_CMDMAIL_SYNTAX_ERROR"], commandText,
                    command + (ArgumentCount > 0 ? " \"<status>\"" : "") + " \"<password>\"");
            return null;
        }

        /// <summary>
        /// Null when the mail's password equals the stored one. Without a stored password no command
        /// is accepted.
        /// </summary>
        public string CheckPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return Globals.Lang["ERR_CMDMAIL_NO_PASSWORD_SET"];
            if (tokens.Length < 2 || tokens[tokens.Length - 1] != password)
                return Globals.Lang["ERR_CMDMAIL_INVALID_PASSWORD"];
            return null;
        }

        public MailCommands Command { get { return command; } }

        /// <summary>The arguments between the command word and the password.</summary>
        public string[] CommandArguments
        {
            get
            {
                string[] args = new string[Math.Max(0, tokens.Length - 2)];
                Array.Copy(tokens, 1, args, 0, args.Length);
                return args;
            }
        }

        public string CommandString { get { return commandText; } }
        public string Error { get { return error; } }

        /// <summary>Runs the command in this process's application; the error text, if any, goes to <see cref="Error"/>.</summary>
        public virtual void ExecuteCommand()
        {
            error = FendeLio.Application.FendeLioApp.Instance.SH_ProcessMailCommand(CommandString);
        }

        public string GetSuccessMessage()
        {
            string[] args = CommandArguments;
            return string.Format(Globals.Lang["MAIL_CMDRESPONSE_OK_" + command.ToString().ToUpper()], args.Length > 0 ? args[0] : "");
        }

        /// <summary>True when the text begins with a known command word.</summary>
        public bool AppearsToBeCommandMail()
        {
            return command != MailCommands.Unrecognized;
        }
    }
}
