using FendeLio.Contacts;

namespace EROLAddin
{
    /// <summary>The chosen address book entries as contacts (the rest is in OlAddressBook.cs).</summary>
    partial class OlAddressBook
    {
        private void ExtractContacts(Redemption.AddressEntry entry)
        {
            string address = string.IsNullOrEmpty(entry.SMTPAddress) ? entry.Address : entry.SMTPAddress;
            contacts.Add(new Contact(entry.Name, address));
        }
    }
}
