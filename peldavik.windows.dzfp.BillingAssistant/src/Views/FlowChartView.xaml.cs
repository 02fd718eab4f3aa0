using System.Windows;
using System.Windows.Input;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// FlowChartView.xaml 的交互逻辑
    /// </summary>
    public partial class FlowChartView : Window
    {
        public FlowChartView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Dragging the title border moves the borderless window.
        /// </summary>
        private void WinMove_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
