using System;

namespace VAOpsWinNet
{
    // Typed weak reference: lets others hold a page's identity without keeping the page alive

    public class WeakRef<T> where T : class
    {
        private readonly WeakReference m_ref;

        public WeakRef(T target, bool trackResurrection)
        {
            m_ref = new WeakReference(target, trackResurrection);
        }

        ///<summary>
        ///The target, or null once it has been collected
        ///</summary>
        public T Target
        {
            get
            {
                return m_ref.Target as T;
            }
        }

        public bool IsAlive
        {
            get
            {
                return m_ref.IsAlive;
            }
        }
    }
}
