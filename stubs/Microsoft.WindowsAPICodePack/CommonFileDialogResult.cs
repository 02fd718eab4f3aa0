// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult: how a dialog was closed.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }
}
