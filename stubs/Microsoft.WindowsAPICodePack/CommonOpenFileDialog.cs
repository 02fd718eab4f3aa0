// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog: picks a folder with Windows
// Forms' FolderBrowserDialog, or files with its OpenFileDialog, and holds the first pick in FileName.
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        /// <summary>Lets several files be picked; a folder picker picks one folder.</summary>
        public bool Multiselect { get; set; }

        /// <summary>The picked folder, or the picked file's folder, must exist.</summary>
        public bool EnsurePathExists { get; set; }

        /// <summary>The picked file, or with IsFolderPicker the picked folder, must exist.</summary>
        public bool EnsureFileExists { get; set; }

        /// <summary>The Windows Forms dialogs always show their navigation pane.</summary>
        public bool ShowPlacesList { get; set; }

        /// <summary>The folder the dialog opens in; when empty, DefaultDirectory.</summary>
        public string InitialDirectory { get; set; }

        public string DefaultDirectory { get; set; }

        public string FileName { get; private set; }

        /// <summary>
        /// A pick that breaks EnsurePathExists or EnsureFileExists is refused with a message and the
        /// dialog opens again.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            string start = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
            while (true)
            {
                string picked = IsFolderPicker ? PickFolder(start) : PickFile(start);
                if (picked == null)
                {
                    return CommonFileDialogResult.Cancel;
                }
                string problem = Check(picked);
                if (problem == null)
                {
                    FileName = picked;
                    return CommonFileDialogResult.Ok;
                }
                MessageBox.Show(problem, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                start = IsFolderPicker ? picked : Path.GetDirectoryName(picked);
            }
        }

        private string Check(string picked)
        {
            if (IsFolderPicker)
            {
                return (EnsurePathExists || EnsureFileExists) && !Directory.Exists(picked)
                    ? "The folder does not exist: " + picked
                    : null;
            }
            if (EnsureFileExists && !File.Exists(picked))
            {
                return "The file does not exist: " + picked;
            }
            string folder = Path.GetDirectoryName(picked);
            if (EnsurePathExists && !string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                return "The folder does not exist: " + folder;
            }
            return null;
        }

        private static string PickFolder(string start)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (!string.IsNullOrEmpty(start))
                {
                    dialog.SelectedPath = start;
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        private string PickFile(string start)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Multiselect = Multiselect;
                dialog.CheckFileExists = EnsureFileExists;
                dialog.CheckPathExists = EnsurePathExists;
                if (!string.IsNullOrEmpty(start))
                {
                    dialog.InitialDirectory = start;
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }
    }
}
