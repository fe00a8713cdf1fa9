/*
 * Command words compared, ignoring case, with a mail's first token; Unrecognized means none
 * matched.
 */
using System.Net.Mail;
using FendeLio;

namespace FendeLio.Messages
{
    public enum MailCommands
    {
        Unrecognized,
        ChangeStatus,
        TurnOffOutlook,
        GetLicense
    };
}
