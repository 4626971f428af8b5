using System.Windows.Controls;

namespace LYNX9
{
    public partial class ProgrammingPage3 : UserControl
    {
        public ProgrammingPage3()
        {
            InitializeComponent();
        }
    }
}
