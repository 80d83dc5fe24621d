/*
 * Holds one typed setting in three layers: a loaded value (val, flagged by HasValue), a pending
 * edit (newValue, flagged by Modified) and a default. Reads prefer the pending edit, then the
 * loaded value. Otherwise they ask the parent to load the value once under a lock, falling back to
 * a copy of the default. A write that changes the effective value becomes pending and notifies the
 * parent; Commit moves the edit into the loaded value and Reject drops it. Text forms use ToString
 * for simple types, hex for byte arrays and the serializer for everything else.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvneNo.Serialization;

namespace EvneNo.Config
{
  [DebuggerDisplay("{Name}, Value = {val}, New Value = {newValue}")]
  public class SettingValue<T> : ISettingValue
  {
    private bool encrypted;
    protected readonly object locker = new object();
    /// <summary>
    /// Pending edit, meaningful only while Modified is true; commit, reject and load return it to
    /// CreateInitializingValue().
    /// </summary>
    protected T newValue;
    /// <summary>
    /// Loaded or committed value, meaningful only while HasValue is true, although the constructor
    /// sets it to the default.
    /// </summary>
    private T val;

    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "The CreateInitializingValue() method is just creating a new object.")]
    public SettingValue()
    {
      Initialize(CreateInitializingValue(), false);
    }

    public SettingValue(T defaultValue) : this(defaultValue, false)
    {
    }

    public SettingValue(T defaultValue, bool encrypt)
    {
      Initialize(defaultValue, encrypt);
    }

    protected void Initialize(T defaultValue, bool encrypt)
    {
      DefaultValue = defaultValue;
      val = defaultValue;
      encrypted = encrypt;
    }

    protected virtual T CreateInitializingValue()
    {
      return default(T);
    }

    /// <summary>
    /// Must run before Name, loading or change notification, because all three dereference Parent.
    /// </summary>
    void ISettingValue.Initialize(ISettingValueParent parent, string name)
    {
      Parent = parent;
      RawName = name;
    }

    public string RawName { get; private set; }

    public string Name
    {
      get { return Parent.GetSettingFullName(this); }
    }

    public T OriginalValue
    {
      get { return val; }
    }

    /// <summary>
    /// True for any pending edit when nothing was loaded; otherwise true only when the pending edit
    /// differs from the loaded value.
    /// </summary>
    public bool ValueChanged()
    {
      if (!Modified)
      {
        return false;
      }
      if (!HasValue)
      {
        return true;
      }
      return !AreEqual(val, newValue);
    }

    protected virtual T CloneDefaultValue()
    {
      return DefaultValue;
    }

    public T Value
    {
      get
      {
        if (Modified)
        {
          return newValue;
        }
        if (HasValue)
        {
          return val;
        }
        // Double-checked: a thread that waited on the lock finds HasValue set and skips a second
        // load. If the parent loads nothing, HasValue stays false and a copy of the default is
        // returned.
        lock (locker)
        {
          if (!HasValue)
          {
            Parent.UpdateSettingValue(this);
          }
          return HasValue ? val : CloneDefaultValue();
        }
      }
      set
      {
        lock (locker)
        {
          // Compares only when a loaded or pending value exists; before the first load, any
          // assignment becomes a pending edit, even one equal to the default.
          if (Modified || HasValue)
          {
            if (IsEqual(value))
            {
              return;
            }
          }
          Modified = true;
          newValue = value;
        }
        // Raised outside the lock, so parent handlers run without holding it.
        OnChanged();
      }
    }

    public ISettingValueParent Parent { get; private set; }

    protected void OnChanged()
    {
      Parent.OnSettingValueChanged(this);
    }

    object ISettingValue.Value
    {
      get { return Value; }
      // Casting an object of another type throws InvalidCastException, and casting null throws
      // NullReferenceException when T is a value type.
      set { Value = (T)value; }
    }

    public void InitializeValue(T value, bool raiseChanged = true)
    {
      lock (locker)
      {
        val = value;
        HasValue = true;
        Modified = false;
        // A load discards any pending edit.
        newValue = CreateInitializingValue();
      }
      if (raiseChanged)
      {
        OnChanged();
      }
    }

    protected virtual string Serialize(T value)
    {
      if (value == null) return null;
      if (TypeHelper.IsSimpleType(typeof (T)))
      {
        return value.ToString();
      }
      var bytes = value as byte[];
      return bytes != null ? ConversionHelper.BytesToHexString(bytes) : Serializer.Serialize(value);
    }

    protected virtual T DeserializeInternal(string data)
    {
      if (TypeHelper.IsSimpleType(typeof (T)))
      {
        return ConversionHelper.GetValueAsType<T>(data);
      }
      // For non-simple types, null or empty text yields the initializing value; simple types hand
      // even empty text to the converter.
      if (data.IsNullOrEmpty())
      {
        return CreateInitializingValue();
      }
      if (typeof (T) == typeof (byte[]))
      {
        return (T)(object)ConversionHelper.HexStringToBytes(data);
      }
      return Serializer.Deserialize<T>(data);
    }

    public override string ToString()
    {
      return Serialize(Value);
    }

    public T Deserialize(string value)
    {
      try
      {
        return DeserializeInternal(value);
      }
      catch
      {
        // Any deserialization failure yields a copy of the default instead of throwing.
        return CloneDefaultValue();
      }
    }

    public void InitializeValue(string value)
    {
      InitializeValue(Deserialize(value));
    }

    void ISettingValue.InitializeValue(string value, bool raiseChanged)
    {
      InitializeValue(Deserialize(value), raiseChanged);
    }

    public void Reset()
    {
      Reset(true);
    }

    public void Reset(bool commit)
    {
      var defaultValue = CloneDefaultValue();
      // Example: loaded 5, pending 7, default 0 becomes loaded 0 and not modified, with a change
      // event.
      if (commit)
      {
        val = defaultValue;
        HasValue = true;
        Modified = false;
        OnChanged();
        return;
      }
      // With nothing loaded or pending, the default becomes a pending edit without any comparison.
      if (!Modified && !HasValue)
      {
        newValue = defaultValue;
        Modified = true;
        OnChanged();
        return;
      }
      // Assigning through Value does nothing when the current value already equals the default.
      Value = defaultValue;
    }

    public virtual bool IsDefault
    {
      // Compares the pending, else loaded, else default value against DefaultValue, and never
      // triggers a load.
      get { return AreEqual(GetCurrentValue(), DefaultValue); }
    }

    public void Commit()
    {
      if (!Modified)
      {
        return;
      }
      lock (locker)
      {
        if (!HasValue)
        {
          // A committed edit counts as loaded, so later reads no longer ask the parent.
          HasValue = true;
        }
        Modified = false;
        // Example: loaded 3 with pending 8 becomes loaded 8 with no pending edit.
        val = newValue;
        newValue = CreateInitializingValue();
      }
    }

    public void Reject()
    {
      if (!Modified)
      {
        return;
      }
      lock (locker)
      {
        newValue = CreateInitializingValue();
        Modified = false;
      }
      // Notifies because the effective value falls back to the loaded value or the default.
      OnChanged();
    }

    public T DefaultValue { get; set; }

    object ISettingValue.DefaultValue
    {
      get { return DefaultValue; }
      set { DefaultValue = (T)value; }
    }

    public void SetModified()
    {
      lock (locker)
      {
        // Reading Value first may load from the parent; the setting then counts as modified even
        // though its value is unchanged.
        newValue = Value;
        Modified = true;
      }
      OnChanged();
    }

    public bool HasValue { get; private set; }

    public bool Modified { get; private set; }

    private bool IsEqual(T newVal)
    {
      return AreEqual(GetCurrentValue(), newVal);
    }

    /// <summary>
    /// Same precedence as the Value getter but never loads: an unloaded setting reports
    /// DefaultValue itself, not a clone.
    /// </summary>
    protected T GetCurrentValue()
    {
      T currentValue;
      if (Modified)
      {
        currentValue = newValue;
      }
      else if (HasValue)
      {
        currentValue = val;
      }
      else
      {
        currentValue = DefaultValue;
      }
      return currentValue;
    }

    protected virtual bool AreEqual(T value1, T value2)
    {
      if (ReferenceEquals(value1, value2))
      {
        return true;
      }
      // Null against non-null is unequal; otherwise T.Equals decides, so arrays compare by
      // reference unless overridden.
      return (!ReferenceEquals(value1, null)) && (!ReferenceEquals(value2, null)) && value1.Equals(value2);
    }

    public void Clear()
    {
      lock (locker)
      {
        // Unlike Reset, this leaves HasValue false, so the next read asks the parent again.
        val = CloneDefaultValue();
        newValue = CreateInitializingValue();
        Modified = HasValue = false;
      }
      OnChanged();
    }

    public bool Encrypted
    {
      get { return encrypted; }
    }

    public static implicit operator T(SettingValue<T> value)
    {
      // A null SettingValue converts to default(T) instead of throwing.
      return value != null ? value.Value : default(T);
    }
  }
}
