/*
 * A WPF row that pairs the name of one device control with the CommandReceiver that programs it.
 * It is a two-column grid with the name in a bordered box on the left and the receiver filling the
 * rest. TemplateControl passes the control's name and hid down, and Initialize and Uninitialize
 * are forwarded to the receiver, so the section's owner drives the receiver's event registration.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.ProfileControl
{
    /// <summary>
    /// One control of the device on a programming page: its name beside the receiver that takes
    /// the command dropped on it.
    /// </summary>
    public class CommandSection : UserControl
    {
        private readonly Border m_icon = new Border();
        private readonly TextBlock m_name = new TextBlock();
        private readonly CommandReceiver m_receiver = new CommandReceiver();

        public CommandSection()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            m_name.Margin = new Thickness(4);
            m_name.VerticalAlignment = VerticalAlignment.Center;
            // The minimum width stops short names from shrinking the left column, which otherwise
            // sizes to its content.
            m_icon.MinWidth = 60;
            m_icon.Child = m_name;
            grid.Children.Add(m_icon);

            Grid.SetColumn(m_receiver, 1);
            grid.Children.Add(m_receiver);

            Content = grid;
        }

        public CommandReceiver Receiver
        {
            get { return m_receiver; }
        }

        /// <summary>
        /// The controller's control this section programs (set by the skin before Initialize).
        /// </summary>
        public SD.NodeControl TemplateControl
        {
            set
            {
                m_name.Text = value == null ? string.Empty : value.Name;
                // Null gives an empty name and hid 0. The setter does not refresh the receiver, so
                // a change made after Initialize shows only after the receiver's next event.
                m_receiver.Hid = value == null ? 0 : value.Hid;
            }
        }

        public Brush ComamandIcon_Background
        {
            set { m_icon.Background = value; }
        }

        public Brush CommandReceiver_Background
        {
            set { m_receiver.Background = value; }
        }

        public void Initialize()
        {
            // This must be matched by Uninitialize, because the receiver stays registered with the
            // shared profile events until then.
            m_receiver.Initialize();
        }

        public void Uninitialize()
        {
            m_receiver.Uninitialize();
        }
    }
}
