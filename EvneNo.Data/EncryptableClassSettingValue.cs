/*
 * A class-valued setting that encrypts and decrypts selected string properties of its object. A
 * property is selected when it is public, readable, writable, string-typed and carries
 * EncryptAttribute, including an inherited one. The key is the repository passphrase when set,
 * otherwise the database password. Both helpers accept a precomputed property list or null; null
 * means the list is derived from the object's runtime type. A property that fails to decrypt is
 * set to null instead of throwing.
 */
using EvneNo.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvneNo.Data
{
	public partial class EncryptableClassSettingValue<T> : ClassSettingValue<T> where T : class, new()
	{
		#region Constructors

		public EncryptableClassSettingValue()
			: base(false)
		{
			Initialize();
		}

		public EncryptableClassSettingValue(T defaultValue)
			: base(defaultValue)
		{
			Initialize();
		}

		#endregion

		/// <summary>
		/// The list is rebuilt by reflection on every call; nothing is cached here.
		/// </summary>
		private static List<PropertyInfo> GetEncryptableProperties(Type type)
		{
			return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(propertyInfo => propertyInfo.CanRead && propertyInfo.CanWrite && propertyInfo.PropertyType == typeof(string) &&
						TypeHelper.GetCustomAttribute<EncryptAttribute>(propertyInfo, true) != null)
				.ToList();
		}

		private void EncryptObject(object obj, List<PropertyInfo> properties)
		{
			if (properties == null)
			{
				properties = GetEncryptableProperties(obj.GetType());
			}

			foreach (var property in properties)
			{
				// Each property is overwritten in place with the encrypted form of its current
				// text.
				property.SetValue(obj, EncryptionHelper.EncryptData(property.GetValue(obj) as String, Parent.Repository.Passphrase ?? DbHelper.DatabasePassword));
			}
		}

		private void DecryptObject(object obj, List<PropertyInfo> properties)
		{
			if (properties == null)
			{
				properties = GetEncryptableProperties(obj.GetType());
			}

			foreach (var property in properties)
			{
				String propertyValue;

				try
				{
					// Any decryption failure, such as a wrong key, leaves the property null.
					propertyValue = EncryptionHelper.DecryptData(property.GetValue(obj) as String, Parent.Repository.Passphrase ?? DbHelper.DatabasePassword);
				}
				catch
				{
					propertyValue = null;
				}

				property.SetValue(obj, propertyValue);
			}
		}
	}
}
