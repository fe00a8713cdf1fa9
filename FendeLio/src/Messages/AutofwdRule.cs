/*
 * An auto-forward rule kept as a six-slot object array in the common storage base, with senders
 * and recipient held as their contacts' own storage arrays and turned back into Contact objects on
 * each read. Rules are built empty, from contacts, from an existing storage array, or from a
 * "rule" XML element, and WriteToXml writes that element back in the same shape. MatchSender and
 * SendersString answer matching and display from the stored values. Clone deep-copies the nested
 * arrays so the copy shares no array with the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FendeLio.Contacts;

namespace FendeLio.Messages
{
    /// <summary>
    /// An auto-forward rule: which senders' mail goes to which recipient, and how. The storage
    /// holds the senders and the recipient as the contacts' own storages, so it crosses the
    /// process boundary as plain arrays.
    /// </summary>
    public class AutofwdRule : ERCommonStorage, ICloneable
    {
        /// <summary>
        /// Slot indexes into the storage array; the constructors size it to 6, one slot per index.
        /// </summary>
        private const int SENDERS = 0, ANYSENDER = 1, RECIPIENT = 2, ENABLED = 3, COMPRESSION = 4, ATTACHMENTS = 5;

        public AutofwdRule() : base(6) { }

        public AutofwdRule(Contact[] senders, Contact recipient) : base(6)
        {
            // A null senders array leaves a null slot; null entries inside the array are dropped.
            SetStorage(SENDERS, StorageOf(senders));
            SetStorage(RECIPIENT, recipient == null ? null : recipient.CommonStorage);
        }

        /// <summary>
        /// Clone passes its deep copy through this constructor.
        /// </summary>
        public AutofwdRule(object[] storage) : base(storage) { }

        /// <summary>
        /// Expects the reader on a "rule" element and reads up to that element's end. Any attribute
        /// value other than "1" gives false; a missing or non-numeric compression gives 0.
        /// </summary>
        public AutofwdRule(XmlReader reader) : base(6)
        {
            ERUtils.XmlVerifyCurrentElement(reader, "rule");
            int depth = reader.Depth;
            SetStorage(ANYSENDER, reader.GetAttribute("anysender") == "1");
            SetStorage(ENABLED, reader.GetAttribute("enabled") == "1");
            SetStorage(ATTACHMENTS, reader.GetAttribute("attachments") == "1");
            int level;
            SetStorage(COMPRESSION, int.TryParse(reader.GetAttribute("compression"), out level) ? level : 0);
            List<Contact> senders = new List<Contact>();
            // Children are read only while they are elements one level below the rule; a "sender"
            // for which NewFromEAddress gives null, and an element with any other name, is skipped
            // whole.
            if (!reader.IsEmptyElement && ERUtils.XmlMoveToNext(reader))
            {
                while (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1)
                {
                    if (reader.Name == "recipient")
                        SetStorage(RECIPIENT, new Contact(reader, "recipient").CommonStorage);
                    else
                    {
                        Contact c = reader.Name == "sender" ? Contact.NewFromEAddress(reader, "sender") : null;
                        if (c == null)
                            ERUtils.XmlSkipElement(reader);
                        else
                            senders.Add(c);
                    }
                    // Moves past whitespace and comments to the next content node before the loop
                    // checks its type and depth.
                    reader.MoveToContent();
                }
            }
            // A rule without sender elements gets an empty array, not null.
            SetStorage(SENDERS, StorageOf(senders.ToArray()));
            ERUtils.XmlReadUpToElementEnd(reader, depth);
        }

        protected override void EnsureDefaults()
        {
            // Defaults by slot: any-sender off, enabled on, compression 0, attachments on.
            EnsureNonNullDefault(ANYSENDER, false);
            EnsureNonNullDefault(ENABLED, true);
            EnsureNonNullDefault(COMPRESSION, 0);
            EnsureNonNullDefault(ATTACHMENTS, true);
        }

        private static object[] StorageOf(Contact[] contacts)
        {
            if (contacts == null)
                return null;
            List<object> res = new List<object>(contacts.Length);
            foreach (Contact c in contacts)
                if (c != null)
                    res.Add(c.CommonStorage);
            return res.ToArray();
        }

        public Contact[] Senders
        {
            get
            {
                object[] stor = (object[])this[SENDERS];
                if (stor == null)
                    return null;
                List<Contact> res = new List<Contact>(stor.Length);
                foreach (object[] s in stor)
                {
                    // Stored entries for which NewFromEAddress gives null are left out of the
                    // result.
                    Contact c = Contact.NewFromEAddress(s);
                    if (c != null)
                        res.Add(c);
                }
                return res.ToArray();
            }
            set { this[SENDERS] = StorageOf(value); }
        }

        public Contact Recipient
        {
            get { return this[RECIPIENT] == null ? null : new Contact((object[])this[RECIPIENT]); }
            set { this[RECIPIENT] = value == null ? null : value.CommonStorage; }
        }

        public bool AnySender { get { return GetBool(ANYSENDER); } set { this[ANYSENDER] = value; } }
        public bool Enabled { get { return GetBool(ENABLED); } set { this[ENABLED] = value; } }
        public bool Attachments { get { return GetBool(ATTACHMENTS); } set { this[ATTACHMENTS] = value; } }
        public MailCompression Compression
        {
            // A stored number outside the known levels reads back as None.
            get { return MailCompression.ConvertFrom(GetInt(COMPRESSION)); }
            // A null value stores the level of None.
            set { this[COMPRESSION] = (int)(value ?? MailCompression.None); }
        }

        /// <summary>A copy with its own storage; the tag is not copied.</summary>
        public object Clone()
        {
            // Copies nested arrays too, so the clone's sender and recipient arrays are not shared
            // with this rule.
            return new AutofwdRule(DeepCopy(CommonStorage));
        }

        private static object[] DeepCopy(object[] stor)
        {
            // Array.Clone is shallow, so the loop replaces each nested object array with its own
            // copy, at any depth.
            object[] res = (object[])stor.Clone();
            for (int i = 0; i < res.Length; ++i)
                if (res[i] is object[])
                    res[i] = DeepCopy((object[])res[i]);
            return res;
        }

        /// <summary>Any sender matches when AnySender is set; otherwise one of the senders (address or domain) must.</summary>
        public bool MatchSender(string email, string smtpEmail)
        {
            if (AnySender)
                return true;
            Contact[] senders = Senders;
            if (senders != null)
                foreach (Contact c in senders)
                    if (c.MatchesEmail(email, smtpEmail))
                        return true;
            return false;
        }

        /// <summary>
        /// The senders' addresses joined by the separator. Unless <paramref name="listAlways"/> is
        /// set, a rule for any sender gives the "any sender" text instead.
        /// </summary>
        public string SendersString(string separator, bool listAlways)
        {
            if (AnySender && !listAlways)
                return Globals.Lang["LID_AUTOFWD_ANY_SENDER"];
            ERStringList res = new ERStringList(separator);
            Contact[] senders = Senders;
            if (senders != null)
                foreach (Contact c in senders)
                    res.Append(c.EAddress);
            return res.ToString();
        }

        /// <summary>Rules are equal when all their values are, the contacts compared as contacts.</summary>
        public override bool Equals(object obj)
        {
            AutofwdRule o = obj as AutofwdRule;
            // Senders compare in order through Contact equality, and a null senders array counts
            // as empty.
            return o != null && AnySender == o.AnySender && Enabled == o.Enabled && Attachments == o.Attachments
                && Compression == o.Compression && object.Equals(Recipient, o.Recipient)
                && (Senders ?? new Contact[0]).SequenceEqual(o.Senders ?? new Contact[0]);
        }

        public override int GetHashCode()
        {
            Contact recipient = Recipient;
            // Hashes only the recipient's address; a rule without a recipient or without an
            // address gets 0.
            return recipient == null || recipient.EAddress == null ? 0 : recipient.EAddress.GetHashCode();
        }

        public override string ToString()
        {
            Contact recipient = Recipient;
            // For example, senders a and b forwarding to R give "a,b -> " followed by R's full
            // name and address. A rule for any sender shows the "any sender" text in place of the
            // list.
            return string.Format("{0} -> {1}", SendersString(",", false), recipient == null ? "" : recipient.FullNameAndEAddress);
        }

        public override void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("rule");
            writer.WriteAttributeString("anysender", AnySender ? "1" : "0");
            writer.WriteAttributeString("enabled", Enabled ? "1" : "0");
            writer.WriteAttributeString("attachments", Attachments ? "1" : "0");
            // Writes the stored number, not the Compression property, so an out-of-range value is
            // kept as stored.
            writer.WriteAttributeString("compression", GetInt(COMPRESSION).ToString());
            // The recipient is written before the senders, though the reader accepts the children
            // in any order.
            if (Recipient != null)
                Recipient.WriteToXml(writer, "recipient");
            Contact[] senders = Senders;
            if (senders != null)
                foreach (Contact c in senders)
                    c.WriteToXml(writer, "sender");
            writer.WriteEndElement();
        }
    }
}
