/*
 * Declares a delegate matching NewMailEx, receiving its entry-ID string.
 */
namespace Outlook2003
{
    internal delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
}
