namespace EvneNo.DataAnnotations
{
    /// <summary>
    /// A validation error of one property.
    /// </summary>
    public class ErrorInfo
    {
        public ErrorInfo(string propertyName, string errorMessage)
        {
            PropertyName = propertyName;
            ErrorMessage = errorMessage;
        }

        public string PropertyName { get; }

        public string ErrorMessage { get; }
    }
}
