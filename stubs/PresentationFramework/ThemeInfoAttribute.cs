// Stand-in for WPF's PresentationFramework under Mono, which has no WPF (see README.md): only the
// ThemeInfo attribute of the program's assembly, which Mono must resolve when a ResourceManager
// reads the program's assembly attributes. Copied beside the tests alone; WPF itself serves the
// program.
namespace System.Windows
{
    public enum ResourceDictionaryLocation
    {
        None,
        SourceAssembly,
        ExternalAssembly,
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
        }
    }
}
