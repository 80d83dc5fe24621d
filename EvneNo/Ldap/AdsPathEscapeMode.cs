/*
 * Four path escape modes numbered 1 to 4; OffEx suppresses a naming rule.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Ldap
{
  public enum AdsPathEscapeMode
  {
    Default = 1,
    On = 2,
    Off = 3,
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "This is from Windows API")]
    OffEx = 4
  }
}
