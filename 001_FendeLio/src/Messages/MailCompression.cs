using System;
using System.Collections.Generic;

namespace FendeLio.Messages
{
    /// <summary>A way to shorten a forwarded text (for mobile and pager gateways), by level.</summary>
    public class MailCompression
    {
        public static MailCompression None { get { throw new NotImplementedException(); } }
        public static IList<MailCompression> Compressions { get { throw new NotImplementedException(); } }
        public static MailCompression ConvertFrom(MailCompressionLevel level) { throw new NotImplementedException(); }
        public static MailCompression ConvertFrom(int level) { throw new NotImplementedException(); }
        public static MailCompression ConvertFrom(int? level) { throw new NotImplementedException(); }
        public static explicit operator int(MailCompression c) { throw new NotImplementedException(); }

        public string String { get { throw new NotImplementedException(); } }
        public MailCompressionLevel Level { get { throw new NotImplementedException(); } }
        public string Compress(string text) { throw new NotImplementedException(); }
    }
}
