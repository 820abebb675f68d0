/*
 * Reorders the snippet list by drag and drop: dropping item A onto item B moves A to B's place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VASnippetEditor
{
    class ListBoxDragDrop
    {
        ListBox m_list;
        SnippetsManager m_manager;
        Point m_start;
        Snippet m_dragged;

        internal bool IsEnabled { get; set; }

        internal ListBoxDragDrop(ListBox list, SnippetsManager manager)
        {
            m_list = list;
            m_manager = manager;
            m_list.AllowDrop = true;
            m_list.PreviewMouseLeftButtonDown += list_PreviewMouseLeftButtonDown;
            m_list.PreviewMouseMove += list_PreviewMouseMove;
            m_list.Drop += list_Drop;
        }

        Snippet SnippetAt(object source)
        {
            var item = ItemsControl.ContainerFromElement(m_list, source as DependencyObject) as ListBoxItem;
            return item != null ? item.DataContext as Snippet : null;
        }

        void list_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_start = e.GetPosition(m_list);
            m_dragged = SnippetAt(e.OriginalSource);
        }

        void list_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEnabled || m_dragged == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(m_list) - m_start;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var what = m_dragged;
            m_dragged = null;
            DragDrop.DoDragDrop(m_list, what, DragDropEffects.Move);
        }

        void list_Drop(object sender, DragEventArgs e)
        {
            var what = e.Data.GetData(typeof(Snippet)) as Snippet;
            var where = SnippetAt(e.OriginalSource);
            if (IsEnabled && what != null && where != null)
            {
                m_manager.ReorderItems(what, where);
                m_manager.CurrentFile.IsDirty = true;
            }
        }

        internal void Cleanup()
        {
            if (m_list != null)
            {
                m_list.PreviewMouseLeftButtonDown -= list_PreviewMouseLeftButtonDown;
                m_list.PreviewMouseMove -= list_PreviewMouseMove;
                m_list.Drop -= list_Drop;
                m_list = null;
            }
            m_manager = null;
            m_dragged = null;
        }
    }
}
