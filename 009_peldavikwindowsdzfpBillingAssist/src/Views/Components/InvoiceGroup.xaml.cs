using System.Windows.Controls;
using System.Windows.Input;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// InvoiceGroup.xaml 的交互逻辑
    /// </summary>
    public partial class InvoiceGroup : UserControl
    {
        /// <summary>
        /// The DataContext is the device's card view model (CardSettingBase), set by whoever shows
        /// the group.
        /// </summary>
        public InvoiceGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A newly chosen billing station runs the card view model's SelectionChangedCommand. The
        /// card view models declare that command as a property of their own (CardSettingBase only
        /// has a field of the same name), so it is read from the DataContext's runtime type.
        /// </summary>
        private void BillStation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
                return;
            var command = DataContext?.GetType().GetProperty("SelectionChangedCommand")?.GetValue(DataContext) as ICommand;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
