/*
 * Lets the user pick one company from a list; on OK the choice is stored in AppConfigHelper's
 * Corpinfo and the dialog host closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using peldavik.windows.dzfp.Asset;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// SelectCorp.xaml 的交互逻辑
    /// </summary>
    public partial class SelectCorp : UserControl
    {
        private List<CorpInfo> _corplist;

        public SelectCorp(List<CorpInfo> corplist)
        {
            this.InitializeComponent();
            this._corplist = corplist;
            // A null list is shown as empty rather than failing.
            this.Tenants.Source = new System.Collections.ObjectModel.ObservableCollection<object>(corplist ?? new List<CorpInfo>());
            if (corplist!=null && corplist.Count > 0)
            {
                // The first company is preselected, so OK works without a click.
                this.Tenants.SelectedObj = corplist[0];
            }
            else
            {
                this.Tenants.SelectedObj = null;
            }
        }

        private void Tenants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.Tenants.SelectedObj==null)
            {
                // With nothing selected the prompt appears and the dialog stays open.
                DialogHelper.ShowOK("请选择公司","提示");
                return;
            }

            // If the selection is not a CorpInfo, the cast yields null and null is stored.
            var corp = this.Tenants.SelectedObj as CorpInfo;
            AppConfigHelper.GetInstance().Corpinfo = corp;
            DialogHost.Close(this);
        }
    }
}
