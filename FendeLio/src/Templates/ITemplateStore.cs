/*
 * Looks up a template either by name or by status item. Because both overloads take reference
 * types, a bare null argument is ambiguous between them and needs a cast.
 */
using System.Collections.Specialized;
using FendeLio.Statuses;
using FendeLio.Settings;
using FendeLio.Utilities;
using FendeLio.Logging;
using Actions = System.Collections.Specialized.NotifyCollectionChangedAction;

namespace FendeLio.Templates
{
    public interface ITemplateStore
    {
        Template GetTemplate(string name);
        Template GetTemplate(StatusItem item);
    }

}
