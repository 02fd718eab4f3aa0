using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// ComboxUserName.xaml 的交互逻辑
    /// </summary>
    public partial class ComboxUserName : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(IEnumerable), typeof(ComboxUserName), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedObjProperty =
            DependencyProperty.Register("SelectedObj", typeof(object), typeof(ComboxUserName),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ComboxUserName),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Raised when the selected account changes. The sender is the selected item (an
        /// AccountInfo), not the control.
        /// </summary>
        public event SelectionChangedEventHandler SelectedChangeEvent;

        public ComboxUserName()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The saved accounts (AccountInfo, shown by UserName).
        /// </summary>
        public IEnumerable Source
        {
            get => (IEnumerable)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public object SelectedObj
        {
            get => GetValue(SelectedObjProperty);
            set => SetValue(SelectedObjProperty, value);
        }

        /// <summary>
        /// The user name as typed or chosen.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private void combox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedChangeEvent?.Invoke(combox.SelectedItem, e);
        }
    }
}
