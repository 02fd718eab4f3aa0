using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// ComboxSelectSearch.xaml 的交互逻辑
    /// </summary>
    public partial class ComboxSelectSearch : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(IEnumerable), typeof(ComboxSelectSearch), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedObjProperty =
            DependencyProperty.Register("SelectedObj", typeof(object), typeof(ComboxSelectSearch),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ComboxSelectSearch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The items to choose from (CorpInfo, shown and searched by name).
        /// </summary>
        public IEnumerable Source
        {
            get => (IEnumerable)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// The chosen item; null when nothing is chosen.
        /// </summary>
        public object SelectedObj
        {
            get => GetValue(SelectedObjProperty);
            set => SetValue(SelectedObjProperty, value);
        }
    }
}
