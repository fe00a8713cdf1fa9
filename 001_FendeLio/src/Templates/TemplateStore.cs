using System;
using System.Collections.Generic;
using FendeLio.Statuses;

namespace FendeLio.Templates
{
    /// <summary>The default templates (from the configuration's templates section) and the stored ones.</summary>
    public class TemplateStore : ITemplateStore
    {
        public TemplateStore() { throw new NotImplementedException(); }
        public ICollection<object[]> GetDefaultTemplatesStorage() { throw new NotImplementedException(); }
        public ICollection<object[]> GetTemplatesStorage() { throw new NotImplementedException(); }
        public Template GetTemplate(string name) { throw new NotImplementedException(); }
        public Template GetTemplate(StatusItem item) { throw new NotImplementedException(); }
        public Template UserDefinedDefault { get { throw new NotImplementedException(); } }
    }
}
