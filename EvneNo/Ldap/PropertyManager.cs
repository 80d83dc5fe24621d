/*
 * Reads the first value of a directory attribute from a search result or from an entry, and treats
 * a missing or empty value collection as no value. The required flag chooses between getting null
 * and getting a ProviderException with a localized message that names the attribute.
 * GetPropertyValues returns the whole collection, or null when it is empty, and the single-value
 * reader for search results is built on it.
 */
using System.Configuration.Provider;
using System.DirectoryServices;
using EvneNo.Globalization;

namespace EvneNo.Ldap
{
  /// <summary>
  /// Reads attribute values; an attribute without values gives null, or throws when it is required.
  /// </summary>
  public static class PropertyManager
  {
    public static object GetPropertyValue(SearchResult result, string attr)
    {
      return GetPropertyValue(result, attr, false);
    }

    public static object GetPropertyValue(SearchResult result, string attr, bool required)
    {
      ResultPropertyValueCollection values = GetPropertyValues(result, attr);
      // For a multi-valued attribute only the first value is returned.
      return values == null ? NoValue(attr, required) : values[0];
    }

    public static object GetPropertyValue(DirectoryEntry entry, string attr, bool required)
    {
      PropertyValueCollection values = entry.Properties[attr];
      return values == null || values.Count == 0 ? NoValue(attr, required) : values[0];
    }

    public static ResultPropertyValueCollection GetPropertyValues(SearchResult result, string attr)
    {
      ResultPropertyValueCollection values = result.Properties[attr];
      return values == null || values.Count == 0 ? null : values;
    }

    private static object NoValue(string attr, bool required)
    {
      if (required)
      {
        throw new ProviderException(SR.GetString("ADMembership_Property_not_found", attr));
      }
      return null;
    }
  }
}
