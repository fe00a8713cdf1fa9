using System;
using System.Configuration;
using System.Xml;

namespace FendeLio.Templates
{
    /// <summary>Configuration element representing text template.</summary>
    public sealed class TemplateTextConfigurationElement : ConfigurationElement
	{
        /// <summary>
        /// Stays empty when the element has no text content.
        /// </summary>
        private string innerText = String.Empty;

        public TemplateTextConfigurationElement() : base() { }

        /// <summary>
        /// The element holds only text or CDATA, which the base class does not read (.NET rejects
        /// it, Mono skips it), so the text is read here and the reader left after the element.
        /// Example: &lt;text&gt;&lt;![CDATA[Hello]]&gt;&lt;/text&gt; gives InnerText "Hello".
        /// </summary>
        protected override void DeserializeElement(XmlReader reader, bool serializeCollectionKey)
        {
            innerText = reader.ReadElementContentAsString();
        }

        /// <summary>Text of the template - as used in status items</summary>
        public string InnerText
        {
            get { return innerText; }
        }
    }
} // ns
