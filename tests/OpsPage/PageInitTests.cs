/*
 * Tests VaOpsPageBase page setup with a stub page that is also its own native window hook.
 * InitializePage hands the parent handle to CreateContent and returns the content handle as a
 * long. It also starts the hook and makes the page findable through Find, but only when
 * HookContent returns a hook; with no hook it returns 0 and Find does not see the page.
 */
using System;
using VAOpsWinNet;
using Xunit;

namespace Tests.OpsPage
{
    public class PageInitTests
    {
        class Page : VaOpsPageBase, INativeWindowHook
        {
            public IntPtr Content, Parent;
            public bool Hooked, HookReturned;
            public Page(int content, bool hook) { Content = (IntPtr)content; HookReturned = hook; }
            public long Init(long parent) { return InitializePage(parent); }
            protected override IntPtr CreateContent(IntPtr parent) { Parent = parent; return Content; }
            /// <summary>
            /// Returning this or null lets one stub class cover both the hooked and the hook-less
            /// path, and BeginHook records whether the base class started hooking.
            /// </summary>
            protected override INativeWindowHook HookContent(IntPtr content) { return HookReturned ? this : null; }
            public void BeginHook() { Hooked = true; }
            public IntPtr GetHandle() { return Content; }
            public void EndHook() { }
        }

        [Fact]
        public void InitializedPageIsCreatedHookedAndFoundOnlyWithAHook()
        {
            var page = new Page(0x1234, true);
            Assert.Equal(0x1234, page.Init(0x99));
            Assert.Equal((IntPtr)0x99, page.Parent);
            Assert.True(page.Hooked);
            Assert.Same(page, VaOpsPageBase.Find(p => p == page));

            var unhooked = new Page(0x1235, false);
            // Without a hook the call gives 0 even though CreateContent still supplied a handle.
            Assert.Equal(0, unhooked.Init(0x99));
            Assert.Null(VaOpsPageBase.Find(p => p == unhooked));
        }
    }
}
