// Stand-in for WindowsAPICodePack's CommonFileDialogFilter: a display name with its file extensions.
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonFileDialogFilter
    {
        // The extension list is split at ',' or ';' and each kept without its "*." ("*.xml" gives "xml", "*.*" gives "*").
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = new Collection<string>(extensionList.Split(',', ';')
                .Select(extension => extension.Trim().TrimStart('*').TrimStart('.'))
                .Where(extension => extension.Length > 0).ToList());
        }

        public string DisplayName { get; set; }

        public Collection<string> Extensions { get; }

        internal string ToFilter()
        {
            return DisplayName + "|" + string.Join(";", Extensions.Select(extension => "*." + extension));
        }
    }
}
