/*
 * Exposes the templates section; the unnamed default-collection property places template elements
 * directly inside the section element, with no wrapping collection element.
 */
using System.Configuration;
using FendeLio.Templates;

namespace FendeLio.Templates
{
    /// <summary>Central templates configuration element (group <c>templates</c>).</summary>
    public sealed class TemplatesConfigurationSectionHandler : ConfigurationSection
    {
        public TemplatesConfigurationSectionHandler() : base() { }

        /// <summary><c>templates</c> composite collection of templates.</summary>
        [ConfigurationProperty("", IsRequired = true, IsKey = false, IsDefaultCollection = true)]
        public TemplatesConfigurationCollection Templates
        {
            // The empty string is the key of that default collection.
            get { return base[""] as TemplatesConfigurationCollection; }
            set { base[""] = value; }
        }
    }
} // ns
