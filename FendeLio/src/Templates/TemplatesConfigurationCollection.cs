/*
 * Holds the template entries of the templates section as a map keyed by each element's Name. Child
 * elements are recognised only by the tag "template" and become TemplateConfigurationElement
 * instances.
 */
using System;
using System.Configuration;

namespace FendeLio.Templates
{
    /// <summary>Represents a configuration of elements <c>templates</c> inside the
    /// configuration element<c>templates</c> (and contains a list of templates).</summary>
    public sealed class TemplatesConfigurationCollection : ConfigurationElementCollection
	{
        public TemplatesConfigurationCollection() 
            : base() { }

        public override ConfigurationElementCollectionType CollectionType
        {
            // BasicMap lets entries appear directly as child elements, with no add, remove or
            // clear tags.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new TemplateConfigurationElement();
        }

        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            return new TemplateConfigurationElement(elementName);
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            TemplateConfigurationElement confTempl = element as TemplateConfigurationElement;
            // The key is the template name, so lookups by key go by Name.
            return confTempl.Name;
        }

        protected override bool IsElementName(string elementName)
        {
            // Null, empty or any other tag name returns false, so only template tags become
            // entries.
            return (!String.IsNullOrEmpty(elementName) && elementName == "template");
        }

        public TemplateConfigurationElement this[int index]
        {
            // Looks up by position rather than by key.
            get { return BaseGet(index) as TemplateConfigurationElement; }
        }

        /// <summary>
        /// Returning false lets the collection be changed at runtime.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }
	}
} // ns
