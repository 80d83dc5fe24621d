/*
 * Namespace string constants: DataContract equals Serialization, and each service constant extends
 * Services by one path segment.
 */
namespace EvneNo
{
  public static class Namespaces
  {
    public const string Serialization = "http://www.evneno.com";
    public const string DataContract = Serialization;
    public const string Services = "http://www.evneno.com/Services";
    public const string ImportService = "http://www.evneno.com/Services/Import";
    public const string ManagementService = "http://www.evneno.com/Services/Management";
    public const string MaintenanceService = "http://www.evneno.com/Services/Maintenance";
  }
}
