namespace peldavik.windows.dzfp.Asset.ViewModel
{
    // DialogView.xaml.cs imports this namespace; the dialog has no view model of its own.
}
