using System;
using System.Text;
using System.Text.RegularExpressions;

namespace FendeLio.Messages
{
    /// <summary>
    /// Builds a mail body in plain text or HTML. In an HTML body new lines go before the closing
    /// body tag. Templates may hold the macros %UserName% (the responder), %ToName% and %ToEmail%
    /// (the one the reply goes to), in any letter case.
    /// </summary>
    public class MailBody
    {
        private static readonly Regex htmlRegex = new Regex(@"<\s*(html|body)\b", RegexOptions.IgnoreCase);
        private StringBuilder text;
        private bool html;

        public MailBody(string body)
        {
            text = new StringBuilder(body ?? "");
            html = IsHtml(body);
        }

        public MailBody(bool html)
        {
            text = new StringBuilder();
            this.html = html;
        }

        public void AppendLine(string line)
        {
            Append(line + (html ? "<br>" : "") + "\r\n");
        }

        public void AppendNewLine()
        {
            AppendLine("");
        }

        private void Append(string s)
        {
            int end = html ? text.ToString().LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase) : -1;
            if (end >= 0)
                text.Insert(end, s);
            else
                text.Append(s);
        }

        /// <summary>A missing recipient name is replaced by the address; HTML bodies get the values encoded.</summary>
        public void ReplaceMacros(string userName, string toName, string toEmail)
        {
            if (string.IsNullOrEmpty(toName))
                toName = toEmail;
            string s = text.ToString();
            s = Replace(s, "%UserName%", userName);
            s = Replace(s, "%ToName%", toName);
            s = Replace(s, "%ToEmail%", toEmail);
            text = new StringBuilder(s);
        }

        private string Replace(string s, string macro, string value)
        {
            value = value ?? "";
            if (html)
                value = System.Net.WebUtility.HtmlEncode(value);
            return Regex.Replace(s, Regex.Escape(macro), value.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        public bool IsHtml() { return html; }

        public static bool IsHtml(string body)
        {
            return !string.IsNullOrEmpty(body) && htmlRegex.IsMatch(body);
        }

        public override string ToString() { return text.ToString(); }
    }
}
