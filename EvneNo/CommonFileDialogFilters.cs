/*
 * Shared, read-only filters for the Windows API Code Pack common file dialogs. Each pairs a
 * display name with one wildcard pattern, and because the fields are static, every dialog that
 * adds one gets the same instance.
 */
using Microsoft.WindowsAPICodePack.Dialogs;

namespace EvneNo
{
    public static class CommonFileDialogFilters
    {
        public static readonly CommonFileDialogFilter AllFiles = new CommonFileDialogFilter("All Files", "*.*");
        public static readonly CommonFileDialogFilter XmlFiles = new CommonFileDialogFilter("Xml Files", "*.xml");
        public static readonly CommonFileDialogFilter ZipFiles = new CommonFileDialogFilter("Zip Files", "*.zip");

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Bak")]
        public static readonly CommonFileDialogFilter BakFiles = new CommonFileDialogFilter("Backup Files", "*.bak");
    }
}
