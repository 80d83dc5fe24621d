using System.Collections.Generic;
using System.Reflection;

namespace EvneNo.Data
{
	/// <summary>
	/// The [Encrypt] properties are encrypted in the stored text and decrypted on load; the value in
	/// memory stays plain.
	/// </summary>
	public partial class EncryptableClassSettingValue<T>
	{
		private List<PropertyInfo> encryptableProperties;

		private void Initialize()
		{
			encryptableProperties = GetEncryptableProperties(typeof(T));
		}

		protected override string Serialize(T value)
		{
			if (value == null || encryptableProperties.Count == 0)
				return base.Serialize(value);

			// A copy is encrypted so the value in use keeps its plain text.
			var copy = base.DeserializeInternal(base.Serialize(value));
			EncryptObject(copy, encryptableProperties);
			return base.Serialize(copy);
		}

		protected override T DeserializeInternal(string data)
		{
			var value = base.DeserializeInternal(data);
			if (value != null && encryptableProperties.Count > 0)
				DecryptObject(value, encryptableProperties);
			return value;
		}
	}
}
