/*
 * Routes key presses in a window to registered keyboard commands. KBCommandManager hooks the
 * window's PreviewKeyDown, so shortcuts are seen before the focused control handles them. It runs
 * the first enabled command, in a section that is not disabled, whose gesture matches the key and
 * modifiers, then marks the key handled. A command either calls a delegate, moves focus to an
 * element, or presses a button or toggles a check box through its automation peer, optionally
 * after an OK/Cancel question. Closing the window cleans up every command and unhooks both
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace VASnippetEditor
{
    class KBCommandManager
    {
        /// <summary>
        /// Commands grouped by section name; a section is created the first time Add sees it.
        /// </summary>
        Dictionary<string, List<KBCommand>> m_cmds;
        /// <summary>
        /// The key handler skips any section named here; callers change the list through
        /// DisabledSections.
        /// </summary>
        List<string> m_disabled_sections;
        Window m_wnd;

        public KBCommandManager(Window wnd)
        {
            m_cmds = new Dictionary<string, List<KBCommand>>();
            m_disabled_sections = new List<string>();
            m_wnd = wnd;

            m_wnd.PreviewKeyDown += m_wnd_PreviewKeyDown;
            m_wnd.Closed += m_wnd_Closed;
        }

        void m_wnd_Closed(object sender, System.EventArgs e)
        {
            Cleanup();
        }

        /// <summary>
        /// Clears each command's gestures and references, then detaches from the window, so the
        /// manager does nothing after the window closes.
        /// </summary>
        void Cleanup()
        {
            foreach (var kv in m_cmds)
            {
                foreach (var c in kv.Value)
                {
                    c.Cleanup();
                }
            }

            m_cmds.Clear();
            m_disabled_sections.Clear();

            if (m_wnd != null)
            {
                m_wnd.PreviewKeyDown -= m_wnd_PreviewKeyDown;
                m_wnd.Closed -= m_wnd_Closed;
                m_wnd = null;
            }
        }

        public List<string> DisabledSections { get { return m_disabled_sections; } }

        /// <summary>
        /// Duplicates are not checked: the same command or gesture can be added to several
        /// sections, and only the first match found runs.
        /// </summary>
        public KBCommand Add(string section, KBCommand cmd)
        {
            List<KBCommand> kbc_list;

            if (!m_cmds.TryGetValue(section, out kbc_list))
            {
                kbc_list = new List<KBCommand>();
                m_cmds[section] = kbc_list;
            }

            kbc_list.Add(cmd);

            return cmd;
        }

        public KBCommand AddFocus(string section, UIElement elm, params string[] gestures)
        {
            return Add(section, new KBFocusCommand(elm, gestures));
        }

        public KBCommand AddClick(string section, UIElement elm, string prompt, params string[] gestures)
        {
            return Add(section, new KBClickCommand(elm, prompt, gestures));
        }

        public KBCommand AddFunc(string section, Func<bool> func, Func<bool> enabled_func, params string[] gestures)
        {
            return Add(section, new KBFuncCommand(func, enabled_func, gestures));
        }

        /// <summary>
        /// Stops at the first match, so at most one command runs per key press. If none matches,
        /// the event stays unhandled and reaches the focused control.
        /// </summary>
        void m_wnd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            foreach (var kv in m_cmds)
            {
                if (DisabledSections.Contains(kv.Key)) continue;

                foreach (var c in kv.Value)
                {
                    if (!c.Enabled) continue;

                    // When Alt is held, WPF reports Key.System and puts the real key in SystemKey,
                    // so Alt+F arrives here as F.
                    Key key = (e.Key != Key.System ? e.Key : e.SystemKey);
                    if (c.Matches(key, Keyboard.Modifiers))
                    {
                        c.Exec();
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
    }

    abstract class KBCommand
    {
        public KBCommand(params KeyGesture[] gestures)
        {
            m_kg_list.AddRange(gestures);
        }

        /// <summary>
        /// Strings are parsed with KeyGestureConverter; for example, "Ctrl+S" becomes Key.S with
        /// ModifierKeys.Control.
        /// </summary>
        public KBCommand(params string[] gestures)
        {
            KeyGestureConverter gc = new KeyGestureConverter();
            foreach (var s in gestures)
            {
                m_kg_list.Add(gc.ConvertFromString(s) as KeyGesture);
            }
        }

        protected List<KeyGesture> m_kg_list = new List<KeyGesture>();

        public abstract bool Enabled { get; }
        public abstract bool Exec();

        public virtual List<KeyGesture> Gestures
        {
            get { return m_kg_list; }
        }

        /// <summary>
        /// Modifiers must match exactly: a Ctrl+S gesture does not match when Ctrl+Shift+S is
        /// pressed.
        /// </summary>
        public virtual bool Matches(Key key, ModifierKeys modifiers)
        {
            if (!Enabled) return false;

            foreach (var g in m_kg_list)
            {
                if (g.Key == key && modifiers == g.Modifiers) return true;
            }

            return false;
        }

        /// <summary>
        /// After this the gesture list is null, so the command must not be matched again; the
        /// manager clears its dictionary in the same pass.
        /// </summary>
        public virtual void Cleanup()
        {
            m_kg_list.Clear();
            m_kg_list = null;
        }
    }

    class KBFuncCommand : KBCommand
    {
        public KBFuncCommand(Func<bool> func, Func<bool> enabled_func, params KeyGesture[] gestures)
            : base(gestures)
        {
            m_func = func;
            m_enabled_func = enabled_func;
        }

        public KBFuncCommand(Func<bool> func, Func<bool> enabled_func, params string[] gestures)
            : base(gestures)
        {
            m_func = func;
            m_enabled_func = enabled_func;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            m_func = null;
            m_enabled_func = null;
        }

        Func<bool> m_func;
        Func<bool> m_enabled_func;

        /// <summary>
        /// enabled_func decides when it is given; otherwise the command is enabled exactly when
        /// func is set.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (m_enabled_func != null) return m_enabled_func();
                return (m_func != null);
            }
        }

        /// <summary>
        /// Returns the delegate's own result, or false when the command is disabled.
        /// </summary>
        public override bool Exec()
        {
            if (!Enabled) return false;
            return m_func();
        }
    }

    class KBFocusCommand : KBCommand
    {
        public KBFocusCommand(UIElement elm, params KeyGesture[] gestures)
            : base(gestures)
        {
            m_elm = elm;
        }

        public KBFocusCommand(UIElement elm, params string[] gestures)
            : base(gestures)
        {
            m_elm = elm;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            m_elm = null;
        }

        UIElement m_elm;

        public override bool Enabled
        {
            get
            {
                if (m_elm != null)
                {
                    return m_elm.IsEnabled;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false when the element is missing or disabled; otherwise asks the element to
        /// take focus and returns true.
        /// </summary>
        public override bool Exec()
        {
            if (!Enabled) return false;
            if (m_elm.IsEnabled)
            {
                m_elm.Focus();
            }
            return m_elm.IsEnabled;
        }
    }

    class KBClickCommand : KBCommand
    {
        public KBClickCommand(UIElement elm, string prompt, params KeyGesture[] gestures)
            : base(gestures)
        {
            m_elm = elm;
            m_prompt = prompt;
        }

        public KBClickCommand(UIElement elm, string prompt, params string[] gestures)
            : base(gestures)
        {
            m_elm = elm;
            m_prompt = prompt;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            m_elm = null;
        }

        UIElement m_elm;
        string m_prompt;

        public override bool Enabled
        {
            get
            {
                if (m_elm != null)
                {
                    return m_elm.IsEnabled;
                }
                return false;
            }
        }

        /// <summary>
        /// Invoking through the automation peer raises the button's Click as a user press would.
        /// The result is the element's IsEnabled, so a cancelled prompt, or an element that is
        /// neither a Button nor a CheckBox, still returns true.
        /// </summary>
        public override bool Exec()
        {
            if (!Enabled) return false;
            if (m_elm.IsEnabled)
            {
                if (m_elm is Button)
                {
                    ButtonAutomationPeer peer = new ButtonAutomationPeer(m_elm as Button);
                    IInvokeProvider button_invoke = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                    bool exec = true;
                    // With a non-empty prompt, answering Cancel skips the action; a null or empty
                    // prompt runs it straight away.
                    if (!string.IsNullOrEmpty(m_prompt) && MessageBoxResult.Cancel == MessageCenter.ShowQuestion(m_prompt, MessageBoxButton.OKCancel))
                    {
                        exec = false;
                    }
                    if (exec) button_invoke.Invoke();
                }
                else if (m_elm is CheckBox)
                {
                    CheckBoxAutomationPeer peer = new CheckBoxAutomationPeer(m_elm as CheckBox);
                    IToggleProvider checkbox_toggle = peer.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                    bool exec = true;
                    if (!string.IsNullOrEmpty(m_prompt) && MessageBoxResult.Cancel == MessageCenter.ShowQuestion(m_prompt, MessageBoxButton.OKCancel))
                    {
                        exec = false;
                    }
                    if (exec) checkbox_toggle.Toggle();
                }
            }
            return m_elm.IsEnabled;
        }
    }

    /// <summary>
    /// Adapts two delegates to ICommand; the command parameter is ignored.
    /// </summary>
    public class RelayCommand : ICommand
    {
        System.Func<bool> m_can_exec;
        System.Action m_action;

        public RelayCommand(Action action, Func<bool> can_exec)
        {
            m_can_exec = can_exec;
            m_action = action;
        }

        public void Cleanup()
        {
            m_can_exec = null;
            m_action = null;
        }

        #region ICommand Members

        /// <summary>
        /// A null can_exec, including after Cleanup, makes the command always executable.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (m_can_exec == null) return true;
            return m_can_exec();
        }

        public event System.EventHandler CanExecuteChanged;

        /// <summary>
        /// Does nothing once Cleanup has cleared the action.
        /// </summary>
        public void Execute(object parameter)
        {
            if (m_action != null) m_action();
        }

        #endregion
    }
}
