// Stand-in for WindowsAPICodePack's common file dialogs: they hand on to WPF's Microsoft.Win32 OpenFileDialog and SaveFileDialog.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public abstract class CommonFileDialog : IDisposable
    {
        protected CommonFileDialog()
        {
            Filters = new Collection<CommonFileDialogFilter>();
        }

        public string Title { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; }

        public bool RestoreDirectory { get; set; }

        public bool EnsureFileExists { get; set; }

        public bool EnsurePathExists { get; set; }

        public string FileName { get; private set; }

        protected abstract FileDialog CreateDialog();

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            FileDialog dialog = CreateDialog();
            dialog.Title = Title;
            dialog.Filter = string.Join("|", Filters.Select(filter => filter.ToFilter()));
            dialog.RestoreDirectory = RestoreDirectory;
            dialog.CheckFileExists = EnsureFileExists;
            dialog.CheckPathExists = EnsurePathExists;

            if (dialog.ShowDialog(ownerWindow) != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            FileName = dialog.FileName;
            return CommonFileDialogResult.Ok;
        }

        /// <summary>
        /// Dispose does nothing in this stub, while the library's dialog releases its native dialog
        /// object here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool Multiselect { get; set; }

        protected override FileDialog CreateDialog()
        {
            return new OpenFileDialog { Multiselect = Multiselect };
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        public string DefaultFileName { get; set; }

        public string DefaultExtension { get; set; }

        protected override FileDialog CreateDialog()
        {
            return new SaveFileDialog { FileName = DefaultFileName, DefaultExt = DefaultExtension };
        }
    }
}
