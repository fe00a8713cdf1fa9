/*
 * Checks that a new TemplateStore is filled from the configuration: the Busy template's text and
 * version, the count of two default templates, and UserDef as the user-defined default.
 */
using FendeLio.Templates;
using Xunit;

namespace Tests.Core
{
    public class TemplateTests
    {
        [Fact]
        public void DefaultTemplatesComeFromTheConfiguration()
        {
            TemplateStore store = new TemplateStore();
            Assert.Equal("Dear %ToName%, I am busy.", store.GetTemplate("Busy").Text);
            Assert.Equal(2L, store.GetTemplate("Busy").Version);
            Assert.Equal(2, store.GetDefaultTemplatesStorage().Count);
            Assert.Equal("UserDef", store.UserDefinedDefault.Name);
        }
    }
}
