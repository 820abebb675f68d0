/*
 * Hosts a .NET-built options page inside a native property-sheet window and links the two through
 * window messages. The native parent passes its window handle to InitializePage, which builds and
 * hooks the page's content and adds the page to a shared static registry; the hook then feeds
 * messages to OnMessage. OnMessage maps registered page messages to the public events and keeps
 * cached parent values, such as active state and help-on-hover, up to date. Any other message goes
 * to optional sub-handlers until one claims it. WM_DESTROY runs a one-time teardown that raises
 * PageCleanup, releases subscribers, sub-handlers, hook and help, and removes the page from the
 * registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace VAOpsWinNet
{
    // This class is the base for .NET implemented Visual Assist options pages

    public abstract class VaOpsPageBase : IMessageHandler
    {
        // Internal state

        private bool		m_initialized = false;
        /// <summary>
        /// Hook returned by HookContent; it is set only when InitializePage succeeds, and EndHook
        /// releases it during WM_DESTROY cleanup.
        /// </summary>
        private INativeWindowHook       m_hook = null;
        /// <summary>
        /// Cached active state. Null means not yet known, so IsActive asks the parent; SET_ACTIVE
        /// and KILL_ACTIVE overwrite it directly.
        /// </summary>
        private bool?		m_active = null;
        /// <summary>
        /// Cached help-on-hover flag. SET_ACTIVE fills it from wParam, and KILL_ACTIVE resets it to
        /// null so the next read queries the parent again.
        /// </summary>
        private bool?		m_show_help_on_hover = null;
        /// <summary>
        /// Browser host window handle, fetched from the parent on the first read of
        /// WebBrowserParentHandle and kept for the page's life.
        /// </summary>
        private IntPtr?		m_hWnd_html_parent = null;
        private HtmlHelp    m_html_help;
        /// <summary>
        /// Parent page window that every query, setting and help message is sent to; it is zero
        /// until InitializePage runs.
        /// </summary>
        private IntPtr      m_hWnd_page = IntPtr.Zero;
        private WeakRef<VaOpsPageBase>	m_identity;
        /// <summary>
        /// Sub-handlers consulted in list order for messages OnMessage does not claim itself.
        /// Cleanup sets the list to null, after which Handlers returns null.
        /// </summary>
        private List<IMessageHandler>   m_message_handlers = new List<IMessageHandler>();

        // Public constructable

        protected VaOpsPageBase()
        {
            // Help is bound to this page before TrackFinalization runs. That virtual call happens
            // inside the base constructor, so an override executes before the derived constructor
            // body and must not rely on fields that body sets.
            m_html_help = new HtmlHelp(this);

            // Track object's life time

            TrackFinalization();
        }

        // Public events

        ///<summary>
        ///Dispatched after the parent window has initialized the page 
        ///</summary>
        public event EventHandler PageInitialized;

        ///<summary>
        ///Tab has just been activated (PSN_SETACTIVE analog)
        ///</summary>
        public event EventHandler PageActivated;

        ///<summary>
        ///Tab is going to be deactivated (moving away from this tab - PSN_KILLACTIVE analog)
        ///</summary>
        public event EventHandler PageDeactivated;

        ///<summary>
        ///Either OK or Apply button has been pressed.
        ///</summary>
        public event EventHandler PageApply;

        ///<summary>
        ///Options have been / are going to be closed (PSN_QUERYCANCEL / PSN_RESET analog). User clicked Cancel button.
        ///</summary>
        public event EventHandler PageCleanup;

        ///<summary>
        ///Input focus is about to change to a different child control in this tab.  Use to validate data.
        ///</summary>
        public event EventHandler BeforeKeyboardFocus;

        ///<summary>
        ///Hovering over a control and needing tooltip
        ///</summary>
        public event EventHandler<HtmlTipEventArgs> HtmlTip;

        ///<summary>
        ///Accel key pressed, waiting inside a modal loop to see if more accel keys are being typed
        ///Note: Setting args.handled = false will make the page not update the current accel key value
        ///</summary>
        public event EventHandler<AccessKeyEventArgs> PendingAccessKey;

        ///<summary>
        ///About to navigate the web browser control to a new URL (or a new page was loaded)
        ///Note: Setting args.handled to true will prevent browser from changing the current URL, and set the Cancel flag to disable default handling 
        ///</summary>
        public event EventHandler<BrowserNavigatingEventArgs> BrowserNavigating;

        ///<summary>
        ///Browser control has navigated to a new URL or a new page was loaded
        ///</summary>
        public event EventHandler<BrowserNavigatedEventArgs> BrowserNavigated;

        // Public properties

        public bool IsActive
        {
            get
            {
                // The parent is asked only while no cached value exists, and a nonzero reply means
                // active. Once SET_ACTIVE or KILL_ACTIVE has arrived, the cache answers without a
                // message.
                if (!m_active.HasValue)
                {
                    m_active = GetPageValue("IsActive") != IntPtr.Zero;
                }
                return m_active.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Set once at the start of WM_DESTROY handling and never cleared, so a repeated WM_DESTROY
        /// skips the teardown.
        /// </summary>
        public bool InCleanup
        {
            get;
            private set;
        }

        public IntPtr Handle
        {
            get
            {
                return m_hWnd_page;
            }
        }

        public WeakRef<VaOpsPageBase> Identity
        {
            get
            {
                // Created lazily and cached, so repeated reads return the same wrapper until
                // cleanup nulls the field.
                if (m_identity == null)
                {
                    m_identity = new WeakRef<VaOpsPageBase>(this, false);
                }
                return m_identity;
            }
        }

        // Public properties to get IE hosting page accessor

        public IntPtr WebBrowserParentHandle
        {
            get
            {
                if (!m_hWnd_html_parent.HasValue)
                {
                    // The parent is queried only once. A zero reply is cached too, so a page
                    // without a browser host never asks again.
                    m_hWnd_html_parent = GetPageValue("HtmlParent");
                }
                return m_hWnd_html_parent.GetValueOrDefault();
            }
        }

        public bool IsMouseOverBrowser
        {
            get
            {
                IntPtr hWnd = this.WebBrowserParentHandle;
                if (hWnd != IntPtr.Zero)
                {
                    // The window under the cursor counts as over the browser when it is the host
                    // itself or any window nested in it. With no host, or no window at that point,
                    // the result is false.
                    IntPtr hWndMouse = NativeMethods.WindowFromPoint(System.Windows.Forms.Control.MousePosition);
                    if (hWndMouse != IntPtr.Zero)
                    {
                        return (hWndMouse == hWnd || NativeMethods.IsChild(hWnd, hWndMouse));
                    }
                }
                return false;
            }
        }

        // Overrides to implement

        protected virtual void	TrackFinalization()							{ }
        /// <summary>
        /// GetCapture reports capture held only by a window of the calling thread, so capture held
        /// by another thread reads as false.
        /// </summary>
        public virtual bool     IsMouseCaptured()                           { return (NativeMethods.GetCapture() != IntPtr.Zero); }

        // Virtuals to override

        protected abstract IntPtr CreateContent(IntPtr parent);
        protected abstract INativeWindowHook HookContent(IntPtr content);

        // Protected accessors
        public INativeWindowHook Hook
        {
            get
            {
                return m_hook;
            }
        }

        protected IntPtr	GetPageValue(string name)
        {
            // Sends the name as a string with the GET_VALUE message and returns the parent's raw
            // reply. Callers read it either as zero versus nonzero or as a window handle.
            return NativeMethods.SendStringMessageW(m_hWnd_page, WM_VAOPTSPAGE.GET_VALUE, IntPtr.Zero, name);
        }

        public object GetSetting(string name)
        {
            object value = null;
            // The setting name and a by-reference value slot go to the parent, which fills the
            // slot; the result is whatever object the slot holds afterwards.
            NativeMethods.SendStringMessageRefVariantW(m_hWnd_page, WM_VAOPTSPAGE.GET_SETTING, ref value, name);
            return value;
        }

        public void SetSetting(string name, object value)
        {
            // Uses the same message shape as GetSetting, with the slot pre-filled by the value to
            // store.
            NativeMethods.SendStringMessageRefVariantW(m_hWnd_page, WM_VAOPTSPAGE.SET_SETTING, ref value, name);
        }

        public void AddHelpItem(HtmlHelpItem item)
        {
            m_html_help.AddItem(item);
        }

        public bool ShowHelpOnHover
        {
            get
            {
                if (!m_show_help_on_hover.HasValue)
                {
                    // Read from the parent only when nothing is cached. After KILL_ACTIVE that
                    // stays true until the next SET_ACTIVE arrives.
                    m_show_help_on_hover = GetPageValue("HelpOnHover") != IntPtr.Zero;
                }
                return m_show_help_on_hover.GetValueOrDefault();
            }
        }

        public virtual int HtmlTipHoverTime
        {
            get
            {
                // Default hover delay for HTML tips; subclasses can override this virtual
                // property.
                return 500;
            }
        }

        /// <summary>
        /// Subscribers see the tip first and may rewrite FileName or OnHover. Unless one of them
        /// sets Handled, the possibly rewritten values go to ShowHelp; a handler that sets Handled
        /// to true suppresses the parent's help display.
        /// </summary>
        internal void OnHtmlTipInternal(object target, string helpFile, bool on_hover)
        {
            HtmlTipEventArgs args = new HtmlTipEventArgs()
            {
                Target = target,
                OnHover = on_hover,
                FileName = helpFile,
                Handled = false
            };
            OnHtmlTip(this, args);
            if (!args.Handled)
            {
                this.ShowHelp(args.FileName, args.OnHover);
            }
        }

        public void ShowHelp(string helpFile, bool on_hover)
        {
            // The hover flag travels as wParam 1 or 0, and the help file name travels as the
            // string payload.
            NativeMethods.SendStringMessageW(m_hWnd_page, WM_VAOPTSPAGE.SHOW_HELP, (IntPtr)(on_hover ? 1 : 0), helpFile);
        }

        // Notification from parent

        protected virtual void OnPageInitialized(object sender, EventArgs args)
        {
            if (this.PageInitialized != null)
            {
                this.PageInitialized(sender, args);
            }
        }

        protected long		InitializePage(long parent)
        {
            // The page handle is stored before CreateContent, so content creation can already
            // query the parent through GetPageValue and the settings calls.
            m_hWnd_page = new IntPtr(parent);

            IntPtr hWnd = CreateContent(m_hWnd_page);
            if (hWnd != IntPtr.Zero)
            {
                // Only a content window that was both created and hooked gets registered. If
                // either step yields nothing, 0 is returned and the page stays out of s_pages,
                // though the parent handle remains stored.
                m_hook = HookContent(hWnd);
                if (m_hook != null)
                {
                    m_hook.BeginHook();
                    // Registration happens after BeginHook, under the same lock that cleanup uses
                    // for removal.
                    lock (s_pages)
                    {
                        s_pages.Add(this);
                    }
                    // The parent receives the content window handle widened to 64 bits.
                    return hWnd.ToInt64();
                }
            }
            return (0);
        }

        // Protected properties

        protected List<IMessageHandler> Handlers
        {
            get
            {
                // Returns the live list, so subclasses add sub-handlers to it directly; after
                // cleanup it is null.
                return m_message_handlers;
            }
        }

        // Protected fields
        protected HtmlHelp HtmlHelp
        {
            get
            {
                return m_html_help;
            }
        }

        // Virtual event dispatchers for subclasses

        public virtual void OnHtmlTip(object sender, HtmlTipEventArgs args)
        {
            if (this.HtmlTip != null)
            {
                this.HtmlTip(sender, args);
            }
        }

        public virtual void OnPageActivated(object sender, EventArgs args)
        {
            if (this.PageActivated != null)
            {
                this.PageActivated(sender, args);
            }
        }

        public virtual void OnPageDeactivated(object sender, EventArgs args)
        {
            if (this.PageDeactivated != null)
            {
                this.PageDeactivated(sender, args);
            }
        }

        public virtual void OnPageApply(object sender, EventArgs args)
        {
            if (this.PageApply != null)
            {
                this.PageApply(sender, args);
            }
        }

        public virtual void OnPageCleanup(object sender, EventArgs args)
        {
            if (this.PageCleanup != null)
            {
                this.PageCleanup(sender, args);
            }
        }

        public virtual void OnBeforeKeyboardFocus(object sender, EventArgs args)
        {
            if (this.BeforeKeyboardFocus != null)
            {
                this.BeforeKeyboardFocus(sender, args);
            }
        }

        public virtual IntPtr OnPendingAccessKey(object sender, char accessKey)
        {
            if (this.PendingAccessKey != null)
            {
                AccessKeyEventArgs args = new AccessKeyEventArgs()
                {
                    AccessKey = accessKey,
                    Handled = false
                };
                this.PendingAccessKey(this, args);
                // A subscriber that sets Handled makes the parent receive 1. With no subscribers,
                // or none that sets Handled, the parent receives 0.
                return (IntPtr)(args.Handled ? 1 : 0);
            }
            return IntPtr.Zero;
        }
        
        public virtual IntPtr OnBrowserNavigating(object sender, IntPtr lpBOOL_Navigate, IntPtr lpcWStr_URL)
        {
            if (this.BrowserNavigating != null)
            {
                // The parent's pointer holds a 32-bit BOOL meaning navigate, and zero becomes
                // Cancel = true. Example: BOOL 1 gives Cancel false; if a subscriber then sets
                // Cancel and Handled, 0 is written back and 1 is returned. Without Handled, the
                // BOOL is left untouched and 0 is returned.
                BrowserNavigatingEventArgs args = new BrowserNavigatingEventArgs()
                {
                    Url = Marshal.PtrToStringUni(lpcWStr_URL),
                    Cancel = (Marshal.ReadInt32(lpBOOL_Navigate) == 0),
                    Handled = false
                };
                this.BrowserNavigating(this, args);
                if (args.Handled)
                {
                    Marshal.WriteInt32(lpBOOL_Navigate, args.Cancel ? 0 : 1);
                    return (IntPtr)(1);
                }
            }
            return IntPtr.Zero;
        }

        public virtual void OnBrowserNavigated(object sender, IntPtr hWnd_view, IntPtr iDisp_document)
        {
            if (this.BrowserNavigated != null)
            {
                // The document arrives as an interface pointer and is wrapped as a managed COM
                // object for subscribers; the view handle is passed on unchanged.
                BrowserNavigatedEventArgs args = new BrowserNavigatedEventArgs()
                {
                    View = hWnd_view,
                    DomDocument = Marshal.GetObjectForIUnknown(iDisp_document)
                };
                this.BrowserNavigated(this, args);
            }
        }

        /// <summary>
        /// Drops every subscriber so that the page's delegates no longer reference them. Cleanup
        /// calls this only after PageCleanup has been raised.
        /// </summary>
        protected virtual void ClearEventHandlers()
        {
            PageInitialized = null;
            PageActivated = null;
            PageDeactivated = null;
            PageApply = null;
            PageCleanup = null;
            BeforeKeyboardFocus = null;
            HtmlTip = null;
            PendingAccessKey = null;
            BrowserNavigating = null;
            BrowserNavigated = null;
        }

        // Static functions

        protected static List<VaOpsPageBase>	s_pages = new List<VaOpsPageBase>();

        /// <summary>
        /// Searches the registry that InitializePage fills and cleanup empties. List.Find returns
        /// the first page matching the predicate, or null when none does.
        /// </summary>
        public static VaOpsPageBase Find(Predicate<VaOpsPageBase> match)
        {
            if (s_pages != null)
            {
                return s_pages.Find(match);
            }
            return null;
        }

        public static IEnumerable<VaOpsPageBase> Pages
        {
            get
            {
                // Exposes the registry list itself rather than a copy, so enumeration sees later
                // additions and removals.
                return s_pages;
            }
        }

        // Message Common handlers

        public virtual IntPtr OnMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Messages from parent property sheet
            if (msg == (int)WM_VAOPTSPAGE.INITIALIZED)
            {
                // INITIALIZED returns without setting handled and without consulting the
                // sub-handlers.
                this.OnPageInitialized(this, EventArgs.Empty);
                return IntPtr.Zero;
            }

            if (msg == (int)WM_VAOPTSPAGE.SET_ACTIVE)
            {
                // Activation overwrites the cached state directly, and a nonzero wParam means
                // help-on-hover is on. Later reads of IsActive and ShowHelpOnHover then need no
                // message.
                m_active = true;
                m_show_help_on_hover = (wParam != IntPtr.Zero);
                handled = true;
                this.OnPageActivated(this, EventArgs.Empty);
                return IntPtr.Zero;
            }

            if (msg == (int)WM_VAOPTSPAGE.KILL_ACTIVE)
            {
                m_active = false;
                m_show_help_on_hover = null;
                handled = true;
                this.OnPageDeactivated(this, EventArgs.Empty);
                return IntPtr.Zero;
            }

            if (msg == (int)WM_VAOPTSPAGE.APPLY)
            {
                handled = true;
                this.OnPageApply(this, EventArgs.Empty);
                return IntPtr.Zero;
            }

            if (msg == (int)WM_VAOPTSPAGE.BEFORE_KB_FOCUS)
            {
                handled = true;
                this.OnBeforeKeyboardFocus(this, EventArgs.Empty);
                return IntPtr.Zero;
            }

            if (msg == (int)WM_VAOPTSPAGE.ACCESS_KEY)
            {
                handled = true;
                // The key code arrives in wParam and is narrowed to a char; the reply from
                // OnPendingAccessKey goes back to the parent.
                return OnPendingAccessKey(this, (char)wParam.ToInt32());
            }

            if (msg == (int)WM_VAOPTSPAGE.NAVIGATED)
            {
                handled = true;
                this.OnBrowserNavigated(this, wParam, lParam);
                return IntPtr.Zero;
            }

            if (msg == (int)WM_VAOPTSPAGE.ALLOW_NAVIGATE)
            {
                handled = true;
                // wParam points at the navigate BOOL and lParam at the URL string. The 1-or-0
                // reply tells the parent whether the BOOL was rewritten.
                return OnBrowserNavigating(this, wParam, lParam);
            }

            // Message from our hook to clean up

            if (msg == (uint)NativeMethods.WindowMessages.WM_DESTROY)
            {
                // Prevent more than one message from attempting cleanup

                if (!this.InCleanup)
                {
                    // Teardown order matters: PageCleanup is raised while subscribers are still
                    // attached, and only after that are they cleared.
                    this.InCleanup = true;

                    // We are going to clean up all of our state so that
                    // the VAssistX .NET language can gracefully exit

                    this.OnPageCleanup(this, EventArgs.Empty);
                    this.ClearEventHandlers();

                    if (m_message_handlers != null)
                    {
                        // Dispose
                        foreach (IMessageHandler handler in m_message_handlers)
                        {
                            // Each sub-handler receives the WM_DESTROY itself as its signal to
                            // dispose, whatever the others set in handled.
                            handler.OnMessage(hWnd, msg, wParam, lParam, ref handled);
                        }
                        m_message_handlers.Clear();
                        m_message_handlers = null;
                    }

                    if (m_hook != null)
                    {
                        // The hook is ended after the sub-handlers have run, so they still see a
                        // hooked window during their own cleanup.
                        m_hook.EndHook();
                        m_hook = null;
                    }

                    if (m_html_help != null)
                    {
                        m_html_help.Cleanup();
                        m_html_help = null;
                    }

                    // Remove from list

                    lock (s_pages)
                    {
                        // The removal happens under the registry lock, and after it the page can
                        // no longer be found through Find or Pages.
                        if (s_pages.Count > 0)
                        {
                            s_pages.Remove(this);
                        }
                    }

                    m_identity = null; // Stop people from accessing it
                }

                // WM_DESTROY always returns zero and never reaches the sub-handler loop below,
                // even when it repeats after cleanup.
                return IntPtr.Zero;
            }

            // Message handler for optional sub-message handlers
            if (!handled && this.Handlers != null && this.Handlers.Count > 0)
            {
                // Sub-handlers are tried in order only if nothing has claimed the message yet. The
                // first one to set handled supplies the result; if none does, zero is returned.
                IntPtr result = IntPtr.Zero;
                foreach (IMessageHandler handler in this.Handlers)
                {
                    result = handler.OnMessage(hWnd, msg, wParam, lParam, ref handled);

                    if (handled)
                    {
                        return result;
                    }
                }
            }

            return IntPtr.Zero;
        }

        // Internal

        protected class WM_VAOPTSPAGE
        {
            /// <summary>
            /// Message IDs come from RegisterWindowMessage by name, so their values are assigned at
            /// run time and match those of any other module registering the same names. Being
            /// static readonly, they are set when this class is first used.
            /// </summary>
            public static readonly uint ACCESS_KEY			    = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_ACCESS_KEY");
            public static readonly uint ALLOW_NAVIGATE			= NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_ALLOW_NAVIGATE");
            public static readonly uint APPLY				    = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_APPLY");
            public static readonly uint APPLY_SIZE              = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_APPLY_SIZE");
            public static readonly uint BEFORE_KB_FOCUS		    = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_BEFORE_KB_FOCUS");
            public static readonly uint GET_SETTING              = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_GET_SETTING");
            public static readonly uint GET_VALUE			    = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_GET_VALUE");
            public static readonly uint INITIALIZED			    = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_INITIALIZED");
            public static readonly uint KILL_ACTIVE			    = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_KILL_ACTIVE");
            public static readonly uint NAVIGATED               = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_NAVIGATED");
            public static readonly uint SET_ACTIVE			    = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_SET_ACTIVE");
            public static readonly uint SET_SETTING              = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_SET_SETTING");
            public static readonly uint SHOW_HELP               = NativeMethods.RegisterWindowMessage("WM_VAOPTSPAGE_SHOW_HELP");
        }

        // Notification event args

        public class BrowserNavigatingEventArgs : EventArgs
        {
            /// <summary>
            /// Url is the target address. Cancel starts true when the parent's BOOL is zero, and
            /// Handled decides whether Cancel is written back.
            /// </summary>
            public string           Url;
            public bool             Cancel;
            public bool             Handled;
        }

        public class HtmlTipEventArgs : EventArgs
        {
            /// <summary>
            /// When Handled stays false, ShowHelp receives FileName and OnHover as the subscribers
            /// left them.
            /// </summary>
            public object           Target;
            public bool             OnHover;
            public string           FileName;
            public bool             Handled;
        }

        public class BrowserNavigatedEventArgs : EventArgs
        {
            /// <summary>
            /// View is the window handle from the NAVIGATED message's wParam; DomDocument is the
            /// COM object wrapped from its lParam.
            /// </summary>
            public IntPtr           View;
            public object           DomDocument;
        }

        public class AccessKeyEventArgs : EventArgs
        {
            /// <summary>
            /// AccessKey is the key taken from wParam; setting Handled to true makes the parent
            /// receive 1.
            /// </summary>
            public char             AccessKey;
            public bool             Handled;
        }
    }

    public interface IMessageHandler
    {
        /// <summary>
        /// Returns a result for the window procedure and sets handled to stop later handlers.
        /// VaOpsPageBase also sends WM_DESTROY here as a signal to dispose.
        /// </summary>
        IntPtr OnMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);
    };

    public interface INativeWindowHook
    {
        /// <summary>
        /// InitializePage calls BeginHook once content exists, and cleanup calls EndHook on
        /// WM_DESTROY.
        /// </summary>
        void BeginHook();
        IntPtr GetHandle();
        void EndHook();
    }
}
