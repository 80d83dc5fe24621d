/*
 * Lets an enum state whether code should treat it as a flags enum, overriding the plain
 * FlagsAttribute check.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo {
    [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class FlagsOverrideAttribute: FlagsAttribute {
        /// <summary>
        /// An explicit FlagsOverrideAttribute decides on its own, even when it says false. Only
        /// without one does a plain FlagsAttribute count. Since this class derives from
        /// FlagsAttribute, the override is checked first and wins. Non-enum types throw.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public static bool IsFlags(Type type) {
            if(type == null) {
                throw new ArgumentNullException(nameof(type));
            }
            if(!type.IsEnum) {
                throw new ArgumentException("The type is not Enum.", nameof(type));
            }
            var attribute = TypeHelper.GetCustomAttribute<FlagsOverrideAttribute>(type, true);
            return attribute != null
                ? attribute.TreatAsFlagsInCode
                : TypeHelper.GetCustomAttribute<FlagsAttribute>(type, true) != null;
        }

        /// <summary>
        /// Defaults to false, so a bare [FlagsOverride] makes IsFlags report false even though the
        /// attribute is itself a FlagsAttribute.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public FlagsOverrideAttribute(bool treatAsFlagsInCode = false) {
            TreatAsFlagsInCode = treatAsFlagsInCode;
        }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public bool TreatAsFlagsInCode { get; }
    }
}
