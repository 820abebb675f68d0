/*
 * Records a text box's selection start and length when constructed; every read of TextBox puts
 * that selection back before returning the box.
 */
using System.Windows.Controls;

namespace VASnippetEditor
{
	internal class TextBoxSelectionSaver
	{
		private TextBox tb;
		private int sel_start;
		private int sel_len;

		internal TextBoxSelectionSaver(TextBox tb)
		{
			this.tb = tb;
			this.sel_start = tb.SelectionStart;
			this.sel_len = tb.SelectionLength;
		}

		internal TextBox TextBox
		{
			get
			{
				this.tb.SelectionStart = this.sel_start;
				this.tb.SelectionLength = this.sel_len;
				return this.tb;
			}
		}
	}
}
