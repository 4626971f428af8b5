using System.Windows.Controls;
using Zalvazo.Devices;
using Zalvazo.Helpers;
using System.Windows;

namespace LYNX9
{
    /// <summary>
    /// The the first programming page for the LYNX
    /// </summary>
    public partial class ProgrammingPage1 : UserControl
    {
        /// <summary>
        /// Hosts ten command sections. LYNX9_Programming gathers them into its section list.
        /// </summary>
        public ProgrammingPage1()
        {
            InitializeComponent();
        }
    }
}
