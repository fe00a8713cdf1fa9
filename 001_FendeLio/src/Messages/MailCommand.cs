using System;

namespace FendeLio.Messages
{
    /// <summary>A command sent by e-mail: its syntax, its password and what it asks for.</summary>
    public class MailCommand
    {
        protected string error;

        public MailCommand(string commandText) { throw new NotImplementedException(); }

        public string ValidateSyntax() { throw new NotImplementedException(); }
        public string CheckPassword(string password) { throw new NotImplementedException(); }
        public MailCommands Command { get { throw new NotImplementedException(); } }
        public string[] CommandArguments { get { throw new NotImplementedException(); } }
        public string CommandString { get { throw new NotImplementedException(); } }
        public string Error { get { return error; } }
        public virtual void ExecuteCommand() { throw new NotImplementedException(); }
        public string GetSuccessMessage() { throw new NotImplementedException(); }
        public bool AppearsToBeCommandMail() { throw new NotImplementedException(); }
    }
}
