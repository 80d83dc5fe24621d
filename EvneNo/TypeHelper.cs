namespace EvneNo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    ///   This class contains methods for manipulating with type instances, i.e. finding custom attributes, checking whether a given type is
    ///   a value type, finding base class as interfaces etc.
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        ///   The namespace used for serialization contracts.
        /// </summary>
        public const string GlobalSerializationNamespace = "http://www.vendor.example";

        #region Public methods

        #region Types processing

        /// <summary>
        /// Returns the first attribute of type T, or null when there is none. With inherit true,
        /// attributes declared on base members are included as well.
        /// </summary>
        public static T GetCustomAttribute<T>(this ICustomAttributeProvider provider, bool inherit = true) where T : Attribute
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            var attributes = provider is MemberInfo member ? Attribute.GetCustomAttributes(member, typeof(T), inherit) : provider.GetCustomAttributes(typeof(T), inherit);
            return attributes.Cast<T>().FirstOrDefault();
        }

        /// <summary>
        /// The result is never null. It is an empty list when no attribute of type T is present.
        /// </summary>
        public static List<T> GetCustomAttributes<T>(this ICustomAttributeProvider provider, bool inherit = true) where T : Attribute
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            var attributes = provider is MemberInfo member ? Attribute.GetCustomAttributes(member, typeof(T), inherit) : provider.GetCustomAttributes(typeof(T), inherit);
            return attributes.Cast<T>().ToList();
        }

        /// <summary>
        ///   Extracts the property info.
        /// </summary>
        public static PropertyInfo ExtractPropertyInfo<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // Expects a body like "() => obj.Prop". A body wrapped in a conversion, such as a cast
            // to object, is not a MemberExpression and is rejected.
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            }

            // A member access to a field yields a FieldInfo, so it is rejected here.
            var propertyInfo = memberExpression.Member as PropertyInfo;
            if (propertyInfo == null)
            {
                throw new ArgumentException("The member access expression does not access a property.", "propertyExpression");
            }

            return propertyInfo;
        }
        #endregion

        #region Hash codes calculation

        /// <summary>
        ///   Calculates the hash code.
        /// </summary>
        public static int CalculateHashCode(this string str)
        {
            // ReSharper disable ConstantNullCoalescingCondition
            return str == null ? 0 : str.GetHashCode();

            // ReSharper restore ConstantNullCoalescingCondition
        }

        /// <summary>
        ///   Calculates the hash code.
        /// </summary>
        /// <typeparam name="T">Nullable type with the value type parameter.</typeparam>
        public static int CalculateHashCode<T>(this T? value) where T : struct
        {
            // ReSharper disable ConstantNullCoalescingCondition
            return value == null ? 0 : value.GetValueOrDefault().GetHashCode();

            // ReSharper restore ConstantNullCoalescingCondition
        }
        #endregion

        #region Helpers

        /// <summary>
        ///   Assigns the property values of the specified source to a target.
        /// </summary>
        public static void Assign<T>(T source, T target)
        {
            // Properties come from the static type T, not the runtime type, so properties that
            // exist only on a derived runtime type are not copied. Values are copied as they are,
            // so reference-typed properties end up shared between source and target.
            foreach (var pi in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Indexers are skipped because they cannot be read or written without index
                // arguments.
                if (pi.CanRead && pi.CanWrite && !pi.GetIndexParameters().Any())
                {
                    pi.SetValue(target, pi.GetValue(source, null), null);
                }
            }
        }

        /// <summary>
        ///   Assigns the public property values of the specified source to a target.
        /// </summary>
        public static void Assign<TSource, TTarget>(TSource source, TTarget target)
        {
            var sourceType = typeof(TSource);
            var targetType = typeof(TTarget);
            foreach (var sourceProperty in sourceType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (sourceProperty.CanRead && !sourceProperty.GetIndexParameters().Any())
                {
                    // The target property is matched by name only. If the types don't fit,
                    // SetValue throws.
                    var targetProperty = targetType.GetProperty(sourceProperty.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (targetProperty != null && targetProperty.CanWrite)
                    {
                        targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the type is simple.
        /// </summary>
        public static bool IsSimpleType(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Decimal, DateTime, Guid and Nullable<T> are not simple by this rule. IntPtr, char
            // and bool are simple, because they are primitive.
            return type.IsPrimitive || type.IsEnum || type == typeof(string);
        }

        /// <summary>
        ///   Gets a value indicating whether the specified type is subclass of raw generic type.
        /// </summary>
        public static bool IsSubclassOfRawGeneric(this Type toCheck, Type generic)
        {
            if (toCheck == null)
            {
                throw new ArgumentNullException("toCheck");
            }

            if (generic == null)
            {
                throw new ArgumentNullException("generic");
            }

            // Walks only the base-class chain, so interfaces are never matched. Generic arguments
            // are ignored: a class deriving from List<string> matches typeof(List<>).
            while (toCheck != null)
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }

                toCheck = toCheck.BaseType;
            }

            return false;
        }

        /// <summary>
        ///   Creates the non-virtual dynamic method for a given MethodInfo.
        /// </summary>
        /// <param name="method">The method.</param>
        [SecurityCritical]
        public static DynamicMethod CreateNonVirtualDynamicMethod(MethodInfo method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // An instance method gets its target as an extra first parameter. For example,
            // Foo.Bar(int) becomes (Foo, int).
            var skipFirst = method.IsStatic ? 0 : 1;
            var parameters = method.GetParameters();
            var parameterCount = parameters.Length + skipFirst;
            var parameterTypes = new Type[parameterCount];
            if (skipFirst > 0)
            {
                parameterTypes[0] = method.DeclaringType;
            }

            for (var i = skipFirst; i < parameterCount; i++)
            {
                parameterTypes[i] = parameters[i - skipFirst].ParameterType;
            }

            DynamicMethod dynamicMethod = new DynamicMethod("NonVirtualInvoker_" + method.Name, method.ReturnType, parameterTypes, true);
            var generator = dynamicMethod.GetILGenerator();

            // load all parameters
            for (var i = 0; i < parameterTypes.Length; i++)
            {
                generator.Emit(OpCodes.Ldarg, (short)i);
            }

            // Call rather than Callvirt runs exactly this implementation, even when a derived type
            // overrides it. Producing that non-virtual call is the purpose of the method.
            generator.EmitCall(OpCodes.Call, method, null);
            generator.Emit(OpCodes.Ret);

            return dynamicMethod;
        }

        /// <summary>
        ///   Creates the delegate pointing at non-virtual method tied to a given instance.
        /// </summary>
        /// <typeparam name="TDelegate">
        ///   The type of the delegate.
        ///   Please note that the first argument of delegate must be an instance of a target type.
        /// </typeparam>
        [SecurityCritical]
        public static TDelegate GetNonVirtualMethod<TDelegate>(this MethodInfo method) where TDelegate : class
        {
            var dynamicMethod = CreateNonVirtualDynamicMethod(method);
            // The delegate signature must be the declaring type followed by the method's
            // parameters, with the same return type.
            return dynamicMethod.CreateDelegate(typeof(TDelegate)) as TDelegate;
        }

        /// <summary>
        ///   Creates the delegate pointing at non-virtual method tied to a given instance.
        /// </summary>
        /// <typeparam name="TDelegate">
        ///   The type of the delegate.
        ///   Please note that the first argument of delegate must be an instance of a target type.
        /// </typeparam>
        [SecurityCritical]
        public static TDelegate GetNonVirtualMethod<TDelegate>(this Type type, string name) where TDelegate : class
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var delegateType = typeof(TDelegate);
            // The class constraint cannot restrict TDelegate to delegates, so this is checked at
            // runtime.
            if (!typeof(MulticastDelegate).IsAssignableFrom(delegateType))
            {
                throw new InvalidOperationException("Expecting type parameter to be a Delegate type, but got " + delegateType.FullName);
            }

            // The first Invoke parameter is the instance, and the rest select the overload. For
            // example, Action<Foo, int, string> looks up name(int, string).
            var parameters = delegateType.GetMethod("Invoke").GetParameters();
            var parameterCount = parameters.Length - 1;
            var parameterTypes = new Type[parameterCount];
            for (var i = 0; i < parameterCount; i++)
            {
                parameterTypes[i] = parameters[i + 1].ParameterType;
            }

            // Only instance methods with exactly these parameter types are found, whether public
            // or non-public. Otherwise the result is null.
            var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, parameterTypes, null);
            if (method == null)
            {
                return null;
            }

            var dynamicMethod = CreateNonVirtualDynamicMethod(method);
            return dynamicMethod.CreateDelegate(delegateType) as TDelegate;
        }

        /// <summary>
        ///   Changes the type of the specified value.
        /// </summary>
        public static object ChangeType(object value, Type conversionType)
        {
            if (conversionType == null)
            {
                throw new ArgumentNullException("conversionType");
            }

            // A null value returns null even when the target is a value type.
            if (value == null)
            {
                return null;
            }

            // Nullable types cannot be converted with Convert.ChangeType,
            // so we need to substitute with base type
            conversionType = GetBaseTypeForNullable(conversionType);

            // Same type, then return as is
            if (value.GetType() == conversionType)
            {
                return value;
            }

            // A value that is not IConvertible can only reach a string target through ToString.
            // Any other target is passed to Convert.ChangeType.
            if (!(value is IConvertible) && conversionType == typeof(string))
            {
                return value.ToString();
            }

            // A null provider means the current culture formats and parses numbers and dates.
            return Convert.ChangeType(value, conversionType, null);
        }

        /// <summary>
        ///   Gets the base type for nullable if it is a nullable type.
        /// </summary>
        public static Type GetBaseTypeForNullable(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // For example, int? becomes int. Every other type is returned unchanged.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = Nullable.GetUnderlyingType(type);
            }

            return type;
        }

        /// <summary>
        ///   Validates a non-nullable reference type to be not null and throws if it is.
        /// </summary>
        /// <typeparam name="T">The target type.</typeparam>
        /// <param name="value">The value.</param>
        public static T ValidateNull<T>(T value) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return value;
        }

        /// <summary>
        ///   Calculates whether the two double values are approximately equal by epsilon.
        /// </summary>
        public static bool AreEqual(double firstValue, double secondValue, double epsilon = 0.0000000001)
        {
            // The difference is absolute, not relative, and the comparison is strict. A difference
            // of exactly epsilon, or any NaN, gives false.
            return Math.Abs(firstValue - secondValue) < epsilon;
        }

        #endregion

        #region System features

        /// <summary>
        /// Reports true while the current thread is handling an exception. Either marshal call
        /// reporting one is enough; a runtime that cannot tell (Mono) gives false.
        /// </summary>
        public static bool IsInException()
        {
            //does the process' current execution stack contain an exception?
            try
            {
                return Marshal.GetExceptionPointers() != IntPtr.Zero || Marshal.GetExceptionCode() != 0;
            }
            catch (Exception e) when (e is NotImplementedException || e is NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reflects the current process, not the OS. A 32-bit process on a 64-bit OS gives false.
        /// </summary>
        public static bool Is64Bit
        {
            get { return IntPtr.Size == 8; }
        }
        #endregion
    }
    #endregion
}
