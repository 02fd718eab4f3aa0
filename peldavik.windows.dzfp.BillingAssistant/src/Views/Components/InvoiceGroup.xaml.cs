using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using peldavik.windows.dzfp.BillingAssistant.ViewModel;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// InvoiceGroup.xaml 的交互逻辑
    /// </summary>
    public partial class InvoiceGroup : UserControl
    {
        /// <summary>
        /// Set while the list shows the card's selection, so that showing it is not taken as a choice.
        /// </summary>
        private bool showing;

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
        /// has a field of the same name), so it is read from the DataContext's runtime type. The
        /// devices it selects for the station are shown then.
        /// </summary>
        private void BillStation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
                return;
            var command = DataContext?.GetType().GetProperty("SelectionChangedCommand")?.GetValue(DataContext) as ICommand;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
            ShowSelectedTaxmeches();
        }

        private void InvoiceGroup_Loaded(object sender, RoutedEventArgs e)
        {
            ShowSelectedTaxmeches();
        }

        /// <summary>
        /// The devices ticked in the list become the card's selection (SelectedTaxmeches), and the
        /// card hears of it (SelectedEquip).
        /// </summary>
        private void Taxmech_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (showing || !(DataContext is CardSettingBase card))
                return;
            card.SelectedTaxmeches = new ObservableCollection<Taxmech>(TaxmechList.SelectedItems.Cast<Taxmech>());
            Messenger.Default.Send("SelectedEquip", "SelectedEquip");
        }

        /// <summary>
        /// Every device of the station is selected.
        /// </summary>
        private void AllTaxmeches_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is CardSettingBase card) || card.SelectedBiStation == null)
                return;
            card.SelectedAllTaxmeches();
            ShowSelectedTaxmeches();
            Messenger.Default.Send("SelectedEquip", "SelectedEquip");
        }

        private void ShowSelectedTaxmeches()
        {
            if (!(DataContext is CardSettingBase card))
                return;
            showing = true;
            TaxmechList.SelectedItems.Clear();
            foreach (var item in card.SelectedTaxmeches.Where(TaxmechList.Items.Contains))
            {
                TaxmechList.SelectedItems.Add(item);
            }
            showing = false;
        }
    }
}
