// Stand-in for System.Windows.Interactivity's CustomPropertyValueEditor attribute: a designer hint on how to edit a property.
namespace System.Windows.Interactivity
{
    public enum CustomPropertyValueEditor
    {
        ElementBinding
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CustomPropertyValueEditorAttribute : Attribute
    {
        public CustomPropertyValueEditorAttribute(CustomPropertyValueEditor customPropertyValueEditor)
        {
            CustomPropertyValueEditor = customPropertyValueEditor;
        }

        public CustomPropertyValueEditor CustomPropertyValueEditor { get; }
    }
}
