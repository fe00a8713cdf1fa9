namespace FendeLio.AddinComm
{
    /// <summary>
    /// Connection can be closed by us (by Disconnect() call) or by the other side or 
    /// because of some error. We can differentiate the cases based on 
    /// \p ResponsibleSide field.
    /// 
    /// N.b. ResponsibleSide will be set to meaningful in the most common case where termination
    /// message has been sent (while Disconnect() call is blocked). In such case, we can control
    /// our own termination functionality based on who started termination.
    /// 
    /// !!!CAUSION!!! Termination is something that is very usual and not an error!
    /// </summary>
    public class ConnTerminatedException : ERException
    {
        /// <summary>
        /// Indicates WhoOrWhereEverFault
        /// </summary>
        public readonly AddinCommMode ResponsibleSide;

        /// <summary>
        /// Contructs valid state
        /// </summary>
        /// <param name="responsibleSide">Who terminated conn</param>
        public ConnTerminatedException(AddinCommMode responsibleSide)
            : base("Connection was terminated by the " + ((responsibleSide == AddinCommMode.CLIENT) ? "client" : "server"))
        {
            // Lets the catcher choose its shutdown path by which side started termination. The
            // base message already names that side.
            ResponsibleSide = responsibleSide;
        }
    }
}
