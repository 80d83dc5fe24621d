namespace EvneNo.Config
{
    /// <summary>
    /// Setting of a class (complex) type, stored serialized.
    /// </summary>
    public class ClassSettingValue<T> : SettingValue<T> where T : class, new()
    {
        public ClassSettingValue(bool encrypt) : base(null, encrypt)
        {
        }

        public ClassSettingValue(T defaultValue) : base(defaultValue)
        {
        }
    }
}
