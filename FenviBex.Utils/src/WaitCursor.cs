/*
 * Sets the application-wide override cursor to the wait cursor on construction and puts back the
 * earlier override on Dispose, so nested using blocks restore the cursors in reverse order.
 */
using System;
using System.Windows.Input;

namespace FenviBex.Common
{
    /// <summary>
    /// Shows the wait cursor while it lives.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor m_previousCursor;

        public WaitCursor()
        {
            m_previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = m_previousCursor;
        }
    }
}
