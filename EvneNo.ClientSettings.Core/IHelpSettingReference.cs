/*
 * Declares a help entry as settable strings: index, header, footer, use case, free text, and one
 * screenshot property per variant.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.ClientSettings.Core
{
  public interface IHelpSettingReference
  {
    string PathIndex { get; set; }
    string Header { get; set; }
    string Footer { get; set; }
    string UseCase { get; set; }
    string ScreenshotWin { get; set; }
    string ScreenshotFree { get; set; }
    string ScreenshotHome { get; set; }
    string ScreenshotPro { get; set; }

    /// <summary>
    /// The suppression stops the spelling rule from flagging "Ent" in this member's name.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Ent")]
    string ScreenshotEnt { get; set; }
    string ScreenshotMac { get; set; }
    string FreeText { get; set; }
  }
}
