/*
 * A WPF user control that builds its layout from its XAML markup when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using peldavik.windows.dzfp.Asset.ViewModel;

namespace peldavik.windows.dzfp.Asset.Controls
{
    /// <summary>
    /// DialogView.xaml 的交互逻辑
    /// </summary>
    public partial class DialogView : UserControl
    {
        public DialogView()
        {
            // Loads the XAML-defined elements; named parts of the control can only be used after
            // this call returns.
            InitializeComponent();
        }
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

    }
}
