/*
 * Reports an error when an int member of a SqlColumn is larger than that column's Max, and applies
 * no limit when Max is null.
 */
namespace DatabaseSizeEstimator
{
    using System;
    using System.ComponentModel.DataAnnotations;

    using EvneNo;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MaxLengthValidatorAttribute : BaseValidationAttribute
    {
        protected override string GetError(object value, ValidationContext validationContext)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (validationContext == null)
            {
                throw new ArgumentNullException("validationContext");
            }

            // Both casts assume the attribute sits on an int property of a SqlColumn, so any other
            // owner or member type fails here.
            int size = (int)value;
            var column = (SqlColumn)validationContext.ObjectInstance;

            if (!column.Max.HasValue)
            {
                return null;
            }

            // Example: with Max 50, a value of 60 gives "The maximum value is 50", while exactly
            // 50 passes.
            if (size > column.Max)
            {
                return string.Format("The maximum value is {0}", column.Max.Value);
            }

            return null;
        }
    }
}
