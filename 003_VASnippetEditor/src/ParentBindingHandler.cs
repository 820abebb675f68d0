using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

using Microsoft.VisualBasic;



namespace VASnippetEditor {
	/// <summary>
	/// User controls that are not in the visual tree usually need an input binding somewhere in the window to actually
	/// work for the corresponding hotkey, as soon as the user control is deleted this input binding needs to be removed
	/// to prevent accumulating hotkeys. The best way is to save a reference in another control that's always there, e.g. in
	/// MainWindow, and override OnVisualParentChanged which will get called on deletion of the user control (but not during
	/// construction).
	/// </summary>
	class ParentBindingHandler : UserControl {
		Window m_window;
		InputBinding m_input_binding;
		public ParentBindingHandler(Window window, InputBinding input_binding) {
			this.m_window = window;
			this.m_input_binding = input_binding;
			this.Width = 1;
			this.Height = 1;
		}

		public void RemoveKeyBinding() {
			m_window.InputBindings.Remove(m_input_binding);
		}
		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			if (oldParent != null)
				RemoveKeyBinding();
			base.OnVisualParentChanged(oldParent);
		}
	}
}
