/*
 * Code-behind that only builds this user control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace FM26Studio.Controls
{
    public partial class RangeInputControl : UserControl
    {
        public RangeInputControl()
        {
            InitializeComponent();
        }
    }
}
