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
        /// The base class rejects text or CDATA content with ConfigurationErrorsException. That
        /// node's value is kept, the reader moves past it, and parsing resumes. Example:
        /// &lt;text&gt;&lt;![CDATA[Hello]]&gt;&lt;/text&gt; gives InnerText "Hello".
        /// </summary>
        protected override void DeserializeElement(XmlReader reader, bool serializeCollectionKey)
        {
            // Mono's base skips the text content instead of rejecting it, so plain content is read here.
            if (!reader.HasAttributes)
            {
                innerText = reader.ReadElementContentAsString();
                return;
            }
            try
            {
                base.DeserializeElement(reader, serializeCollectionKey);
            }
            catch (ConfigurationErrorsException)
            {
                if (reader.HasValue && (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text))
                {
                    // Keep Value of a CDATA and Text nodes instead of default XmlReader error.
                    innerText = reader.Value;

                    // Proceed to next node.
                    reader.Read();

                    // Continue deserializing.
                    base.DeserializeElement(reader, serializeCollectionKey);
                }
            }
        }

        /// <summary>Text of the template - as used in status items</summary>
        public string InnerText
        {
            get { return innerText; }
        }
    }
} // ns
