namespace Melbelor.ZAF.Base.Service
{
    /// <summary>
    /// Carries the object that an event is about
    /// </summary>
    public class NZCBaseSEventHint<T>
    {
        private T m_item;

        public NZCBaseSEventHint (T item)
        {
            m_item = item;
        }

        public T Item
        {
            get
            {
                return m_item;
            }
        }
    }
}
