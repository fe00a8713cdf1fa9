using System;
using System.Xml;

namespace FendeLio.Accounts
{
    /// <summary>An e-mail account: its address, its flags and its POP and SMTP servers.</summary>
    public class Account : ERCommonStorage
    {
        public Account(string name) : base(15) { throw new NotImplementedException(); }
        public Account(string key, string email) : base(15) { throw new NotImplementedException(); }
        public Account(object[] storage) : base(storage) { throw new NotImplementedException(); }
        public Account(XmlReader reader) : base(15) { throw new NotImplementedException(); }

        protected override void EnsureDefaults() { }

        public string Name { get { throw new NotImplementedException(); } }
        public string Email { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool Enabled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool AutoresponseEnabled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public ERAccountType AccountType { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public PopServer Pop { get { throw new NotImplementedException(); } }
        public SmtpServer Smtp { get { throw new NotImplementedException(); } }

        public override void WriteToXml(XmlWriter writer) { throw new NotImplementedException(); }
    }
}
