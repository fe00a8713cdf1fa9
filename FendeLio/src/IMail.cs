/*
 * Describes a sendable mail with sender, recipient, subject and header lines.
 */
using System.Net.Mail;

namespace FendeLio
{    
    public interface IMail
    {
        string From { get; set; }
        string To { get; set; }
        string Subject { get; set; }
        string[] Headers { get; set; }

        void Send();
    }
}
