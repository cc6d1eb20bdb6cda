// Part of the .NET MAUI stand-in: Microsoft.Maui primitives, enums and the handler/app/window interfaces.
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui;

public interface IElement { }
public interface IView : IElement { }
public interface IApplication : IElement
{
    IWindow CreateWindow(IActivationState? activationState);
}
public interface IWindow : IElement { }
public interface IActivationState { IMauiContext Context { get; } }
public interface IMauiContext { IServiceProvider Services { get; } }
public interface IElementHandler
{
    IMauiContext? MauiContext { get; }
}

public interface IPlatformApplication
{
    static IPlatformApplication? Current { get; set; }
    IServiceProvider Services { get; }
    IApplication Application { get; }
}

public sealed class MauiContext : IMauiContext
{
    public MauiContext(IServiceProvider services) => Services = services;
    public IServiceProvider Services { get; }
}

public sealed class ElementHandler : IElementHandler
{
    public ElementHandler(IMauiContext context) => MauiContext = context;
    public IMauiContext? MauiContext { get; }
}

public readonly struct Thickness
{
    public double Left { get; }
    public double Top { get; }
    public double Right { get; }
    public double Bottom { get; }
    public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
    public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
    public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    public override string ToString() => FormattableString.Invariant($"{Left},{Top},{Right},{Bottom}");

    public static Thickness Parse(string text)
    {
        var p = text.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
        return p.Length switch { 1 => new(p[0]), 2 => new(p[0], p[1]), _ => new(p[0], p[1], p[2], p[3]) };
    }
}

public readonly struct CornerRadius
{
    public double TopLeft { get; }
    public double TopRight { get; }
    public double BottomLeft { get; }
    public double BottomRight { get; }
    public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
    public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
    { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
    public static implicit operator CornerRadius(double uniformRadius) => new(uniformRadius);
    public static CornerRadius Parse(string text)
    {
        var p = text.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
        return p.Length == 1 ? new(p[0]) : new(p[0], p[1], p[2], p[3]);
    }
}

public enum TextAlignment { Start, Center, End }
/// <summary>
/// This stub has three of MAUI's six modes, and TailTruncation is 2 here but 4 in MAUI, so integer
/// casts and stored numbers differ.
/// </summary>
public enum LineBreakMode { NoWrap, WordWrap, TailTruncation }
public enum ScrollOrientation { Vertical, Horizontal }
/// <summary>
/// Always is missing, so Never is 1 here but 2 in MAUI.
/// </summary>
public enum ScrollBarVisibility { Default, Never }
/// <summary>
/// Go is 1 here but 2 in MAUI, which also has Done, Next, Search and Send.
/// </summary>
public enum ReturnType { Default, Go }
public enum Aspect { AspectFit }
public enum GridUnitType { Absolute, Star, Auto }

