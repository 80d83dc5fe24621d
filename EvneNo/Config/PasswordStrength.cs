/*
 * Password strength levels; Strong and Stronger carry EnumDisplay attributes, None none.
 */
namespace EvneNo.Config
{
  [GenerateTypeScript("ApplicationSettingsEnumsAuto", "Admin\\ApplicationSettings")]
  public enum PasswordStrength
  {
    None,
    [EnumDisplay("Use Strong", true)]
    Strong,
    [EnumDisplay("Use Stronger", true)]
    Stronger
  }
}
