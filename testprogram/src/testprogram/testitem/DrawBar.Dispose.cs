using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using pelrevan;
using BriteFen;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// The handle is only stored and returned; nothing in this class reads it.
        /// </summary>
        public IntPtr WindowHandle {
            get { return m_WindowHandle; }
            set { m_WindowHandle = value; }
        }

        /// <summary>
        /// disposing true runs CleanUp before the base releases its resources; the finally makes sure the
        /// base still disposes if CleanUp throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) // True: being call by user or system, need to clean resource
            {
                try
                {
                    CleanUp();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else // False: being call by CLR, resource of unmanaged object was freed, free your resource only
            {
                base.Dispose(false);
            }
        }
    }
}
