namespace peldavik.windows.dzfp.Contract.Event
{
    /// <summary>
    /// Events one window raises for another.
    /// </summary>
    public class EventMgr
    {
        public static readonly EventMgr GEventMgr = new EventMgr();

        public static EventMgr GetInstance()
        {
            return GEventMgr;
        }

        public LoginEvent loginEvent { get; } = new LoginEvent();
    }
}
