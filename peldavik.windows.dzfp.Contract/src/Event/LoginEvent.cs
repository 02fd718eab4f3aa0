namespace peldavik.windows.dzfp.Contract.Event
{
    /// <summary>
    /// Asks the login window to log in now (after a restart); its handler says whether it did.
    /// </summary>
    public class LoginEvent
    {
        public delegate bool LogonHandler();

        public event LogonHandler OnLogonEvent;

        public bool DoLogon()
        {
            return OnLogonEvent?.Invoke() ?? false;
        }
    }
}
