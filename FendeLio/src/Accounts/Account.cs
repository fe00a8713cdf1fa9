/*
 * Holds an e-mail account in a 15-slot storage array from ERCommonStorage: name, address, enabled
 * and auto-response flags, account type, and the POP and SMTP server settings, which PopServer and
 * SmtpServer are given at offsets 2 and 6 of the same array. An account is built from a name, a
 * name and address, a ready storage array, or an "account" XML element. WriteToXml writes the same
 * element back, with the two servers as child elements. After XML reading, EnsureDefaults fills
 * the flags and the type if they are still unset.
 */
using System;
using System.Xml;

namespace FendeLio.Accounts
{
    /// <summary>An e-mail account: its address, its flags and its POP and SMTP servers.</summary>
    public class Account : ERCommonStorage
    {
        /// <summary>Slots 2-5 hold the POP server view, 6-11 the SMTP one.</summary>
        private const int NAME = 0, EMAIL = 1, POP = 2, SMTP = 6, ENABLED = 12, TYPE = 13, AUTORESP = 14;

        private PopServer pop;
        private SmtpServer smtp;

        /// <summary>
        /// 15 slots cover indices 0 to 14, the last being AUTORESP.
        /// </summary>
        public Account(string name) : base(15)
        {
            SetStorage(NAME, name);
        }

        /// <summary>
        /// The key is stored as the account's Name.
        /// </summary>
        public Account(string key, string email) : this(key)
        {
            SetStorage(EMAIL, email);
        }

        public Account(object[] storage) : base(storage) { }

        public Account(XmlReader reader) : base(15)
        {
            ERUtils.XmlVerifyCurrentElement(reader, "account");
            int depth = reader.Depth;
            SetStorage(NAME, reader.GetAttribute("name"));
            SetStorage(EMAIL, reader.GetAttribute("email"));
            // A missing "enabled" attribute reads as true, since only "0" disables; "autoresp" is
            // true only for exactly "1".
            SetStorage(ENABLED, reader.GetAttribute("enabled") != "0");
            SetStorage(AUTORESP, reader.GetAttribute("autoresp") == "1");
            // A missing or non-numeric "type" gives null; EnsureDefaults then supplies Outlook if
            // the slot is still unset.
            SetIfNonNull(TYPE, typeof(ERAccountType), ParseInt(reader.GetAttribute("type")));
            // A "pop" child is read only when it comes first; an "smtp" child is recognised either
            // after it or on its own.
            if (!reader.IsEmptyElement && ERUtils.XmlMoveToNext(reader))
            {
                if (reader.Name == Pop.XmlElementName)
                    Pop.ReadFromXml(reader);
                reader.MoveToContent();
                if (reader.Name == Smtp.XmlElementName)
                    Smtp.ReadFromXml(reader);
            }
            // Skips whatever is left inside the element, so the reader ends at this element's end
            // whatever children it had.
            ERUtils.XmlReadUpToElementEnd(reader, depth);
            EnsureDefaults();
        }

        private static int? ParseInt(string s)
        {
            int i;
            // Example: "12" gives 12, while "" or "x" give null.
            return int.TryParse(s, out i) ? i : (int?)null;
        }

        protected override void EnsureDefaults()
        {
            EnsureNonNullDefault(ENABLED, true);
            EnsureNonNullDefault(AUTORESP, false);
            // Stored as an int, like the AccountType setter does.
            EnsureNonNullDefault(TYPE, (int)ERAccountType.Outlook);
        }

        public string Name { get { return GetString(NAME); } }
        public string Email { get { return GetString(EMAIL); } set { this[EMAIL] = value; } }
        public bool Enabled { get { return GetBool(ENABLED); } set { this[ENABLED] = value; } }
        public bool AutoresponseEnabled { get { return GetBool(AUTORESP); } set { this[AUTORESP] = value; } }
        public ERAccountType AccountType
        {
            get { return (ERAccountType)GetEnum(TYPE, typeof(ERAccountType)); }
            set { this[TYPE] = (int)value; }
        }
        /// <summary>Views over the same storage.</summary>
        public PopServer Pop { get { return pop ?? (pop = new PopServer(CommonStorage, POP)); } }
        /// <summary>
        /// Created on first use and then reused, so every caller works on the same storage slots.
        /// </summary>
        public SmtpServer Smtp { get { return smtp ?? (smtp = new SmtpServer(CommonStorage, SMTP)); } }

        public override void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("account");
            // A null name or address is left out and reads back as null; the flags are written as
            // "1" or "0", matching the reader, and the type as its number.
            if (Name != null) writer.WriteAttributeString("name", Name);
            if (Email != null) writer.WriteAttributeString("email", Email);
            writer.WriteAttributeString("enabled", Enabled ? "1" : "0");
            writer.WriteAttributeString("autoresp", AutoresponseEnabled ? "1" : "0");
            writer.WriteAttributeString("type", ((int)AccountType).ToString());
            Pop.WriteToXml(writer);
            Smtp.WriteToXml(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return string.Format("Account: Name={0}; Email={1}; Enabled={2}; Autoresponse={3}", Name, Email, Enabled, AutoresponseEnabled);
        }
    }
}
