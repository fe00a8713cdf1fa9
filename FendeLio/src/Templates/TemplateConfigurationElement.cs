/*
 * Maps one template entry of the configuration onto typed properties, each read and written
 * through the base ConfigurationElement indexer under its attribute name. The name attribute is
 * required and is the element's key, title is required, version falls back to -1 when absent, and
 * text is a required child element whose content TemplateTextConfigurationElement reads.
 */
using System;
using System.Configuration;

namespace FendeLio.Templates
{
    /// <summary>Configuration element representing a single template.</summary>
    public sealed class TemplateConfigurationElement : ConfigurationElement
    {
        public TemplateConfigurationElement() : base() { }

        /// <summary>
        /// Sets only the key; TemplatesConfigurationCollection uses this when it creates an element
        /// by name.
        /// </summary>
        public TemplateConfigurationElement(string name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>A name property = primary key</summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>A title of template. :-)</summary>
        [ConfigurationProperty("title", IsRequired = true)]
        public string Title
        {
            get { return (string)this["title"]; }
            set { this["title"] = value; }
        }

        /// <summary>Template version.</summary>
        [ConfigurationProperty("version", DefaultValue = -1)]
        public int Version
        {
            // The unboxing cast to int holds because the declared property type is int, so both
            // the parsed attribute and the default come back as int.
            get { return (int)this["version"]; }
            set { this["version"] = value; }
        }

        /// <summary>Template text element :-)</summary>
        [ConfigurationProperty("text", IsRequired=true)]
        public TemplateTextConfigurationElement Text
        {
            get { return (TemplateTextConfigurationElement)this["text"]; }
            set { this["text"] = value; }
        }
    }
} // ns
