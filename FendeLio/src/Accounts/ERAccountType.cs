/*
 * Names three kinds of account: internal, non-Outlook and Outlook.
 */
namespace FendeLio.Accounts
{
    public enum ERAccountType { Internal, NonOutlook, Outlook };
}
