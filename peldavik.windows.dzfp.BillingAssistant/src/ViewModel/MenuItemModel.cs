/*
 * Models one node of a navigation menu tree: header, icon, target view and child nodes. It raises
 * change notifications for the expansion state and the child list so bindings stay current, and it
 * has a command that broadcasts a header string to navigation listeners.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    public class MenuItemModel : ViewModelBase
    {
        public ObservableCollection<MenuItemModel> _Children { get; set; } = new ObservableCollection<MenuItemModel>();
        public string MenuIcon { get; set; }
        public string MenuHeader { get; set; }
        public ContentControl TargetView { get; set; }
        public string TargetViewName { get; set; }
        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }
        public ObservableCollection<MenuItemModel> Children
        {
            get { return _Children; }
            // Children and _Children share one collection; only assigning through Children raises
            // a change notification, while adds and removes notify through ObservableCollection
            // itself.
            set { _Children = value; RaisePropertyChanged("Children"); }
        }
        /// <summary>
        /// Each read builds a new RelayCommand, which sends the MenuHeader of the command parameter
        /// rather than of this instance; only receivers registered for string messages with the
        /// token NaviView get it.
        /// </summary>
        public ICommand OpenViewCommand => new RelayCommand<MenuItemModel>((model) =>
        {
            Messenger.Default.Send<string>(model.MenuHeader, "NaviView");
        });
    }
}
