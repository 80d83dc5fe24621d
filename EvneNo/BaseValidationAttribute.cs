using System;
using System.ComponentModel.DataAnnotations;

namespace EvneNo {
    /// <summary>
    /// Represents the base validation attribute.
    /// </summary>
    public abstract class BaseValidationAttribute : ValidationAttribute {
        /// <summary>
        /// Returns the error message for the value, or null or empty when the value is valid.
        /// </summary>
        protected abstract string GetError(object value, ValidationContext validationContext);

        /// <summary>
        /// Determines whether a specified object is valid.
        /// </summary>
        /// <param name="value">The value of the object to validate.</param>
        /// <param name="validationContext">The context information about the validation operation.</param>
        /// <returns>An instance of the System.ComponentModel.DataAnnotations.ValidationResult class.</returns>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
            // The error is computed before the context is checked, so a valid value passes even
            // with a null context.
            string error = GetError(value, validationContext);
            if(StringUtility.IsNullOrEmpty(error)) {
                return ValidationResult.Success;
            }
            if(validationContext == null) {
                throw new ArgumentNullException(nameof(validationContext));
            }
            // The member name is attached only when the context has one, letting callers map the
            // error to a field.
            return new ValidationResult(error, validationContext.MemberName == null ? null : new[] { validationContext.MemberName });
        }

        /// <summary>
        /// Formats the current field error.
        /// </summary>
        /// <param name="error">The error message.</param>
        /// <param name="validationContext">The context information about the validation operation.</param>
        /// <returns>The formatted error message.</returns>
        protected static string FormatFieldError(string error, ValidationContext validationContext) {
            if(validationContext == null) {
                throw new ArgumentNullException(nameof(validationContext));
            }
            // The message is a format string whose {0} placeholder receives the field's display
            // name.
            return string.Format(error, validationContext.DisplayName);
        }

        /// <summary>
        /// Gets the current field required error.
        /// </summary>
        /// <param name="validationContext">The context information about the validation operation.</param>
        /// <returns>The string.</returns>
        protected static string GetFieldRequiredError(ValidationContext validationContext) {
            return FormatFieldError(Assets.Validation.FieldIsRequired, validationContext);
        }

        /// <summary>
        /// Gets the current field required error.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="validationContext">The context information about the validation operation.</param>
        /// <returns>The string.</returns>
        protected static string GetFieldRequiredError(object value, ValidationContext validationContext) {
            // Only null and the empty string count as missing; whitespace-only strings pass as
            // present.
            return value == null || Equals(value, string.Empty)
                ? GetFieldRequiredError(validationContext)
                : null;
        }

        /// <summary>
        /// Gets the current field invalid error.
        /// </summary>
        /// <param name="validationContext">The context information about the validation operation.</param>
        /// <returns>The string.</returns>
        protected static string GetFieldInvalid(ValidationContext validationContext) {
            return FormatFieldError(Assets.Validation.FieldIsInvalid, validationContext);
        }
    }
}
