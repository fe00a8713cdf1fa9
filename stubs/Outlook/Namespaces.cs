// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): not available on this platform.
namespace Microsoft.Office.Interop.Outlook
{
    public interface Application { }
}
