using System;
using System.Xml;

namespace FendeLio.Accounts
{
	/// <summary>
	/// View over a slice of a shared storage array starting at startIndex; writes go straight to
	/// the array and fire no modified event.
	/// </summary>
	public abstract class AccountServer
	{
		public enum Prop
		{
			/// <summary>
			/// Order fixes the slot offsets: Server at startIndex, Port at +1, Username at +2,
			/// Password at +3.
			/// </summary>
			Server, Port, Username, Password
		}

		protected object []storage;
		protected int startIndex;
		
		internal AccountServer(object[] storage, int startIndex)
		{
			this.storage = storage;
			this.startIndex = startIndex;
		}
		
		/// The XML element name used for this account server type.
		public abstract string XmlElementName { get; }
		
		/// The default port used for this account server type.
		public abstract int DefaultPort { get; }

		/// Have we specified any values in the account server storage?
		public abstract bool IsSpecified();

		/// The default getter/setter for the account server.
		/// Same as \this[i] in ERCommonStorage
		public object this[Prop i]
		{
			get { return storage[startIndex + (int)i]; }
			set { storage[startIndex + (int)i] = value; }
		}
		
		/// Same as \this[i] in ERCommonStorage
		public object this[int i]
		{
			get { return storage[startIndex + i]; }
			set { storage[startIndex + i] = value; }
		}

		/// Server (hostname) for this server type
		public string Server 
		{ 
			get { return (string)this[Prop.Server]; }
			set { this[Prop.Server] = value; }
		}
		
		/// Port that should be used for this server type
		public int Port 
		{ 
			get 
			{ 
				// An empty port slot reads as DefaultPort, but WriteToXml writes a port only when
				// the slot is set, so the default is never persisted.
				return this[Prop.Port] == null ? 
						this.DefaultPort : 
						(int)(this[Prop.Port]); 
			}
			set { this[Prop.Port] = value; }
		}
		
		/// The username for this account server
		public string Username 
		{ 
			get { return (string)this[Prop.Username]; }
			set { this[Prop.Username] = value; }
		}
		
		/// The password used to authenticate with the account server
		public string Password 
		{ 
			get { return (string)this[Prop.Password]; }
			set { this[Prop.Password] = value; }
		}

		
		/// Helper function for the inherited classes - checks if there are some values
		/// in the storage with index [startIndex, startIndex + count).
		protected bool IsSpecified(int count)
		{
			// count becomes the exclusive end index, e.g. startIndex 10 and 4 props checks slots
			// 10 to 13.
			count = startIndex + count;
			
			for (int i = startIndex; i < count; ++i)
				if (storage[i] != null) return true;
			return false;
		}


		/// read/write account server information from/to XML
		internal void ReadFromXml(XmlReader reader)
		{
			ERUtils.XmlVerifyCurrentElement(reader, XmlElementName);

			Server = reader.GetAttribute("server");
			// A missing or non-numeric port attribute leaves the previous port value in place.
			try { Port = int.Parse(reader.GetAttribute("port")); }
			catch {	}
			Username = reader.GetAttribute("username");
			Password = reader.GetAttribute("password");
			
			ReadMoreFromXml(reader);
            // Moves the reader past this element, so the caller continues at the next sibling.
            ERUtils.XmlSkipElement(reader);
		}

		/// Allows you to incorporate any special attributes on a given account server
		/// type. For example, the smtp server could have an authentication setting (use smtp auth).
		protected virtual void ReadMoreFromXml(XmlReader reader) { }

		public virtual void WriteToXml(XmlWriter writer)
		{
			// Servers with every slot empty write no element at all.
			if (IsSpecified())
			{
				writer.WriteStartElement(XmlElementName);

                if (this[Prop.Server] != null) writer.WriteAttributeString("server", Server);
                if (this[Prop.Port] != null) writer.WriteAttributeString("port", Port.ToString());
                if (this[Prop.Username] != null) writer.WriteAttributeString("username", Username);
                if (this[Prop.Password] != null) writer.WriteAttributeString("password", Password); 

				WriteMoreToXml(writer);
				writer.WriteEndElement();
			}
		}

		/// Allow incorporation of special attributes, whenever the account server is
		/// written in XML format.
		protected virtual void WriteMoreToXml(XmlWriter writer) { }
	}
	
	/// POP3 server values. Stored in a common storage from
	/// <value>startIndex</value> onwards.
	public class PopServer : AccountServer
	{
		// all of our properties are stored in the AccountServer base class
		internal PopServer(object[] storage, int startIndex) : base(storage, startIndex) { }
		
		/// <summary>
		/// Checks the four base slots only.
		/// </summary>
		public override int DefaultPort { get { return 110; } }
		public override string XmlElementName { get { return "pop"; } }
		
		public override bool IsSpecified()
		{
			return IsSpecified(Enum.GetValues(typeof(AccountServer.Prop)).Length);
		}
	}
	
	/// SMTP server values. Stored in a common storage from
	/// <value>startIndex</value> onwards.
	public class SmtpServer : AccountServer
	{
		/// <summary>
		/// Extends the base slots with UseAuth at +4 and SSL at +5; the storage needs six slots
		/// from startIndex.
		/// </summary>
		public new enum Prop
		{
			Server = 0, Port = 1, Username = 2, Password = 3, UseAuth = 4, SSL = 5
		}
		
		// all of our properties are stored in the AccountServer base class
		internal SmtpServer(object[] storage, int startIndex) : base(storage, startIndex) { }

		/// <summary>
		/// The default depends on SSL: 465 when set, 25 otherwise.
		/// </summary>
		public override int DefaultPort { get { return SSL ? 465 : 25; } }
		public override string XmlElementName { get { return "smtp"; } }
		
		public override bool IsSpecified()
		{
			return IsSpecified(Enum.GetValues(typeof(SmtpServer.Prop)).Length);
		}

		/// Same as \this[i] in AccountServer, for the SMTP specific fields
		public object this[Prop i]
		{
			get { return storage[startIndex + (int)i]; }
			set { storage[startIndex + (int)i] = value; }
		}
		
		/// Do we use authentication for this SMTP server?
		public bool UseAuth
		{
			// Null or any non-true value reads as false.
			get { return true.Equals(this[Prop.UseAuth]); }
			set { this[Prop.UseAuth] = value; }
		}

		/// Do we use ssl (standard smtp port is tcp 25; with SSL it is 465).
		public bool SSL
		{
			get { return true.Equals(this[Prop.SSL]); }
			set { this[Prop.SSL] = value; }
		}

		protected override void ReadMoreFromXml(XmlReader reader)
		{
			// Only "1" means true; a missing attribute stores false, not null, so the value is
			// written back later as "0".
			UseAuth = "1".Equals(reader.GetAttribute("auth"));
			SSL = "1".Equals(reader.GetAttribute("ssl"));
		}

		protected override void WriteMoreToXml(XmlWriter writer)
		{
            if (this[Prop.UseAuth] != null) writer.WriteAttributeString("auth", UseAuth ? "1" : "0");
            if (this[Prop.SSL] != null) writer.WriteAttributeString("ssl", SSL ? "1" : "0");
		}
	}

	public class AccountStore
	{
		public AccountStore() { }
	}
}
