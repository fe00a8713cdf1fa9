using System;
using System.Collections.Generic;
using System.Configuration;
using FendeLio.Statuses;

namespace FendeLio.Templates
{
    /// <summary>
    /// The default templates, from the "templates" section of the program's configuration file:
    /// one per standard status, and "UserDef", the model for user statuses. The user's own
    /// templates live in the add-in's template folder, not here.
    /// </summary>
    public class TemplateStore : ITemplateStore
    {
        public const string SECTION_NAME = "templates";
        public const string USERDEF_NAME = "UserDef";

        private readonly Dictionary<string, Template> defaults = new Dictionary<string, Template>();

        /// <summary>Without the section, or without UserDef in it, an empty UserDef stands in.</summary>
        public TemplateStore()
        {
            TemplatesConfigurationSectionHandler section = ConfigurationManager.GetSection(SECTION_NAME) as TemplatesConfigurationSectionHandler;
            if (section != null && section.Templates != null)
                for (int i = 0; i < section.Templates.Count; ++i)
                {
                    TemplateConfigurationElement e = section.Templates[i];
                    defaults[e.Name] = new Template(e.Name, e.Title, e.Version, e.Text == null ? "" : e.Text.InnerText);
                }
            if (!defaults.ContainsKey(USERDEF_NAME))
                defaults[USERDEF_NAME] = new Template(USERDEF_NAME, "", 0, "");
        }

        public ICollection<object[]> GetDefaultTemplatesStorage()
        {
            return StorageOf(defaults.Values);
        }

        /// <summary>The templates stored over the defaults: none are kept on this side.</summary>
        public ICollection<object[]> GetTemplatesStorage()
        {
            return new List<object[]>();
        }

        private static ICollection<object[]> StorageOf(ICollection<Template> templates)
        {
            List<object[]> res = new List<object[]>(templates.Count);
            foreach (Template t in templates)
                res.Add(t.CommonStorage);
            return res;
        }

        /// <summary>The default template of that name, or null.</summary>
        public Template GetTemplate(string name)
        {
            Template t;
            return name != null && defaults.TryGetValue(name, out t) ? t : null;
        }

        /// <summary>The status's template; a status without one gets the UserDef text under its caption.</summary>
        public Template GetTemplate(StatusItem item)
        {
            return GetTemplate(item.Name) ?? new Template(item.Name, item.Caption, UserDefinedDefault.Text);
        }

        public Template UserDefinedDefault { get { return defaults[USERDEF_NAME]; } }
    }
}
