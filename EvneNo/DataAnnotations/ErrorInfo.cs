namespace EvneNo.DataAnnotations
{
    /// <summary>
    /// A validation error of one property.
    /// </summary>
    public class ErrorInfo
    {
    }
}
