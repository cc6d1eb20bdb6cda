// Part of the .NET MAUI stand-in: the XAML markup-extension types the app code calls directly (XamlCompilation, AppThemeBindingExtension, XamlServiceProvider).
namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>
    /// Only Compile is defined here; MAUI's enum also has Skip = 1.
    /// </summary>
    [Flags] public enum XamlCompilationOptions { Compile = 2 }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute { public XamlCompilationAttribute(XamlCompilationOptions o) => XamlCompilationOptions = o; public XamlCompilationOptions XamlCompilationOptions { get; set; } }
    public interface IMarkupExtension { object ProvideValue(IServiceProvider serviceProvider); }
    public interface IMarkupExtension<out T> : IMarkupExtension { new T ProvideValue(IServiceProvider serviceProvider); }
    public interface IProvideValueTarget { object TargetObject { get; } object TargetProperty { get; } }
    public sealed class AppThemeBindingExtension : IMarkupExtension<BindingBase>
    {
        /// <summary>
        /// Only Light and Dark are passed on. MAUI's extension also has Default and Value.
        /// </summary>
        public object? Light { get; set; } public object? Dark { get; set; }
        public BindingBase ProvideValue(IServiceProvider sp) => new AppThemeBinding { Light = Light, Dark = Dark };
        object IMarkupExtension.ProvideValue(IServiceProvider sp) => ProvideValue(sp);
    }
}
namespace Microsoft.Maui.Controls.Xaml.Internals
{
    public class XamlServiceProvider : IServiceProvider
    {
        readonly Dictionary<Type, object> _s = new();
        public void Add(Type type, object service) => _s[type] = service;
        public object? GetService(Type serviceType) => _s.TryGetValue(serviceType, out var s) ? s : null;
    }
    public class ValueTargetProvider : Microsoft.Maui.Controls.Xaml.IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty) { TargetObject = targetObject; TargetProperty = targetProperty; }
        public object TargetObject { get; } public object TargetProperty { get; }
    }
}
