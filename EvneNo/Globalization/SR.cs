using System.Collections.Generic;
using System.Globalization;

namespace EvneNo.Globalization
{
  /// <summary>
  /// Message texts of the directory code, formatted with their arguments.
  /// </summary>
  internal static class SR
  {
    private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
    {
      { "ADMembership_Username_mapping_invalid_ADAM", "On ADAM the user name can only be mapped to userPrincipalName." },
      { "ADMembership_Username_mapping_invalid", "The user name can only be mapped to sAMAccountName or userPrincipalName." },
      { "ADMembership_mapping_not_unique", "The mapping {0} uses the attribute {1}, which is already in use." },
      { "ADMembership_MappedAttribute_does_not_exist_on_user", "The attribute {0} of the mapping {1} does not exist on the user class." },
      { "ADMembership_Wrong_syntax", "The attribute of the mapping {0} must have the syntax {1}." },
      { "ADMembership_attribute_not_single_valued", "The attribute of the mapping {0} must be single-valued." },
      { "ADMembership_MappedAttribute_does_not_exist", "The attribute {0} of the mapping {1} does not exist in the schema." },
      { "ADMembership_Property_not_found", "The attribute {0} has no value." }
    };

    public static string GetString(string name, params object[] args)
    {
      return string.Format(CultureInfo.CurrentCulture, texts[name], args);
    }
  }
}
