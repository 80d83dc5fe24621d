/*
 * Read-only authentication settings: admin credentials, users service, failed log-on count,
 * password strength.
 */
namespace EvneNo.Config
{
  public interface IAuthConfiguration
  {
    string AdminUserName { get; }

    string AdminUserPassword { get; }

    string UsersService { get; }

    int FailedLogOnCount { get; }

    PasswordStrength PasswordStrength { get; }
  }
}
