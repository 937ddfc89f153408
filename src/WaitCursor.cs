/*
 * Shows the WPF wait cursor for as long as an instance lives and restores whatever override was
 * active before on Dispose, so it fits a using block.
 */
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Input;
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }

        #endregion
    }
