/*
 * Holds one process-wide, replaceable ClientInfo that hands out an icon and a lazily created
 * HeadlessMode. Subclasses override GetIcon and install themselves through Instance.
 */
using System.Drawing;

using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common
{
    public class ClientInfo
    {
        private static ClientInfo s_instance = new ClientInfo();

        private HeadlessMode m_headlessInfo = null;

        /// <summary>
        /// The setter swaps in a subclass instance. Null is rejected, so Instance never returns
        /// null.
        /// </summary>
        public static ClientInfo Instance
        {
            get
            {
                return s_instance;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("ClientInfo must not be null");
                }
                s_instance = value;
            }
        }

        /// <summary>
        /// The base class has no icon. Subclasses override this to supply one.
        /// </summary>
        public virtual Icon GetIcon()
        {
            return null;
        }

        /// <summary>
        /// Whether dialogs take the updated look (AdfdiForm.ApplyUpdatedLook). The base class keeps
        /// the classic look; subclasses override this to change it.
        /// </summary>
        public virtual bool UseUpdatedLook
        {
            get { return false; }
        }

        public HeadlessMode Headless
        {
            get
            {
                // The first check skips the lock once the object exists. The second check, under
                // the lock, keeps two threads from each creating their own HeadlessMode.
                if (m_headlessInfo == null)
                {
                    lock (this)
                    {
                        if (m_headlessInfo == null)
                        {
                            m_headlessInfo = new HeadlessMode();
                        }
                    }
                }

                return m_headlessInfo;
            }
        }

        /// <summary>
        /// Protected, so only subclasses can be built and then installed through Instance.
        /// </summary>
        protected ClientInfo() { }
    }
}
