using System;
using System.Runtime.InteropServices.ComTypes;
using FendeLio;
using Outlook = Microsoft.Office.Interop.Outlook;

// local interop add- in(for Office2003) 
namespace Outlook2003
{
//##################### some help types ####################

// ApplicationEvents_11_SinkHelper declaration 
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public sealed class ApplicationEvents_11_SinkHelper : ApplicationEvents_11
{
    // event ItemSend implementation
    public void ItemSend(object Item, ref bool Cancel) 
    {    } 

    // event NewMail implementation
    public void NewMail() 
    {    } 

    // event Reminder implementation
    public void Reminder(object Item) 
    {    } 

    // event OptionsPagesAdd implementation
    public void OptionsPagesAdd(object Pages) 
    {    } 

    // event Startup implementation
    public void Startup() 
    {    } 

    // event Quit implementation
    public void Quit() 
    {    } 

    // event AdvancedSearchComplete implementation
    public void AdvancedSearchComplete(object SearchObject) 
    {    } 

    // event AdvancedSearchStopped implementation
    public void AdvancedSearchStopped(object SearchObject) 
    {    } 

    // event MAPILogonComplete implementation
    public void MAPILogonComplete() 
    {    } 

    // event NewMailEx implementation
    internal ApplicationEvents_11_NewMailExEventHandler m_NewMailExDelegate = null;
    /// <summary>
    /// Forwards the event only when a handler was attached by ApplicationEvents2003.Attach.
    /// </summary>
    public void NewMailEx(string EntryIDCollection) 
    {
        if(m_NewMailExDelegate!=null) 
            m_NewMailExDelegate(EntryIDCollection);
    } 
} //ApplicationEvents_11_SinkHelper


//#########################    ApplicationEvents class    #########################


/// <summary>
/// ApplicationEvents class implements Microsoft.Office.Interop.Outlook._ApplicationEvents_11 event with name - NewMailEx.
/// </summary>
class ApplicationEvents2003 : IDisposable
{
    /// <summary>
    /// Module name to use for DebugSupport 
    /// </summary>
    private const string dbgMODULENAME = "ApplicationEvents2003";
    // COM DLL interface IIDs and main Class CLSIDs
    private const string STR_GUID_EVENTS_11 = "0006302C-0000-0000-C000-000000000046";

    /// <summary>
    /// Raised when new mail arrives
    /// </summary>
    public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
    
    //The following fileds are used to mantain data for the Connection Point 
    //Protocol to provide incoming calls Advise/Unadvise support.
    

    private IConnectionPoint m_cpEvents11 = null;
    /// <summary>
    /// A cookie of 0 means no Advise is active, which Detach checks before calling Unadvise.
    /// </summary>
    private int m_cookieEvents11 = 0;
    private ApplicationEvents_11_SinkHelper m_sinkEvents11 = null;
    
    /// <summary>
    /// ApplicationEvents constructor - initialization routine
    /// </summary>
    public ApplicationEvents2003(Outlook.Application oOutlook)
    {
        Attach(oOutlook);
    }
    /// <summary>
    /// Attaches event sinks to the given Outlook OLE server instance
    /// </summary>
    /// <param name="oOutlook">The Outlook application instance</param>
    private void Attach(Outlook.Application oOutlook)
    {
        Guid guidEvents_11 = new Guid (STR_GUID_EVENTS_11);
        

        IConnectionPointContainer cpCon = null;
        
        try 
        {
            m_sinkEvents11 = new ApplicationEvents_11_SinkHelper();
            
            m_sinkEvents11.m_NewMailExDelegate = new ApplicationEvents_11_NewMailExEventHandler(OnNewMailEx);
            
            
            // The Outlook application must expose IConnectionPointContainer; otherwise the cast
            // throws and Attach cleans up and rethrows.
            cpCon = (IConnectionPointContainer) (oOutlook);
            
            cpCon.FindConnectionPoint (ref guidEvents_11,out  m_cpEvents11);
            
            m_cpEvents11.Advise (m_sinkEvents11,out m_cookieEvents11);
        }
        catch 
        {
            // Undoes any partial setup so a failed Attach leaves no live advise or connection
            // point.
            Detach ();
            throw;
        }
    }
    /// <summary>
    /// Detaches event sinks from the currently connected Outlook OLE server instance
    /// </summary>
    private void Detach()
    {
        // Unadvise errors are logged and ignored so the connection point is still released.
        if (m_cookieEvents11 != 0) 
        {
            //stop handling events
            if(m_cpEvents11 != null) 
            {
                try 
                {
                    m_cpEvents11.Unadvise( m_cookieEvents11);
                } 
                catch(Exception e) 
                {
                    Globals.logError("ApplicationEvents2003.Detach", e);
                }
                
            }
            m_cookieEvents11=0;
        }
        
        //release m_cpEvents11
        if(m_cpEvents11 != null) 
        {
            try 
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_cpEvents11);
            } 
            catch(Exception e) 
            {
                Globals.logError("ApplicationEvents2003.Detach", e);
            }
            finally
            {
                m_cpEvents11 = null;
            }
            
        }
        // Dropping the sink also drops its delegate to this object.
        m_sinkEvents11 = null;
    }


    public void Dispose()
    {
        Detach();
    }


    /* --------- NewMailEx event handler: Open -------- */
    private void OnNewMailEx(string EntryIDCollection)
    {
        if (NewMailEx != null)
        {
            NewMailEx(EntryIDCollection);
        }
    }
}//end of the ApplicationEvents class
}
