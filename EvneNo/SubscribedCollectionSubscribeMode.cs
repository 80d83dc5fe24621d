/*
 * Three subscribe modes; a spelling rule is suppressed on UnsubcribeFirst.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvneNo
{
  public enum SubscribedCollectionSubscribeMode
  {
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Unsubcribe")]
    UnsubcribeFirst,
    AddNew,
    CheckUnique
  }
}
