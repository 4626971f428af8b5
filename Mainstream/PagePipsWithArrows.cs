using System;
using System.Windows;
using System.Windows.Controls;

namespace Zalvazo.Branding.Mainstream
{
    public class PagePipSelectedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Three page pips between a previous and a next arrow. Selected counts from 1.
    /// </summary>
    public class PagePipsWithArrows : UserControl
    {
        private const int PAGE_COUNT = 3;

        private readonly RadioButton[] m_pips = new RadioButton[PAGE_COUNT];
        private int m_selected = 1;

        public PagePipsWithArrows()
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };

            Button previous = new Button() { Content = "<", Margin = new Thickness(4, 0, 4, 0) };
            previous.Click += (sender, e) => Select(m_selected - 1);
            panel.Children.Add(previous);

            for (int i = 0; i < PAGE_COUNT; i++)
            {
                int page = i + 1;
                m_pips[i] = new RadioButton() { VerticalAlignment = VerticalAlignment.Center, IsChecked = page == m_selected };
                m_pips[i].Checked += (sender, e) => Select(page);
                panel.Children.Add(m_pips[i]);
            }

            Button next = new Button() { Content = ">", Margin = new Thickness(4, 0, 4, 0) };
            next.Click += (sender, e) => Select(m_selected + 1);
            panel.Children.Add(next);

            Content = panel;
        }

        public event EventHandler<PagePipSelectedEventArgs> SelectedChanged;

        public int Selected
        {
            get { return m_selected; }
        }

        private void Select(int page)
        {
            if (page < 1 || page > PAGE_COUNT || page == m_selected)
                return;

            m_selected = page;
            m_pips[page - 1].IsChecked = true;

            if (SelectedChanged != null)
                SelectedChanged(this, new PagePipSelectedEventArgs());
        }
    }
}
