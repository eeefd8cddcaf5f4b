using System;

namespace Melbelor.ZAF.Base.Service
{
    /// <summary>
    /// Hands each application event and its hint (null when none) to every registered listener
    /// </summary>
    public static class EventMediator
    {
        public static event Action<ApplicationEvent, object> EventSent;

        public static void Send (ApplicationEvent applicationEvent)
        {
            Send (applicationEvent, null);
        }

        public static void Send (ApplicationEvent applicationEvent, object hint)
        {
            Action<ApplicationEvent, object> listeners = EventSent;
            if (listeners != null)
            {
                listeners (applicationEvent, hint);
            }
        }
    }
}
