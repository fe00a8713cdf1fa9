using System.Collections.Specialized;
using FendeLio.Statuses;
using FendeLio.Accounts;
using FendeLio.Utilities;
using Actions = System.Collections.Specialized.NotifyCollectionChangedAction;
using Outlook = Microsoft.Office.Interop.Outlook;
