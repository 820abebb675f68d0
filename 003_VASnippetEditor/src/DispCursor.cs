/*
 * Overrides the application-wide mouse cursor for a scope: Create saves the current override and
 * sets the new one, and Dispose restores the saved one, so nested uses unwind in order.
 */
using System.Windows.Input;
using System;

namespace VASnippetEditor
{
	public class DispCursor : IDisposable
	{
		private Cursor m_prev_cursor;

		private DispCursor(Cursor cursor)
		{
			// Set the wait cursor
			this.m_prev_cursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = cursor;
		}

		public void Dispose()
		{
			// Restore the old cursor
            Mouse.OverrideCursor = this.m_prev_cursor;
        }

		public static IDisposable Create(Cursor cursor)
		{
			return new DispCursor(cursor);
		}

	}

}
