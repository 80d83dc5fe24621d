/*
 * Marks classes, enums and properties for TypeScript generation. It carries either a target file,
 * path, output name and interface flag, or just an inclusion choice with an optional name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace EvneNo {
    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments")]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property)]
    public sealed class GenerateTypeScriptAttribute: Attribute {
        /// <summary>
        /// A path that is null or whitespace is reported as ArgumentNullException.
        /// </summary>
        public GenerateTypeScriptAttribute([CanBeNull] string fileName, [NotNull] string path, [CanBeNull] string name = null, bool isInterface = false) {
            if(path.IsNullOrWhiteSpace()){
                throw new ArgumentNullException(nameof(path));
            }
            FileName = fileName;
            Path = path;
            Name = name;
            IsInterface = isInterface;
        }

        /// <summary>
        /// These two constructors leave FileName, Path and IsInterface unset. Passing false sets
        /// Exclude, and the default of true leaves the target included.
        /// </summary>
        public GenerateTypeScriptAttribute(bool include = true) {
            Exclude = !include;
        }

        public GenerateTypeScriptAttribute(string name, bool include = true) {
            Exclude = !include;
            Name = name;
        }

        [CanBeNull]
        public string FileName { get; }

        [CanBeNull]
        public string Path { get; }

        [CanBeNull]
        public string Name { get; }

        public bool Exclude { get; }
        public bool IsInterface { get; }
    }
}
