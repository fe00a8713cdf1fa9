/*
 * Models an e-mail contact whose first name, last name and address live in an object array held by
 * the ERCommonStorage base, one slot per Prop member. Static regexes check addresses and split
 * either a bare address or a "Name <address>" string. The NewFromEAddress factories use them to
 * pick Contact or DomainContact, or to return null. Instances come from name strings, a storage
 * array or an XML element, and WriteToXml writes the firstname, lastname and address attributes
 * that the XmlReader constructor and ReadXml read back.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace FendeLio.Contacts
{
    /// <summary>
    /// Implements the framework IXmlSerializable explicitly, so its three methods are reachable
    /// only through that interface type.
    /// </summary>
    public class Contact : ERCommonStorage, IXmlSerializableEx, System.Xml.Serialization.IXmlSerializable
    {
        
        /// <summary>
        /// Each member's value is the index of its slot in the storage array, so this order fixes
        /// the array layout expected from callers that pass an object[].
        /// </summary>
        public enum Prop : int
        {
            Firstname= 0,
           Lastname = 1,
           EAddress = 2
        
        }

        #region Email
        protected const string email_localpart = @"[A-Za-z0-9!#$%&'*+-/=?^_`{|}~.]+";
        /// <summary>
        /// One label, then one or more dotted labels of at least two characters: "example.com"
        /// passes, while "localhost" and "a.b" fail.
        /// </summary>
        protected const string domainPart = @"[A-Za-z0-9-]+(\.[A-Za-z0-9-]{2,})+";

        /// <summary>
        /// Anchored at both ends; group 1 captures the local part and group 2 the domain.
        /// </summary>
        private static Regex emailRegex = new Regex(string.Format("^({0})@({1})$", email_localpart, domainPart));

        public static bool IsEmailValid(string email)
        {
            return emailRegex.IsMatch(email);
        }

        public static string[] SplitEmailAddress(string email)
        {
            Match m = emailRegex.Match(email);

            if (m.Success)
            {
                string[] retVal = new string[2];
                retVal[0] = m.Groups[1].Value;
                retVal[1] = m.Groups[2].Value;
                return retVal;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The optional prefix is any text ending in a space or '&lt;', followed by the address and
        /// an optional '&gt;'; group 2 is the name and group 4 the address.
        /// </summary>
        private static Regex nameAndEmailRegex = new Regex(String.Format("^((.+)( |<))?({0}@{1})>?$", email_localpart, domainPart));

        public static string[] SplitNameAndEmail(string nameAndEmail)
        { 

            Match m = nameAndEmailRegex.Match(nameAndEmail);

            if (m.Success)
            {
                string[] arr = new string[2];
                arr[0] = m.Groups[2].Value.Trim();
                arr[1] = m.Groups[4].Value;
                return arr;
            }
            else
            {
                return null;
            }
        }
        #endregion



        /// <summary>
        /// Splits on spaces and commas: "First Middle Last" gives Firstname "First" and Lastname
        /// "Middle Last", while "Last, First" gives Firstname "Last" and Lastname "First".
        /// </summary>
        public Contact(string fullname, string email): this()
        {
            if (!string.IsNullOrEmpty(fullname))
            {
                string[] names = fullname.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (names.Length > 1)
                {
                    this.Firstname = names[0].Trim();
                    this.Lastname = string.Join(" ", names, 1, names.Length - 1);
                }
                else if (names.Length == 1)
                {
                    // A fullname made only of separators, such as " , ", yields zero tokens and
                    // sets no name.
                    this.Lastname = names[0];
                }
            }
            /// Also ensures that the email will contain no upper-case characters :
            this.EAddress = email.ToLower();
        }

        /// <summary>
        /// Names are stored exactly as given, null included; only the address is lowercased.
        /// </summary>
        public Contact(string firstname,string lastname, string email):this()
        {
            this.Firstname = firstname;
            this.Lastname = lastname;
            this.EAddress = email.ToLower();

       }

        /// <summary>
        /// Unlike the string constructors, this one does not lowercase the address, and its
        /// empty-address check runs only after ERUtils.XmlSkipElement has been called.
        /// </summary>
        public Contact(XmlReader reader, string elementName) : this()
        {
            ERUtils.XmlVerifyCurrentElement(reader, elementName);

            Firstname = reader.GetAttribute("firstname");
            Lastname = reader.GetAttribute("lastname");
            EAddress = reader.GetAttribute("address");

            ERUtils.XmlSkipElement(reader);

            if (string.IsNullOrEmpty(EAddress))
            {
                throw new ArgumentNullException("address", "contact must have an address");
            }
        }

        /// <summary>
        /// "contact" matches the element name written by WriteToXml(XmlWriter).
        /// </summary>
        public Contact(XmlReader reader): this(reader, "contact")
        {
        } //Contact ctor

         
        /// <summary>
        /// The cast picks the (fullname, email) overload; an untyped null would be ambiguous with
        /// the (XmlReader, string) constructor.
        /// </summary>
        public Contact(string email):this((string)null, email) 
        {
            
        } //Contact ctor
         
        
        /// <summary>
        /// The e-mail test runs first, so a string that passes both tests becomes a plain Contact;
        /// a string that passes neither yields null.
        /// </summary>
        public  static Contact NewFromEAddress(string eAddress)
        {
            if (IsEmailValid(eAddress))
            {
                return new Contact(eAddress);
            }
            if (DomainContact.IsDomainValid(eAddress))
            {
                return new DomainContact(eAddress);
            }
            

            return null;

        }

        /// <summary>
        /// Reads the address from slot Prop.EAddress (index 2) and passes the same array to the
        /// chosen constructor; a non-string in that slot makes the cast throw.
        /// </summary>
        public static Contact NewFromEAddress(object[] storage)
        {
            string sAddress = (string)storage[(int) Contact.Prop.EAddress];
            
            if (IsEmailValid(sAddress))
            {
                return new Contact(storage);
            }
            if (DomainContact.IsDomainValid(sAddress))
            {
                return new DomainContact(storage);
            }
            
            return null; 

        }

        /// <summary>
        /// Returns null for a missing or empty address before any constructor runs, so the throwing
        /// check in Contact(XmlReader, string) is not reached from here.
        /// </summary>
        public static Contact NewFromEAddress(XmlReader reader, string elemName)
        {
             ERUtils.XmlVerifyCurrentElement(reader, elemName);

            string sAddress = reader.GetAttribute("address");

            if (string.IsNullOrEmpty(sAddress))
                return null;

            if (IsEmailValid(sAddress))
            {
                return new Contact(reader, elemName);
            }
            if (DomainContact.IsDomainValid(sAddress))
            {
                return new DomainContact(reader, elemName);
            }
            
            return null;
        }

        /// <summary>
        /// Sizes the storage to the number of Prop members, three here.
        /// </summary>
        public Contact() : base(new object[Enum.GetValues(typeof(Contact.Prop)).Length]) { }
               

        public Contact(object [] storage): base(storage)
        {

        }

        protected override void EnsureDefaults()
        {
 	        EnsureNonNullDefault((int)Prop.Firstname, string.Empty);
            EnsureNonNullDefault((int)Prop.Lastname, string.Empty);
 	        //no need for a default for mail as there is none
        }

        /// <summary>
        /// Hides the base int indexer with one keyed by Prop, which is cast to the slot index.
        /// </summary>
        public new object this[Prop i]
        {
            get { return base[(int)i]; }
            set { base[(int)i] = value; }
        }

        public string Firstname
        {
            get
            {
                return (string)this[Prop.Firstname];
            }
            set { this[Prop.Firstname] = value; }
        }

        public string Lastname
        {
            get { return (string)this[Prop.Lastname]; }
            set { this[Prop.Lastname] = value; }
        }

        /// <summary>
        /// With an empty Firstname this is Lastname alone; otherwise both are joined by a space, so
        /// Firstname "A" with Lastname "" gives "A ".
        /// </summary>
        public string Fullname
        {

            get
            {
                if (!string.IsNullOrEmpty(this.Firstname))
                {
                    return this.Firstname + " " + this.Lastname;
                }
                return this.Lastname;
            }
        }

        public bool HasName()
        { return(!string.IsNullOrEmpty( this.Fullname)); }
        
        public string EAddress
        {
            get { return (string)this[Prop.EAddress]; }
            set { this[Prop.EAddress] = value; }
        }

        /// <summary>
        /// Requires a non-empty address that matches emailRegex.
        /// </summary>
        public virtual bool IsValid()
        {
            return (!string.IsNullOrEmpty(this.EAddress) && IsEmailValid(this.EAddress));
        }


        /// <summary>
        /// Gives "Name &lt;address&gt;", the form SplitNameAndEmail parses back; when there is no
        /// name, or the name equals the address, it gives the bare address.
        /// </summary>
        public string FullNameAndEAddress
        {
            get
            {
                string strFullName = this.Fullname;
                if (string.IsNullOrEmpty(strFullName) || strFullName == EAddress)
                {
                    return EAddress;
                }
                else
                {
                    return string.Format("{0} <{1}>", strFullName, EAddress);
                }
            }

        } // function fullName() 
          
         
          /// <summary>
          /// Each argument is trimmed and compared to EAddress without regard to case; a null or
          /// blank argument is skipped, and a match on either argument is enough.
          /// </summary>
          public virtual bool MatchesEmail(string sEmail, string sSmtpEmail)
          {
              if (sEmail != null)
              {
                  sEmail = sEmail.Trim();
                  if ((sEmail.Length > 0) && (0 == String.Compare(this.EAddress, sEmail.Trim(), true))) // true for case-insensitive comparison
                  {
                      return true;
                  }
              }

              if (sSmtpEmail != null)
              {
                  sSmtpEmail = sSmtpEmail.Trim();
                  if ((sSmtpEmail.Length > 0) && (0 == String.Compare(this.EAddress, sSmtpEmail.Trim(), true))) // true for case-insensitive comparison
                  {
                      return true;
                  }
              }
              return false;
          }

          /// <summary>
          /// Compares Fullname and EAddress by ordinal, case-sensitive equality. GetHashCode
          /// derives from the same two values, so equal contacts hash alike.
          /// </summary>
          public override bool Equals(object obj)
          {
              // The as cast yields null for a non-Contact, which then fails the null test below.
              Contact aContact = obj as Contact;

              if (object.ReferenceEquals(this, aContact))
              {
                  return true;
              }

              if (aContact != null
                  && this.Fullname == aContact.Fullname
                  && this.EAddress == aContact.EAddress)
              {
                  return true;
              }
              return false;
          }

          // Override the Object.GetHashCode() method
          public override int	GetHashCode()  
          {
              // Null parts hash as the empty string, so a contact with a null Fullname still
              // hashes without throwing.
              return (Fullname ?? string.Empty).GetHashCode() ^ (EAddress ?? string.Empty).GetHashCode();
          }


        /// <summary>
        /// returns a string representation of this, mainly for ToString and for logging
        /// </summary>
        public override string ToString()
        {

            return string.Format("Contact: Fullname={0}; EAddress={1}", Fullname, EAddress);

        }

        #region Xml Serialization methods

        /// <summary>
        /// Empty names are left out, so reading the element back through GetAttribute gives null
        /// for them, while the address attribute is always written.
        /// </summary>
        public virtual void WriteToXml(XmlWriter writer, string elementName)
        {
            writer.WriteStartElement(elementName);

            if (!string.IsNullOrEmpty(Firstname))
            {
                writer.WriteAttributeString("firstname", Firstname);
            }
            if (!string.IsNullOrEmpty(Lastname))
            {
                writer.WriteAttributeString("lastname", Lastname);
            }
            writer.WriteAttributeString("address", EAddress);

            writer.WriteEndElement();

        }


        public override void WriteToXml(XmlWriter writer)
        {
            WriteToXml(writer, "contact");
        }

        XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema() { return null; }

        /// <summary>
        /// Unlike the XmlReader constructor, this neither verifies the element name nor rejects a
        /// missing address.
        /// </summary>
        void System.Xml.Serialization.IXmlSerializable.ReadXml(XmlReader reader)
        {
            Firstname = reader.GetAttribute("firstname");
            Lastname = reader.GetAttribute("lastname");
            EAddress = reader.GetAttribute("address");
            ERUtils.XmlSkipElement(reader);
        }

        /// <summary>
        /// Writes attributes only, because XmlSerializer writes the enclosing start and end element
        /// around this call.
        /// </summary>
        void System.Xml.Serialization.IXmlSerializable.WriteXml(XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(Firstname)) writer.WriteAttributeString("firstname", Firstname);
            if (!string.IsNullOrEmpty(Lastname)) writer.WriteAttributeString("lastname", Lastname);
            writer.WriteAttributeString("address", EAddress);
        }

       
        #endregion

    } // class Contact
} // namespace
