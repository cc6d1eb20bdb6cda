// Stand-in for .NET MAUI's runtime XAML loader (Microsoft.Maui.Controls.Xaml): builds an element tree from the .xaml embedded in the app.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

public static class Extensions
{
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
    {
        XamlLoader.Load(view!, callingType);
        return view;
    }
}

public class XamlParseException(string message, Exception? inner = null) : Exception(message, inner);

static class XamlLoader
{
    internal const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
    internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
    static readonly Dictionary<Assembly, List<(string Name, XDocument Doc)>> docs = new();

    internal static List<(string Name, XDocument Doc)> Docs(Assembly asm)
    {
        lock (docs)
        {
            if (docs.TryGetValue(asm, out var list)) return list;
            list = new();
            foreach (var n in asm.GetManifestResourceNames())
                if (n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                {
                    using var s = asm.GetManifestResourceStream(n)!;
                    list.Add((n.Replace('\\', '/'), XDocument.Load(s)));
                }
            return docs[asm] = list;
        }
    }

    public static void Load(object view, Type callingType)
    {
        // The XAML is found by matching each embedded .xaml root's x:Class against the calling
        // type's full name, whereas MAUI looks the resource up through the assembly's
        // XamlResourceId attributes.
        var (name, doc) = Docs(callingType.Assembly).FirstOrDefault(d => (string?)d.Doc.Root!.Attribute(X + "Class") == callingType.FullName);
        if (doc == null) throw new XamlParseException($"No embedded XAML has x:Class=\"{callingType.FullName}\"");
        var scope = view is BindableObject bo ? NameScope.GetNameScope(bo) ?? new NameScope() : new NameScope();
        if (view is BindableObject b) NameScope.SetNameScope(b, scope);
        new XamlBuilder(view, callingType.Assembly, name, scope, new()).Fill(view, doc.Root!);
    }
}

sealed record Markup(string Name, object? Positional, Dictionary<string, object> Named);

sealed class XamlBuilder(object root, Assembly asm, string path, INameScope scope, List<object> stack)
{
    const BindingFlags Inst = BindingFlags.Public | BindingFlags.Instance;
    const BindingFlags Stat = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Dictionary<XName, Type?> typeCache = new();
    static readonly string[] mauiNamespaces = ["Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui", "Microsoft.Maui.Layouts", "Microsoft.Maui.Controls.Xaml"];

    static bool IsPropertyElement(XElement e) => e.Name.LocalName.Contains('.');

    public void Fill(object obj, XElement el, HashSet<string>? consumed = null)
    {
        stack.Add(obj);
        try
        {
            var attrs = el.Attributes().Where(a => !a.IsNamespaceDeclaration && !(consumed?.Contains(a.Name.LocalName) ?? false))
                .OrderBy(a => a.Name.LocalName is "Property" or "TargetType" ? 0 : 1);
            foreach (var a in attrs)
            {
                if (a.Name.Namespace == XamlLoader.X)
                {
                    if (a.Name.LocalName == "Name") scope.RegisterName(a.Value, obj);
                    continue;
                }
                if (a.Name.Namespace != XNamespace.None) continue;
                if (obj is ResourceDictionary rd && a.Name.LocalName == "Source") { LoadSource(rd, a.Value); continue; }
                SetMember(obj, a.Name.LocalName, ParseValue(a.Value, el), el);
            }
            var content = new List<XElement>();
            foreach (var c in el.Elements())
            {
                if (!IsPropertyElement(c)) { content.Add(c); continue; }
                var local = c.Name.LocalName;
                var owner = ResolveType(c.Name.Namespace + local[..local.IndexOf('.')], c);
                Assign(obj, owner, local[(local.IndexOf('.') + 1)..], c);
            }
            if (content.Count > 0)
            {
                var cp = ContentProperty(obj);
                if (cp == null) foreach (var c in content) AddTo(obj, Create(c), c);
                else Assign(obj, obj.GetType(), cp, el, content);
            }
        }
        finally { stack.RemoveAt(stack.Count - 1); }
    }

    static string? ContentProperty(object obj)
    {
        for (var t = obj.GetType(); t != null; t = t.BaseType)
        {
            var a = t.GetCustomAttributes(false).FirstOrDefault(x => x.GetType().Name == "ContentPropertyAttribute");
            if (a != null) return (string?)a.GetType().GetProperty("Name")?.GetValue(a);
        }
        if (obj is ResourceDictionary) return null;
        if (GetProp(obj.GetType(), "Content") != null) return "Content";
        if (obj is IList || CollectionItemType(obj.GetType()) != null) return null;
        return new[] { "Children", "Items", "Setters", "GradientStops", "Spans" }.FirstOrDefault(n => GetProp(obj.GetType(), n) != null);
    }

    // A property element (or the content property): sets the single child or adds each child to the collection.
    void Assign(object obj, Type owner, string prop, XElement pe, List<XElement>? children = null)
    {
        children ??= pe.Elements().ToList();
        var name = owner.IsInstanceOfType(obj) && GetProp(obj.GetType(), prop) != null ? prop : owner.Name + "." + prop;
        if (children.Count == 0)
        {
            SetMember(obj, name, ParseValue(pe.Value.Trim(), pe), pe, owner);
            return;
        }
        var bp = FindBP(owner, prop);
        var pi = GetProp(obj.GetType(), prop);
        var propType = bp?.ReturnType ?? pi?.PropertyType ?? typeof(object);
        object? coll = null;
        foreach (var c in children)
        {
            var v = Create(c);
            if (children.Count == 1 && coll == null && (propType.IsInstanceOfType(v) || v is BindingBase || !IsCollection(propType)))
            {
                SetMember(obj, name, v, c, owner);
                return;
            }
            coll ??= bp != null && obj is BindableObject bo ? bo.GetValue(bp) : pi?.GetValue(obj);
            if (coll == null && pi?.CanWrite == true && !propType.IsAbstract && !propType.IsInterface)
                pi.SetValue(obj, coll = Activator.CreateInstance(propType));
            if (coll == null) throw new XamlParseException($"{obj.GetType().Name}.{prop} has no collection to add to");
            AddTo(coll, v, c);
        }
    }

    static bool IsCollection(Type t) => t != typeof(string) && (typeof(IEnumerable).IsAssignableFrom(t) || CollectionItemType(t) != null);

    static Type? CollectionItemType(Type t) =>
        (t.IsInterface && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ICollection<>) ? t : null)
        ?.GetGenericArguments()[0]
        ?? t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))?.GetGenericArguments()[0];

    void AddTo(object coll, object? item, XElement itemEl)
    {
        if (coll is ResourceDictionary rd)
        {
            var key = (string?)itemEl.Attribute(XamlLoader.X + "Key");
            if (key != null) rd.Add(key, item!);
            else if (item is ResourceDictionary m) rd.MergedDictionaries.Add(m);
            else throw new XamlParseException($"<{itemEl.Name.LocalName}> in a ResourceDictionary needs x:Key");
            return;
        }
        var et = CollectionItemType(coll.GetType());
        if (et != null)
        {
            typeof(ICollection<>).MakeGenericType(et).GetMethod("Add")!.Invoke(coll, [Coerce(item, et, itemEl)]);
            return;
        }
        if (coll is IList l) { l.Add(item); return; }
        throw new XamlParseException($"Cannot add <{itemEl.Name.LocalName}> to {coll.GetType().Name}");
    }

    object? Create(XElement el)
    {
        if (el.Name.Namespace == XamlLoader.X)
            return el.Name.LocalName == "Null" ? null : ConvertString(el.Value, ResolveType(el.Name, el), el);
        var type = ResolveType(el.Name, el);
        if (typeof(DataTemplate).IsAssignableFrom(type)) return Template(el);
        var text = string.Concat(el.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
        if (!el.HasElements && text.Length > 0 && (type.GetConstructor(Type.EmptyTypes) == null || type.IsValueType || type == typeof(Color)))
            return ConvertString(text, type, el);
        var consumed = new HashSet<string>();
        object obj;
        if (type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType) obj = Activator.CreateInstance(type)!;
        else
        {
            var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().All(p => el.Attribute(Pascal(p.Name!)) != null))
                ?? throw new XamlParseException($"No usable constructor for {type.Name}");
            var args = ctor.GetParameters().Select(p => { consumed.Add(Pascal(p.Name!)); return Coerce(ParseValue(el.Attribute(Pascal(p.Name!))!.Value, el), p.ParameterType, el); }).ToArray();
            obj = ctor.Invoke(args);
        }
        Fill(obj, el, consumed);
        if (text.Length > 0 && !el.HasElements && ContentProperty(obj) is string cp) SetMember(obj, cp, text, el);
        return obj;
    }

    static string Pascal(string s) => char.ToUpperInvariant(s[0]) + s[1..];

    DataTemplate Template(XElement el)
    {
        var inner = el.Elements().FirstOrDefault(e => !IsPropertyElement(e));
        var snapshot = stack.ToList();
        if (inner == null) throw new XamlParseException("Empty DataTemplate");
        return new DataTemplate(() =>
        {
            var sc = new NameScope();
            var o = new XamlBuilder(root, asm, path, sc, snapshot.ToList()).Create(inner)!;
            if (o is BindableObject bo) NameScope.SetNameScope(bo, sc);
            return o;
        });
    }

    void LoadSource(ResourceDictionary rd, string source)
    {
        var rel = source.Replace('\\', '/').TrimStart('/');
        var dir = path.Contains('/') ? path[..(path.LastIndexOf('/') + 1)] : "";
        var all = XamlLoader.Docs(asm);
        var hit = all.FirstOrDefault(d => d.Name == dir + rel);
        if (hit.Doc == null) throw new XamlParseException($"ResourceDictionary Source '{source}' is not an embedded XAML");
        new XamlBuilder(root, asm, hit.Name, scope, stack.ToList()).Fill(rd, hit.Doc.Root!);
    }

    // Sets an attribute or property element value: bindable property, attached property, CLR property or event.
    void SetMember(object obj, string name, object? value, XElement el, Type? owner = null)
    {
        var dot = name.IndexOf('.');
        var type = obj.GetType();
        if (dot > 0)
        {
            owner ??= ResolveTypeName(name[..dot], el);
            name = name[(dot + 1)..];
        }
        else owner = null;
        var bp = FindBP(owner ?? type, name);
        if (obj is Setter setter && name == "Value")
        {
            var vt = setter.Property?.ReturnType ?? typeof(object);
            setter.Value = value is AppThemeBinding t ? Theme(t, vt, el) : value is BindingBase ? value : Coerce(value, vt, el);
            return;
        }
        if (bp != null && obj is BindableObject bo)
        {
            if (value is AppThemeBinding t) bo.SetBinding(bp, Theme(t, bp.ReturnType, el));
            else if (value is BindingBase b) bo.SetBinding(bp, b);
            else bo.SetValue(bp, Coerce(value, bp.ReturnType, el));
            return;
        }
        if (value is AppThemeBinding tv) value = Application.Current?.RequestedTheme == AppTheme.Dark ? tv.Dark : tv.Light;
        if (owner != null && !owner.IsInstanceOfType(obj) || owner != null && GetProp(type, name) == null)
        {
            var set = owner.GetMethods(Stat).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2)
                ?? throw new XamlParseException($"{owner.Name} has no attached property {name}");
            set.Invoke(null, [obj, Coerce(value, set.GetParameters()[1].ParameterType, el)]);
            return;
        }
        var pi = GetProp(type, name);
        if (pi != null && pi.CanWrite)
        {
            pi.SetValue(obj, Coerce(value, pi.PropertyType, el));
            return;
        }
        var ev = type.GetEvent(name);
        if (ev != null && value is string handler)
        {
            var mi = root.GetType().GetMethod(handler, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                ?? throw new XamlParseException($"{root.GetType().Name} has no method {handler}");
            ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType!, root, mi));
            return;
        }
        if (pi != null && value != null && IsCollection(pi.PropertyType) && pi.GetValue(obj) is object c) { AddTo(c, value, el); return; }
        throw new XamlParseException($"{type.Name} has no settable property or event '{name}'");
    }

    AppThemeBinding Theme(AppThemeBinding t, Type type, XElement el) => new() { Light = Coerce(t.Light, type, el), Dark = Coerce(t.Dark, type, el) };

    static PropertyInfo? GetProp(Type t, string name) => t.GetProperties(Inst).FirstOrDefault(p => p.Name == name);

    static BindableProperty? FindBP(Type t, string name) =>
        (t.GetField(name + "Property", Stat)?.GetValue(null) ?? t.GetProperty(name + "Property", Stat)?.GetValue(null)) as BindableProperty;

    BindableProperty ResolveBP(string name, XElement el)
    {
        var dot = name.LastIndexOf('.');
        Type? t = dot > 0 ? ResolveTypeName(name[..dot], el) : null;
        for (int i = stack.Count - 1; t == null && i >= 0; i--)
            t = stack[i].GetType().GetProperty("TargetType", Inst)?.GetValue(stack[i]) as Type;
        if (t == null) throw new XamlParseException($"No TargetType to resolve property '{name}'");
        return FindBP(t, name[(dot + 1)..]) ?? throw new XamlParseException($"{t.Name} has no bindable property {name}");
    }

    object? ParseValue(string s, XElement el)
    {
        if (s.StartsWith("{}")) return s[2..];
        if (!s.StartsWith('{')) return s;
        int i = 0;
        return Eval(ParseMarkup(s, ref i), el);
    }

    static Markup ParseMarkup(string s, ref int i)
    {
        i++;
        int st = i;
        while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}') i++;
        var m = new Markup(s[st..i], null, new());
        object? pos = null;
        while (i < s.Length)
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
            if (i >= s.Length) break;
            if (s[i] == '}') { i++; break; }
            int ks = i;
            while (i < s.Length && s[i] is not ('=' or ',' or '}' or '{' or '\'')) i++;
            if (i < s.Length && s[i] == '=')
            {
                var key = s[ks..i].Trim();
                i++;
                while (char.IsWhiteSpace(s[i])) i++;
                m.Named[key] = ReadValue(s, ref i);
            }
            else { i = ks; pos = ReadValue(s, ref i); }
        }
        return m with { Positional = pos };
    }

    static object ReadValue(string s, ref int i)
    {
        if (s[i] == '{') return ParseMarkup(s, ref i);
        if (s[i] is '\'' or '"')
        {
            var q = s[i++];
            int qs = i;
            while (s[i] != q) i++;
            return s[qs..i++];
        }
        int st = i, depth = 0;
        while (i < s.Length && !(depth == 0 && s[i] is ',' or '}'))
        {
            if (s[i] == '{') depth++;
            if (s[i] == '}') depth--;
            i++;
        }
        return s[st..i].Trim();
    }

    object? Eval(Markup m, XElement el)
    {
        object? V(string key) => m.Named.TryGetValue(key, out var v) ? v is Markup mm ? Eval(mm, el) : v : null;
        var colon = m.Name.IndexOf(':');
        var local = colon >= 0 ? m.Name[(colon + 1)..] : m.Name;
        if (local.EndsWith("Extension")) local = local[..^9];
        var arg = m.Positional is Markup pm ? Eval(pm, el) : m.Positional;
        // Only these four markup extensions are evaluated; any other, such as DynamicResource,
        // x:Static, x:Reference or OnPlatform, throws here, whereas MAUI handles them.
        switch (local)
        {
            case "Binding":
                // Only the path, Converter and ConverterParameter are read; named settings such as
                // Mode, Source or StringFormat are parsed but dropped, unlike a MAUI binding,
                // which applies them.
                var b = new Binding((string?)arg ?? ".");
                if (V("Converter") is IValueConverter conv) b.Converter = conv;
                if (m.Named.ContainsKey("ConverterParameter")) b.ConverterParameter = V("ConverterParameter");
                return b;
            case "StaticResource":
                var key = (string)(arg ?? V("Key"))!;
                return FindResource(key, out var r) ? r : throw new XamlParseException($"StaticResource not found for key {key}");
            case "AppThemeBinding":
                return new AppThemeBinding { Light = V("Light"), Dark = V("Dark") };
            case "DataTemplate":
                return new DataTemplate(ResolveTypeName((string)arg!, el));
        }
        throw new XamlParseException($"Unknown markup extension {m.Name}");
    }

    bool FindResource(string key, out object? value)
    {
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            var o = stack[i];
            var rd = o as ResourceDictionary ?? (o is Element ? o.GetType().GetProperty("Resources", Inst)?.GetValue(o) as ResourceDictionary : null);
            if (rd != null && Lookup(rd, key, out value)) return true;
        }
        value = null;
        return Application.Current?.Resources is { } app && Lookup(app, key, out value);
    }

    static bool Lookup(ResourceDictionary rd, string key, out object? value)
    {
        if (rd.TryGetValue(key, out value)) return true;
        foreach (var md in rd.MergedDictionaries.Reverse())
            if (Lookup(md, key, out value)) return true;
        return false;
    }

    Type ResolveTypeName(string qname, XElement el)
    {
        var c = qname.IndexOf(':');
        var ns = c < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(qname[..c]) ?? throw new XamlParseException($"Unknown prefix in {qname}");
        return ResolveType(ns + qname[(c + 1)..], el);
    }

    Type ResolveType(XName name, XElement el)
    {
        lock (typeCache)
        {
            if (!typeCache.TryGetValue(name, out var t)) typeCache[name] = t = FindType(name);
            return t ?? throw new XamlParseException($"Type {name.LocalName} not found in {name.NamespaceName} (line {((IXmlLineInfo)el).LineNumber})");
        }
    }

    Type? FindType(XName name)
    {
        var ns = name.NamespaceName;
        var local = name.LocalName;
        if (name.Namespace == XamlLoader.X)
            return local switch
            {
                "String" => typeof(string), "Double" => typeof(double), "Int32" => typeof(int), "Int64" => typeof(long),
                "Boolean" => typeof(bool), "Decimal" => typeof(decimal), "Single" => typeof(float), "Char" => typeof(char),
                "Byte" => typeof(byte), "TimeSpan" => typeof(TimeSpan), "DateTime" => typeof(DateTime), "Object" => typeof(object),
                "Uri" => typeof(Uri), _ => null
            };
        if (ns == XamlLoader.MauiNs || ns == "")
        {
            Assembly[] asms = [typeof(BindableObject).Assembly, typeof(Color).Assembly];
            return mauiNamespaces.SelectMany(n => asms.Select(a => a.GetType(n + "." + local))).FirstOrDefault(t => t != null);
        }
        if (!ns.StartsWith("clr-namespace:")) return null;
        var parts = ns[14..].Split(';');
        var clrNs = parts[0];
        var asmName = parts.FirstOrDefault(p => p.StartsWith("assembly="))?[9..] ?? "";
        var full = clrNs + "." + local;
        if (asmName != "" && Type.GetType(full + ", " + asmName) is Type named) return named;
        var found = asm.GetType(full);
        if (found != null) return found;
        foreach (var r in asm.GetReferencedAssemblies())
        {
            try { found = Assembly.Load(r).GetType(full); } catch { }
            if (found != null) return found;
        }
        return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
    }

    object? Coerce(object? value, Type target, XElement el)
    {
        if (value == null || target.IsInstanceOfType(value)) return value;
        if (value is string s) return ConvertString(s, target, el);
        var u = Nullable.GetUnderlyingType(target);
        if (u != null) return Coerce(value, u, el);
        var op = Implicit(value.GetType(), target);
        if (op != null) return op.Invoke(null, [value]);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) return System.Convert.ChangeType(value, target, Inv);
        return value;
    }

    static MethodInfo? Implicit(Type from, Type to) =>
        to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.Name is "op_Implicit" && to.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

    object? ConvertString(string s, Type target, XElement el)
    {
        if (target == typeof(string) || target == typeof(object)) return s;
        target = Nullable.GetUnderlyingType(target) ?? target;
        s = s.Trim();
        if (target.IsEnum) return Enum.Parse(target, s.Replace('|', ','), true);
        if (target == typeof(bool)) return bool.Parse(s);
        if (target == typeof(Type)) return ResolveTypeName(s, el);
        if (target == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
        if (target.IsPrimitive || target == typeof(decimal)) return System.Convert.ChangeType(s, target, Inv);
        if (target == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
        if (target == typeof(DateTime)) return DateTime.Parse(s, Inv);
        if (target == typeof(Color)) return Color.Parse(s);
        if (target == typeof(BindableProperty)) return ResolveBP(s, el);
        if (target == typeof(GridLength)) return Length(s);
        if (target == typeof(RowDefinitionCollection))
            return new RowDefinitionCollection(s.Split(',').Select(p => new RowDefinition(Length(p))).ToArray());
        if (target == typeof(ColumnDefinitionCollection))
            return new ColumnDefinitionCollection(s.Split(',').Select(p => new ColumnDefinition(Length(p))).ToArray());
        var member = (object?)target.GetField(s, Stat) ?? target.GetProperty(s, Stat);
        if (member is FieldInfo f && target.IsAssignableFrom(f.FieldType)) return f.GetValue(null);
        if (member is PropertyInfo p && target.IsAssignableFrom(p.PropertyType)) return p.GetValue(null);
        if (target.GetCustomAttribute<TypeConverterAttribute>() is { } tca && Type.GetType(tca.ConverterTypeName) is { } tct
            && Activator.CreateInstance(tct) is TypeConverter tc && tc.CanConvertFrom(typeof(string)))
            return tc.ConvertFromInvariantString(s);
        var nums = s.Split(',', ' ', StringSplitOptions.RemoveEmptyEntries);
        if (nums.All(n => double.TryParse(n, NumberStyles.Float, Inv, out _)))
        {
            var ctor = target.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == nums.Length && c.GetParameters().All(q => q.ParameterType == typeof(double)));
            if (ctor != null) return ctor.Invoke(nums.Select(n => (object)double.Parse(n, Inv)).ToArray());
        }
        if (Implicit(typeof(string), target) is { } op) return op.Invoke(null, [s]);
        if (Color.TryParse(s, out var color))
        {
            if (Implicit(typeof(Color), target) is { } cop) return cop.Invoke(null, [color]);
            if (target.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(color);
        }
        if (target.GetMethod("Parse", Stat, [typeof(string)]) is { } parse) return parse.Invoke(null, [s]);
        if (target.GetMethod("FromFile", Stat, [typeof(string)]) is { } ff) return ff.Invoke(null, [s]);
        if (target.GetConstructor([typeof(string)]) is { } sc) return sc.Invoke([s]);
        throw new XamlParseException($"Cannot convert '{s}' to {target.Name} (line {((IXmlLineInfo)el).LineNumber})");
    }

    static GridLength Length(string s)
    {
        s = s.Trim();
        if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        if (s.EndsWith('*')) return new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], Inv), GridUnitType.Star);
        return new GridLength(double.Parse(s, Inv));
    }
}
