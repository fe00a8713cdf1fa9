using System;
using System.Xml;
using FendeLio.Contacts;

namespace FendeLio.Messages
{
    /// <summary>An auto-forward rule: which senders' mail goes to which recipient, and how.</summary>
    public class AutofwdRule : ERCommonStorage, ICloneable
    {
        public AutofwdRule() : base(6) { throw new NotImplementedException(); }
        public AutofwdRule(Contact[] senders, Contact recipient) : base(6) { throw new NotImplementedException(); }
        public AutofwdRule(object[] storage) : base(storage) { throw new NotImplementedException(); }
        public AutofwdRule(XmlReader reader) : base(6) { throw new NotImplementedException(); }

        protected override void EnsureDefaults() { }

        public Contact[] Senders { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Contact Recipient { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool AnySender { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool Enabled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool Attachments { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public MailCompression Compression { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public object Clone() { throw new NotImplementedException(); }
        public bool MatchSender(string email, string smtpEmail) { throw new NotImplementedException(); }
        public string SendersString(string separator, bool withNames) { throw new NotImplementedException(); }
        public override void WriteToXml(XmlWriter writer) { throw new NotImplementedException(); }
    }
}
