using System.Collections.Specialized;
using FendeLio.Application;
using FendeLio.Utilities;
using Actions = System.Collections.Specialized.NotifyCollectionChangedAction;
