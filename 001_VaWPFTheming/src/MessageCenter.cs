/*
 * Shows the editor's modal message boxes under one fixed caption, owned by Parent when it is set,
 * and returns the button the user chose. Every method shares the static IsMessageBoxOpen flag, so
 * while one box is open a further call returns MessageBoxResult.None (or, for exceptions, does
 * nothing) instead of stacking a second box. ShowInternalError adds a prefix and passes through
 * ShowError. ShowException shows a short summary and, on Yes, copies the full exception chain to
 * the clipboard.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using System.Windows;

namespace VASnippetEditor
{
    public class MessageCenter
    {
        /// <summary>
        /// Optional owner window; when it is null, each box is shown without an owner.
        /// </summary>
        public static Window Parent { get; set; }
        /// <summary>
        /// True only while a box is on screen; every Show method checks it first so that it never
        /// opens a nested box.
        /// </summary>
        public static bool IsMessageBoxOpen { get; private set; }
        public static MessageBoxResult ShowQuestion(string message, MessageBoxButton buttons = MessageBoxButton.OKCancel)
        {
            // A box is already showing, for example when a second error is raised while the first
            // is open, so nothing is shown and None is returned; callers must treat None as
            // meaning the user was never asked.
            if (IsMessageBoxOpen) return MessageBoxResult.None;
            MessageBoxResult result;
            try
            {
                IsMessageBoxOpen = true;
                if (null != Parent)
                    result = MessageBox.Show(Parent, message, "Visual Assist Snippet Editor", buttons, MessageBoxImage.Question);
                else
                    result = MessageBox.Show(message, "Visual Assist Snippet Editor", buttons, MessageBoxImage.Question);
            }
            finally
            {
                // Reset in finally so that a throwing MessageBox.Show cannot leave the guard set
                // and block every later box.
                IsMessageBoxOpen = false;
            }
            return result;
        }
        public static MessageBoxResult ShowWarning(string message, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            if (IsMessageBoxOpen) return MessageBoxResult.None;
            MessageBoxResult result;
            try
            {
                IsMessageBoxOpen = true;
                if (null != Parent)
                    result = MessageBox.Show(Parent, message, "Visual Assist Snippet Editor", buttons, MessageBoxImage.Exclamation);
                else
                    result = MessageBox.Show(message, "Visual Assist Snippet Editor", buttons, MessageBoxImage.Exclamation);
            }
            finally
            {
                IsMessageBoxOpen = false;
            }
            return result;
        }
        public static MessageBoxResult ShowInfo(string message, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            if (IsMessageBoxOpen) return MessageBoxResult.None;
            MessageBoxResult result;
            try
            {
                IsMessageBoxOpen = true;
                if (null != Parent)
                    result = MessageBox.Show(Parent, message, "Visual Assist Snippet Editor", buttons, MessageBoxImage.Information);
                else
                    result = MessageBox.Show(message, "Visual Assist Snippet Editor", buttons, MessageBoxImage.Information);
            }
            finally
            {
                IsMessageBoxOpen = false;
            }
            return result;
        }
        public static MessageBoxResult ShowError(string message, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            if (IsMessageBoxOpen) return MessageBoxResult.None;
            MessageBoxResult result;
            try
            {
                IsMessageBoxOpen = true;
                if (null != Parent)
                    result = MessageBox.Show(Parent, message, "Visual Assist Snippet Editor", buttons, MessageBoxImage.Error);
                else
                    result = MessageBox.Show(message, "Visual Assist Snippet Editor", buttons, MessageBoxImage.Error);
            }
            finally
            {
                IsMessageBoxOpen = false;
            }
            return result;
        }
        public static MessageBoxResult ShowInternalError(string message, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            // Passes through ShowError, so the same guard applies; the message appears on the line
            // after the prefix.
            return ShowError("Internal error:" + Environment.NewLine + message, buttons);
        }
        public static void ShowException(Exception ex)
        {
            // When another box is open this returns at once, and the exception is not reported at
            // all.
            if (IsMessageBoxOpen) return;
            try
            {
                // The guard stays set across both the question box and the clipboard copy below.
                IsMessageBoxOpen = true;
                MessageBoxResult result = MessageBoxResult.None;
                StringBuilder sb = new StringBuilder();
                // Source may be null or empty, so the summary names it only when it is present.
                if (String.IsNullOrEmpty(ex.Source))
                    sb.AppendLine("An unhandled exception has been thrown.");
                else
                    sb.AppendLine(string.Format("An unhandled exception has been thrown in {0}.", ex.Source));
                sb.AppendLine(string.Format("Message: {0}", ex.Message));
                sb.AppendLine();
                sb.AppendLine("Copy exception detail to the clipboard?");
                if (null != Parent)
                    result = MessageBox.Show(Parent, sb.ToString(), "Visual Assist Snippet Editor", MessageBoxButton.YesNo, MessageBoxImage.Error);
                else
                    result = MessageBox.Show(sb.ToString(), "Visual Assist Snippet Editor", MessageBoxButton.YesNo, MessageBoxImage.Error);
                // Only Yes copies; No or a closed box leaves the clipboard untouched.
                if (MessageBoxResult.Yes == result)
                {
                    // A fresh builder replaces the summary, so only the detailed chain is copied.
                    sb = new StringBuilder();
                    using (StringWriter writer = new StringWriter(sb))
                    using (IndentedTextWriter itw = new IndentedTextWriter(writer, "  "))
                    {
                        // Walks the InnerException chain, indenting each level two spaces deeper
                        // than the one before. For example, a wrapper with one inner exception
                        // writes its own fields flush left, then a blank line, an INNER EXCEPTION
                        // header and the inner fields, all indented by two spaces.
                        while (null != ex)
                        {
                            itw.WriteLine(string.Format("Type: {0}", ex.GetType().Name));
                            if (!String.IsNullOrEmpty(ex.Message)) itw.WriteLine(string.Format("Message: {0}", ex.Message));
                            if (!String.IsNullOrEmpty(ex.Source)) itw.WriteLine(string.Format("Source: {0}", ex.Source));
                            // Empty fields are skipped; the Type line is always written.
                            if (!String.IsNullOrEmpty(ex.StackTrace)) itw.WriteLine(string.Format("StackTrace: {0}", ex.StackTrace));
                            ex = ex.InnerException;
                            if (null != ex)
                            {
                                itw.Indent++;
                                itw.WriteLine();
                                itw.WriteLine("INNER EXCEPTION:");
                            }
                        }
                    }
                    // The copy runs after both writers are disposed, so all written text is
                    // already in sb.
                    Clipboard.SetText(sb.ToString());
                }
            }
            finally
            {
                IsMessageBoxOpen = false;
            }
        }
    }
}
