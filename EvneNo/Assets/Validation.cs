namespace EvneNo.Assets {
    /// <summary>
    /// Validation messages; {0} is the field's display name.
    /// </summary>
    public static class Validation {
        public static string FieldIsRequired => "The {0} field is required.";

        public static string FieldIsInvalid => "The {0} field is invalid.";
    }
}
