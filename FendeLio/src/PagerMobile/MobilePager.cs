/*
 * Keeps a catalogue of message providers, each a name paired with a mail domain, which can be
 * looked up case-insensitively by either key. The abstract store seeds built-in "standard" entries
 * through InitDefaultProviders, and the mobile and pager subclasses supply those entries. User
 * entries are then added with duplicate checks. A list keeps the entries in insertion order, and
 * two dictionaries index them by name and by domain. XML loading adds user entries through the
 * same Add path, and saving writes back only the non-standard ones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using FendeLio.Contacts;
using FendeLio.Logging;

namespace FendeLio.PagerMobile
{
    public abstract class ProviderStore : IEnumerable<Provider>, IXmlSerializable
    {
        /// <summary>
        /// Holds the providers in insertion order; enumeration and XML output follow this order.
        /// </summary>
        IList<Provider> providers;
        /// <summary>
        /// Both dictionaries use CurrentCultureIgnoreCase, so "Foo" and "FOO" count as the same
        /// key.
        /// </summary>
        Dictionary<string, Provider> providersByName;
        Dictionary<string, Provider> providersByDomain;
        /// <summary>
        /// Counts entries added with standard set to true; WriteToXml subtracts it from Count to
        /// find how many user entries to save.
        /// </summary>
        int standardCount = 0;

        protected abstract void InitDefaultProviders();

        public abstract ProviderType Type
        {
            get;
        }

        public ProviderStore(IList<Provider> providers)
        {
            Initialize(providers);
        }

        protected ProviderStore()
            : this(null)
        {}

        void Initialize(IList<Provider> providers)
        {

            if (providers == null)
                this.providers = new List<Provider>(20);
            else
                this.providers = new List<Provider>(providers.Count);

            // The logger is static, so it is created only by the first store built and shared by
            // all later ones.
            if (log == null)
            {
                log = new ERLogger(typeof(ProviderStore));
            }

            // The dictionaries must exist before InitDefaultProviders runs, because Add writes
            // into them. Defaults are always added before the supplied list, so a supplied entry
            // whose name or domain matches a default is rejected.
            if (providers != null)
            {
                providersByName = new Dictionary<string, Provider>(providers.Count, System.StringComparer.CurrentCultureIgnoreCase);
                providersByDomain = new Dictionary<string, Provider>(providers.Count, System.StringComparer.CurrentCultureIgnoreCase);
                InitDefaultProviders();
                foreach (Provider provider in providers)
                    Add(provider);
            }
            else
            {
                providersByName = new Dictionary<string, Provider>(
                    20, System.StringComparer.CurrentCultureIgnoreCase);
                providersByDomain = new Dictionary<string, Provider>(
                    20, System.StringComparer.CurrentCultureIgnoreCase);
                InitDefaultProviders();
            }
        }

        /// <summary>
        /// Returns null rather than throwing when nothing matches; a null name makes TryGetValue
        /// throw.
        /// </summary>
        public Provider GetByName(string name)
        {
            Provider provider;
            if (!providersByName.TryGetValue(name, out provider))
                return null;
            return provider;
        }

        public Provider GetByDomain(string domain)
        {
            Provider provider;
            if (!providersByDomain.TryGetValue(domain, out provider))
                return null;
            return provider;
        }

        /// <summary>
        /// Standard entries skip the duplicate checks. Dictionary.Add then throws ArgumentException
        /// if a default repeats a name or domain. A user entry is refused, with false, when either
        /// its name or its domain is already taken, even if the other key is new.
        /// </summary>
        protected bool Add(Provider provider, bool standard)
        {
            if (!standard)
            {
                if (providersByName.ContainsKey(provider.Name))
                    return false;
                else if (providersByDomain.ContainsKey(provider.Domain))
                    return false;
            }

            providersByName.Add(provider.Name, provider);
            providersByDomain.Add(provider.Domain, provider);
            providers.Add(provider);
            // Marks the provider with its owning store and standard flag; Provider.Type and
            // IsStandard read these back.
            provider.SetStore(this, standard);
            if (standard)
                standardCount++;
            return true;
        }

        /// <summary>
        /// Public adds are always non-standard, so callers cannot create entries that WriteToXml
        /// would skip.
        /// </summary>
        public bool Add(Provider provider)
        {
            return Add(provider, false);
        }

        public bool Remove(Provider provider)
        {
            Provider nameProv, domainProv;
            // Removes only when the name entry and the domain entry are one and the same object. A
            // provider whose name and domain belong to two different stored entries is left alone,
            // and the method returns false.
            if ( providersByName.TryGetValue(provider.Name, out nameProv) &&
                 providersByDomain.TryGetValue(provider.Domain, out domainProv) &&
                 object.ReferenceEquals(nameProv, domainProv) )
            {
                providersByName.Remove(provider.Name);
                providersByDomain.Remove(provider.Domain);
                providers.Remove(provider);
                // Uses the flag set by SetStore at Add time to keep standardCount in step.
                if (provider.IsStandard())
                    standardCount--;
                return true;
            }
            return false;
        }

        public int Count
        {
            // Counts every entry, defaults included; the name dictionary has one key per stored
            // provider.
            get { return providersByName.Count; }
        }

        public int StandardCount
        {
            get { return standardCount; }
        }

        #region IEnumerable<Provider> Members

        public IEnumerator<Provider> GetEnumerator()
        {
            return providers.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return providers.GetEnumerator();
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Expects the reader on an element named after the lower-cased Type, for example "mobile"
        /// for ProviderType.Mobile. Depth is saved so the reader can be moved to that element's end
        /// afterwards.
        /// </summary>
        public void LoadFromXml(XmlReader reader)
        {
            ERUtils.XmlVerifyCurrentElement(reader, Type.ToString().ToLower());
            int top = reader.Depth;
            if (!reader.IsEmptyElement)
            {
                ERUtils.XmlMoveToNext(reader);
                // Reads provider children one after another. An entry without a name or domain
                // throws ArgumentNullException and is skipped. A duplicate is silently refused by
                // Add. The loop stops only when ERXmlNotFoundException escapes from reading the
                // next child.
                for (;;)
                {
                    try
                    {
                        Add(new Provider(reader));
                    }
                    catch (System.ArgumentNullException)
                    {}
                    catch (ERXmlNotFoundException)
                    {
                        break;
                    }
                }
                ERUtils.XmlReadUpToElementEnd(reader, top);
            }
            else
                ERUtils.XmlMoveToNext(reader);
        }

        /// <summary>
        /// With the ten mobile defaults plus two added entries, n is 12 - 10 = 2, and only those
        /// two are written. When n is zero, no element is written at all.
        /// </summary>
        public void WriteToXml(XmlWriter writer)
        {
            int n = Count - StandardCount;
            if (n > 0) {
                writer.WriteStartElement(Type.ToString().ToLower());
                writer.WriteAttributeString("count", n.ToString());

                foreach (Provider p in providers)
                    if ( ! p.IsStandard())
                        p.WriteToXml(writer);

                writer.WriteEndElement();
            }
        }

        #endregion // IXmlSerializable Members


        static ERLogger log;
    }


    public class MobileProviderStore : ProviderStore
    {
        public MobileProviderStore(IList<Provider> providers) : base(providers) {}
        public MobileProviderStore() {}

        /// <summary>
        /// Each call passes standard as true; after this runs, StandardCount is 10 for the mobile
        /// store.
        /// </summary>
        protected override void InitDefaultProviders()
        {
            Add(new Provider("AT&T Wireless", "mmode.com"), true);
            Add(new Provider("Cingular", "mobile.mycingular.com"), true);
            Add(new Provider("Nextel", "messaging.nextel.com"), true);
            Add(new Provider("Qwest", "qwestmp.com"), true);
            Add(new Provider("Sprint PCS", "messaging.sprintpcs.com"), true);
            Add(new Provider("T-Mobile", "tmomail.net"), true);
            Add(new Provider("Verizon", "vtext.com"), true);
            Add(new Provider("Virgin Mobile Canada", "vmobile.ca"), true);
            Add(new Provider("Virgin Mobile U.S.A.", "vmobl.com"), true);
            Add(new Provider("Vodacom South Africa", "voda.co.za"), true);
        }

        public override ProviderType Type
        {
            get { return ProviderType.Mobile; }
        }
    }


    public class PagerProviderStore : ProviderStore
    {
        public PagerProviderStore(IList<Provider> providers) : base(providers) {}
        public PagerProviderStore() {}

        /// <summary>
        /// Seven pager defaults, so StandardCount starts at 7 for this store.
        /// </summary>
        protected override void InitDefaultProviders()
        {
            Add(new Provider("Alltel", "altelmessage.com"), true);
            Add(new Provider("Americtel Paging", "paging.acswireless.com"), true);
            Add(new Provider("Metrocall", "page.metrocall.com"), true);
            Add(new Provider("Skytel", "skytel.com"), true);
            Add(new Provider("TSR Wireless", "alphame.com"), true);
            Add(new Provider("Verizon Wireless", "msg.myvzw.com"), true);
            Add(new Provider("WebLink Wireless", "airmessage.net"), true);
        }

        public override ProviderType Type
        {
            get { return ProviderType.Pager; }
        }
    }


    public class Provider : ERCommonStorage
    {
        /// <summary>
        /// Allocates one storage slot per Prop value; the private indexer maps each Prop to its
        /// slot.
        /// </summary>
        public Provider(string name, string domain) : base(System.Enum.GetValues(typeof(Prop)).Length) {
            this[Prop.Name] = name;
            this[Prop.Domain] = domain;
        }

        public Provider(object[] storage) : base(storage) {}

        /// <summary>
        /// Reads the name and domain attributes, then skips the whole element before checking them.
        /// This way the reader has already moved past a bad entry when the exception reaches
        /// LoadFromXml.
        /// </summary>
        public Provider(XmlReader reader) : base(System.Enum.GetValues(typeof(Prop)).Length)
        {
            ERUtils.XmlVerifyCurrentElement(reader, "provider");

            this[Prop.Name] = reader.GetAttribute("name");
            this[Prop.Domain] = reader.GetAttribute("domain");

            ERUtils.XmlSkipElement(reader);

            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Domain))
                throw new System.ArgumentNullException("name|domain", "Neither name nor domain can be null. Ignored");
        }

        protected override void EnsureDefaults()
        {}

        /// <summary>
        /// Converts a Prop member to its integer slot in the base storage.
        /// </summary>
        private object this[Prop id]
        {
            get { return base[(int)id]; }
            set { base[(int)id] = value; }
        }

        /// <summary>
        ///  Ex.: Verizon
        /// </summary>
        public string Name
        {
            get { return (string)this[Prop.Name]; }
        }

        /// <summary>
        ///  Ex.: vtext.com
        /// </summary>
        public string Domain
        {
            get { return (string)this[Prop.Domain]; }
        }

        public ProviderStore Store {
            get { return store; }
        }
        internal void SetStore(ProviderStore store, bool standard) {
            this.store = store;
            this.standard = standard;
        }

        /// <summary>
        /// A provider that was never added to a store reports NotInStore; otherwise it takes the
        /// Type of the store that added it.
        /// </summary>
        public ProviderType Type
        {
            get
            {
                if (store == null)
                    return ProviderType.NotInStore;
                return store.Type;
            }
        }

        public bool IsStandard()
        {
            return standard;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Besides needing a non-empty name and domain, the domain must also pass
        /// DomainContact.IsDomainValid. Add and the XML constructor do not call this method.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Name)
                   && !string.IsNullOrEmpty(Domain)
                   && DomainContact.IsDomainValid(Domain);
        }

        #region IXmlSerializable Members
        /// <summary>
        /// Writes an empty provider element with name and domain attributes, the same shape the XML
        /// constructor reads.
        /// </summary>
        public override void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("provider");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("domain", Domain);
            writer.WriteEndElement();
        }
        #endregion // IXmlSerializable Members


        private ProviderStore store;
        private bool standard;
    }
}
