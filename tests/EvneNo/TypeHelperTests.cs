/*
 * Tests the reflection helpers in TypeHelper: finding an attribute declared on an overridden base
 * property, getting a PropertyInfo from a lambda, copying properties between objects, and calling
 * a base method without virtual dispatch. It also covers the rules for simple types, generic base
 * classes, conversion and floating-point equality. Base and Derived supply the override cases, and
 * Names is a class that inherits a closed List<string>.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace EvneNo.Tests {
    public class TypeHelperTests {
        public class Base {
            public int Field;

            /// <summary>
            /// Only the base declaration carries DebugLog and the override in Derived has none, so
            /// the lookups below must reach the base property to find it.
            /// </summary>
            [DebugLog]
            public virtual int Count { get; set; }

            public string Text { get; set; }

            public virtual string Name() => "base";
        }

        public class Derived: Base {
            public override int Count { get; set; }

            public override string Name() => "derived";
        }

        public class Names: List<string> {}

        [Fact]
        public void FindsAttributeOnOverriddenBaseProperty() {
            var property = typeof(Derived).GetProperty("Count");
            Assert.NotNull(TypeHelper.GetCustomAttribute<DebugLogAttribute>(property));
            // With false the attribute is not found, so the base declaration is not searched.
            Assert.Null(TypeHelper.GetCustomAttribute<DebugLogAttribute>(property, false));
            Assert.Single(TypeHelper.GetCustomAttributes<DebugLogAttribute>(property));
        }

        [Fact]
        public void ExtractsAndAssignsProperties() {
            var source = new Derived { Count = 3, Text = "x" };
            Assert.Equal("Count", TypeHelper.ExtractPropertyInfo(() => source.Count).Name);
            // Field is a field, not a property, so extraction throws ArgumentException.
            Assert.Throws<ArgumentException>(() => TypeHelper.ExtractPropertyInfo(() => source.Field));
            var target = new Base();
            // The values are copied through Base's properties, so Count and Text arrive on the
            // target.
            TypeHelper.Assign<Base>(source, target);
            Assert.Equal(3, target.Count);
            Assert.Equal("x", target.Text);
        }

        [Fact]
        public void CallsBaseImplementationNonVirtually() {
            // The delegate is bound to Base.Name itself, so calling it on a Derived returns base
            // rather than derived. Asking for a delegate whose signature does not match gives
            // null.
            var call = typeof(Base).GetNonVirtualMethod<Func<Base, string>>("Name");
            Assert.Equal("base", call(new Derived()));
            Assert.Null(typeof(Base).GetNonVirtualMethod<Func<Base, int, string>>("Name"));
        }

        [Fact]
        public void TypeRules() {
            Assert.True(typeof(DayOfWeek).IsSimpleType());
            // An enum counts as a simple type, but decimal does not.
            Assert.False(typeof(decimal).IsSimpleType());
            Assert.True(typeof(Names).IsSubclassOfRawGeneric(typeof(List<>)));
            // Only base classes are searched: List<> matches, but the interface IEnumerable<> does
            // not.
            Assert.False(typeof(Names).IsSubclassOfRawGeneric(typeof(IEnumerable<>)));
            // A nullable target converts to its underlying type, and null converts to null even
            // for a value type.
            Assert.Equal(5, TypeHelper.ChangeType("5", typeof(int?)));
            Assert.Null(TypeHelper.ChangeType(null, typeof(int)));
            // In double arithmetic 0.1 + 0.2 is not exactly 0.3, so AreEqual must allow a small
            // tolerance.
            Assert.True(TypeHelper.AreEqual(0.1 + 0.2, 0.3));
        }
    }
}
