/*
 * Code-behind whose constructor only builds the control's XAML-declared content.
 */
using System.Windows.Controls;

namespace NorsaTo.Views
{
    public partial class UpdateView : UserControl
    {
        public UpdateView()
        {
            InitializeComponent();
        }
    }
}
