/*
 * Recognises and validates domain names for contacts whose address is a whole domain rather than a
 * single mailbox, with the domain kept in EAddress. Static regexes check a bare domain or split a
 * "name <domain>" string, and MatchesEmail reports a match when either given address yields a
 * second part equal to that domain.
 */
using System;
using System.Windows.Forms;
using FendeLio.Contacts;

namespace FendeLio.Contacts
{
    public class DomainContact : Contact
    {
        /// <summary>
        /// One or more labels of letters, digits or hyphens; every label after the first dot needs
        /// at least two characters, so "a.b" fails and "mail.example.org" passes.
        /// </summary>
        private const string domain = "[A-Za-z0-9-]+(\\.[A-Za-z0-9-]{2,})+";
        static System.Text.RegularExpressions.Regex domainRegex = new System.Text.RegularExpressions.Regex(string.Format("^{0}$", domain));
        /// <summary>
        /// Optional display name ending in a space or '&lt;', then the domain, then an optional
        /// '&gt;'; group 2 is the name and group 4 the domain.
        /// </summary>
        static System.Text.RegularExpressions.Regex nameAndDomainRegex = new System.Text.RegularExpressions.Regex(string.Format("^((.+)( |<))?({0})>?$", domain));

        /// <summary>
        /// "Sales &lt;example.org&gt;" gives { "Sales", "example.org" }, a bare "example.org" gives
        /// an empty name, and null comes back when nothing matches.
        /// </summary>
        public static string[] SplitNameAndDomain(string nameAndDomain)
        {
            System.Text.RegularExpressions.Match m = nameAndDomainRegex.Match(nameAndDomain);
            if (m.Success)
                return new string[] { m.Groups[2].Value.Trim(), m.Groups[4].Value };

            return null;
        }

        public static bool IsDomainValid(string domain)
        {
            return domainRegex.IsMatch(domain);
        }

        public DomainContact(string fullname, string domain) : base (fullname, domain) { }
        public DomainContact(string firstname, string lastname, string domain) : base(firstname, lastname, domain) { }
        public DomainContact(string domain) : base(domain) { }

        //Empty contact
        public DomainContact() : base() { }

        public DomainContact(object[] storage) : base(storage) { }
        public DomainContact(System.Xml.XmlReader reader, string elementName) : base(reader, elementName) { }
        public DomainContact(System.Xml.XmlReader reader) : base(reader) { }


        public override bool IsValid() {
            return !string.IsNullOrEmpty(EAddress) && IsDomainValid(EAddress);
        }

        /// <summary>
        /// Tries sEmail first, then sSmtpEmail, comparing the second element from SplitEmailAddress
        /// with EAddress ignoring case; empty inputs and failed splits are skipped.
        /// </summary>
        public override bool MatchesEmail(string sEmail, string sSmtpEmail)
        {
            string[] arr = null;

            if (!string.IsNullOrEmpty(sEmail))
            {
                arr = SplitEmailAddress(sEmail);
                if (arr != null && string.Compare(arr[1], EAddress, true) == 0)
                    return true;
            }

            if (!string.IsNullOrEmpty(sSmtpEmail))
            {
                arr = SplitEmailAddress(sSmtpEmail);
                if (arr != null && string.Compare(arr[1], EAddress, true) == 0)
                    return true;
            }

            return false;
        }
    }
}
