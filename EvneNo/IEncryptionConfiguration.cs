/*
 * Exposes one read-only flag, AesFipsCompliant, for encryption settings.
 */
namespace EvneNo
{
  public interface IEncryptionConfiguration
  {
    bool AesFipsCompliant { get; }
  }
}
