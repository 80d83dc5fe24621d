using System;

namespace EvneNo
{
    /// <summary>
    /// Marks a string property whose value is stored encrypted (see EncryptableClassSettingValue).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EncryptAttribute : Attribute
    {
    }
}
