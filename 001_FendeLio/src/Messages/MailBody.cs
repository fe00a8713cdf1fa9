using System;

namespace FendeLio.Messages
{
    /// <summary>Builds a mail body in plain text or HTML.</summary>
    public class MailBody
    {
        public MailBody(string body) { throw new NotImplementedException(); }
        public MailBody(bool html) { throw new NotImplementedException(); }
        public void AppendLine(string line) { throw new NotImplementedException(); }
        public void AppendNewLine() { throw new NotImplementedException(); }
        public void ReplaceMacros(string userName, string toName, string toEmail) { throw new NotImplementedException(); }
        public bool IsHtml() { throw new NotImplementedException(); }
        public static bool IsHtml(string body) { throw new NotImplementedException(); }
        public override string ToString() { throw new NotImplementedException(); }
    }
}
