using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvneNo.Ldap
{
  /// <summary>
  /// Takes an ADs path such as "LDAP://server:389/CN=x,DC=y" apart into provider, server and DN and
  /// gives its parts back in the ADs formats. The Windows formats list the DN from the root down,
  /// separated by '/'. A server part holds no '=', which tells it from a serverless DN.
  /// </summary>
  public class AdsPathName
  {
    private static readonly Regex fullPath = new Regex(@"^(?:(?<provider>[A-Za-z]+):(?://)?)?(?:(?<server>[^/=]+)(?:/|$))?(?<dn>.*)$", RegexOptions.Singleline);
    private static readonly Regex unescapedComma = new Regex(@"(?<!\\),");

    private readonly string provider;
    private readonly string server;
    private readonly string dn;

    public AdsPathName(string path, AdsPathSetType setType)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }
      if (setType != AdsPathSetType.Full)
      {
        throw new ArgumentOutOfRangeException(nameof(setType));
      }
      Match match = fullPath.Match(path);
      provider = match.Groups["provider"].Value;
      server = match.Groups["server"].Value;
      dn = match.Groups["dn"].Value;
    }

    /// <summary>
    /// The parts are given as they were set, with their escapes.
    /// </summary>
    public AdsPathEscapeMode EscapedMode { get; set; }

    public string Retrieve(AdsFormat format)
    {
      string[] parts = dn.Length == 0 ? new string[0] : unescapedComma.Split(dn).Select(p => p.Trim()).ToArray();
      string[] parent = parts.Skip(1).ToArray();
      string value;
      switch (format)
      {
        case AdsFormat.Windows:
          value = Compose(server, string.Join("/", parts.Reverse()));
          break;
        case AdsFormat.WindowsNoServer:
          value = Compose(null, string.Join("/", parts.Reverse()));
          break;
        case AdsFormat.WindowsDN:
          value = string.Join("/", parts.Reverse());
          break;
        case AdsFormat.WindowsParent:
          value = Compose(server, string.Join("/", parent.Reverse()));
          break;
        case AdsFormat.X500:
          value = Compose(server, dn);
          break;
        case AdsFormat.X500NoServer:
          value = Compose(null, dn);
          break;
        case AdsFormat.X500DN:
          value = dn;
          break;
        case AdsFormat.X500Parent:
          value = Compose(server, string.Join(",", parent));
          break;
        case AdsFormat.Server:
          value = server;
          break;
        case AdsFormat.Provider:
          value = provider;
          break;
        case AdsFormat.Leaf:
          value = parts.FirstOrDefault() ?? string.Empty;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(format));
      }

      return value;
    }

    private string Compose(string host, string path)
    {
      string location = string.Join("/", new[] { host, path }.Where(s => !string.IsNullOrEmpty(s)));
      return provider.Length == 0 ? location : provider + "://" + location;
    }
  }
}
