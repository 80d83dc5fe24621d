/*
 * Contract for one named setting owned by a parent. It holds loaded, pending and default values,
 * can load from text, and can commit, reject, reset or clear.
 */
namespace EvneNo.Config
{
  public interface ISettingValue
  {
    void Initialize(ISettingValueParent parent, string name);

    string RawName { get; }

    string Name { get; }

    bool Encrypted { get; }

    bool HasValue { get; }

    bool Modified { get; }

    void SetModified();

    void Reject();

    void Reset();

    void Reset(bool commit);

    bool IsDefault { get; }

    void Commit();

    void Clear();

    object Value { get; set; }

    object DefaultValue { get; set; }

    ISettingValueParent Parent { get; }

    void InitializeValue(string value);

    void InitializeValue(string value, bool raiseChanged);
  }
}
