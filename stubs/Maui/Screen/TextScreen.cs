// Part of the .NET MAUI stand-in: the phone's display and touch as a text screen (renders the window's page, runs typed commands).
using System.Collections;
using System.Globalization;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting;

public sealed class TextScreen
{
    public const string Help = """
        tap <texto> [#n]        toca un botón, un elemento tocable o una fila de lista que muestra <texto>
        type <campo> = <texto>  escribe en la entrada (por su marcador, su etiqueta o su número)
        enter <campo>           pulsa Intro en la entrada
        check <texto>           marca o desmarca la casilla junto a <texto>
        pick <selector> = <opción>   elige una opción
        date <selector|n> = yyyy-MM-dd   pone una fecha
        menu <opción>           abre una opción del menú lateral
        back                    vuelve atrás
        pull                    tira de la página hacia abajo para refrescarla
        answer <botón>          responde el aviso o la lista de opciones pendiente
        scan <código>           la cámara lee <código>
        file <ruta>             elige el archivo pedido
        show | help | quit
        """;

    readonly Window _window;
    readonly UiThread _ui;
    readonly List<string> _shared = new(), _recent = new();
    readonly List<(string Text, string[] Buttons, Action<string> Answer)> _dialogs = new();
    TaskCompletionSource<string?>? _filePick;
    string? _fileTitle;

    public TextScreen(Window window) : this(window, new UiThread()) { }

    TextScreen(Window window, UiThread ui)
    {
        _window = window;
        _ui = ui;
        ui.Error = ex => { lock (_recent) _recent.Add("error: " + ex.Message); };
        DeviceHost.Alert = (_, title, message, accept, cancel) =>
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            AddDialog($"{title}: {message}", accept == null ? [cancel] : [accept, cancel], b => tcs.TrySetResult(accept != null && b == accept));
            return tcs.Task;
        };
        DeviceHost.ActionSheet = (_, title, cancel, destruction, buttons) =>
        {
            var tcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            var all = buttons.Append(destruction).Append(cancel).OfType<string>().ToArray();
            AddDialog(title ?? "", all, b => tcs.TrySetResult(b));
            return tcs.Task;
        };
        DeviceHost.Toast = t => { lock (_recent) _recent.Add("aviso: " + t); };
        DeviceHost.ShareFile = (title, path) => { lock (_recent) { _shared.Add(path); _recent.Add($"compartido: {title} {path}"); } return Task.CompletedTask; };
        DeviceHost.ShareText = (title, text) => { lock (_recent) { _shared.Add(text); _recent.Add($"compartido: {title} {text}"); } return Task.CompletedTask; };
        DeviceHost.PickFile = title =>
        {
            _fileTitle = title;
            _filePick = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            return _filePick.Task;
        };
    }

    public IReadOnlyList<string> Shared { get { lock (_recent) return _shared.ToList(); } }
    public string? PendingAlert { get { lock (_dialogs) return _dialogs.Count == 0 ? null : DialogText(_dialogs[0]); } }

    /// <summary>Does the Android host's part: sets IPlatformApplication.Current, creates the app's window and opens it.</summary>
    public static TextScreen Start(MauiApp app)
    {
        var ui = new UiThread();
        return ui.Run(() =>
        {
            var application = app.Services.GetRequiredService<IApplication>();
            IPlatformApplication.Current = new PlatformApplication(app.Services, application);
            // No activation state is passed. The Android host gives CreateWindow one built from
            // its activity.
            var window = (Window)application.CreateWindow(null);
            ((Application)application).OpenWindow(window);
            return Task.FromResult(new TextScreen(window, ui));
        }).GetAwaiter().GetResult();
    }

    /// <summary>The app's main thread: everything the app and the screen do runs here, one thing at a time.</summary>
    sealed class UiThread : SynchronizationContext
    {
        readonly System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback Cb, object? State)> _queue = new();
        readonly Thread _thread;
        public Action<Exception>? Error;

        public UiThread()
        {
            _thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (cb, state) in _queue.GetConsumingEnumerable())
                    try { cb(state); }
                    catch (Exception ex) { Console.Error.WriteLine(ex); Error?.Invoke(ex); }
            }) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (Thread.CurrentThread == _thread) { d(state); return; }
            Run(() => { d(state); return Task.FromResult(0); }).GetAwaiter().GetResult();
        }

        public Task<T> Run<T>(Func<Task<T>> f)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async _ =>
            {
                try { tcs.SetResult(await f()); }
                catch (Exception ex) { tcs.SetException(ex); }
            }, null);
            return tcs.Task;
        }

        public T Now<T>(Func<T> f) => Thread.CurrentThread == _thread ? f() : Run(() => Task.FromResult(f())).GetAwaiter().GetResult();
    }

    sealed class PlatformApplication(IServiceProvider services, IApplication application) : IPlatformApplication
    {
        public IServiceProvider Services => services;
        public IApplication Application => application;
    }

    void AddDialog(string text, string[] buttons, Action<string> answer)
    {
        lock (_dialogs) _dialogs.Add((text, buttons, answer));
        DeviceHost.NotifyChanged();
    }

    static string DialogText((string Text, string[] Buttons, Action<string> _) d) => d.Text + "  " + string.Join(" ", d.Buttons.Select(b => $"[{b}]"));

    public async Task RunAsync(TextReader input, TextWriter output)
    {
        var first = Render();
        output.WriteLine(first);
        var settled = await RunCommandAsync("show");
        if (settled != first) output.WriteLine(settled);
        while (true)
        {
            output.Write("> ");
            var line = await input.ReadLineAsync();
            if (line == null || line.Trim() == "quit") break;
            if (line.Trim().Length == 0) continue;
            output.WriteLine(await RunCommandAsync(line));
        }
    }

    public async Task<string> RunCommandAsync(string line)
    {
        lock (_recent) _recent.Clear();
        string? note;
        try { note = await _ui.Run(() => Execute(line.Trim())); }
        catch (Exception ex) { note = "error: " + (ex.InnerException ?? ex).Message; }
        await SettleAsync();
        var screen = Render();
        return note == null ? screen : "! " + note + "\n" + screen;
    }

    async Task SettleAsync()
    {
        var start = DateTime.UtcNow;
        var last = "";
        var since = DateTime.UtcNow;
        while (DateTime.UtcNow - start < TimeSpan.FromSeconds(15))
        {
            await Task.Delay(100);
            var (snap, now) = await _ui.Run(() => { var sn = TrySnap(); return Task.FromResult((sn, sn == null ? "" : Render(sn))); });
            if (now != last) { last = now; since = DateTime.UtcNow; continue; }
            var busy = snap == null || snap.Nodes.Any(n => n.El is ActivityIndicator) || snap.Pulls.Any(r => r.IsRefreshing);
            if (!busy && DateTime.UtcNow - since >= TimeSpan.FromMilliseconds(300)) return;
        }
    }

    // ---- rendering ----

    sealed record Node(Element El, string Text, int Depth, bool Join);

    sealed class Snap
    {
        public Page? Page;
        public readonly List<Node> Nodes = new();
        public readonly List<(string Text, Element El, Func<Task> Act)> Taps = new();
        public readonly List<(string Title, Func<Task> Act)> Menu = new();
        public readonly List<RefreshView> Pulls = new();
    }

    Page? CurrentPage()
    {
        Page? p = _window.Page?.Navigation.ModalStack.LastOrDefault() ?? _window.Page;
        for (int i = 0; i < 10; i++)
            p = p switch { Shell s => s.CurrentPage, NavigationPage n => n.CurrentPage, _ => p };
        return p;
    }

    Snap? TrySnap()
    {
        for (int i = 0; i < 5; i++)
            try { return MakeSnap(); }
            catch (InvalidOperationException) { Thread.Sleep(20); }
            catch (ArgumentException) { Thread.Sleep(20); }
        return null;
    }

    Snap MakeSnap()
    {
        var s = new Snap { Page = CurrentPage() };
        if (_window.Page is Shell shell)
        {
            foreach (var item in shell.Items)
            {
                var route = item.Items.FirstOrDefault()?.Items.FirstOrDefault()?.Route;
                s.Menu.Add((item.Title, () => shell.GoToAsync("//" + route)));
            }
            if (shell.FlyoutFooter is Element footer)
            {
                var f = new Snap();
                Walk(footer, 0, f);
                foreach (var t in f.Taps) { s.Menu.Add((t.Text, t.Act)); }
            }
        }
        if (s.Page != null) Walk(s.Page, 0, s);
        foreach (var popup in DeviceHost.Popups.ToList()) Walk(popup, 1, s);
        foreach (var m in s.Menu) s.Taps.Add((m.Title, _window.Page!, m.Act));
        return s;
    }

    public string Render() => _ui.Now(() => TrySnap() is { } s ? Render(s) : "(pantalla ocupada)");

    string Render(Snap s)
    {
        var sb = new StringBuilder();
        var title = s.Page?.Title;
        if (string.IsNullOrEmpty(title) && _window.Page is Shell sh) title = sh.CurrentItem?.Title;
        if (!string.IsNullOrEmpty(title)) sb.AppendLine($"== {title} ==");
        if (s.Menu.Count > 0) sb.AppendLine("menú: " + string.Join(" | ", s.Menu.Select(m => m.Title)));
        var line = new StringBuilder();
        foreach (var n in s.Nodes)
        {
            if (n.Join && line.Length > 0) { line.Append("   ").Append(n.Text); continue; }
            if (line.Length > 0) sb.AppendLine(line.ToString());
            line.Clear().Append(new string(' ', n.Depth * 2)).Append(n.Text);
        }
        if (line.Length > 0) sb.AppendLine(line.ToString());
        lock (_dialogs) foreach (var d in _dialogs) sb.AppendLine("** " + DialogText(d));
        if (_filePick != null) sb.AppendLine($"** elegir archivo: {_fileTitle} (file <ruta>)");
        lock (_recent) foreach (var r in _recent) sb.AppendLine("» " + r);
        return sb.ToString().TrimEnd();
    }

    static string Clean(string? s) => new string((s ?? "").Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).Replace('\n', ' ').Trim();

    static string LabelText(Label l) =>
        Clean(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(x => x.Text)) : l.Text);

    static string ButtonText(Button b)
    {
        var t = Clean(b.Text);
        if (t.Length == 0) t = Clean(b.GetValue(ToolTipProperties.TextProperty)?.ToString());
        if (t.Length == 0) t = Clean(SemanticProperties.GetDescription(b));
        return t.Length == 0 ? "icono" : t;
    }

    static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static string AllText(Snap s, int from) => string.Join(" ", s.Nodes.Skip(from).Select(n => n.Text)).Trim();

    void Walk(Element e, int depth, Snap s)
    {
        if (e is VisualElement { IsVisible: false }) return;
        if (e is RefreshView rv) s.Pulls.Add(rv);
        void Add(string text) { s.Nodes.Add(new Node(e, text, depth, false)); }
        int first = s.Nodes.Count;
        switch (e)
        {
            case Label l:
                if (LabelText(l) is { Length: > 0 } lt) Add(lt);
                break;
            case Button b:
                Add($"[{ButtonText(b)}]" + (b.IsEnabled ? "" : " (inactivo)"));
                // A tap on a disabled button throws and is reported as an error. On a device the
                // tap is simply ignored.
                s.Taps.Add((ButtonText(b), b, () => { if (!b.IsEnabled) throw new InvalidOperationException("botón inactivo"); b.SendClicked(); return Task.CompletedTask; }));
                break;
            case Entry en:
                Add($"{{{Clean(en.Placeholder)}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}}}");
                break;
            case InputView iv:
                Add($"{{{Clean(iv.Placeholder)}: {iv.Text}}}");
                break;
            case Picker p:
                var items = PickerItems(p);
                Add($"<{Clean(p.Title)}: {(p.SelectedIndex >= 0 && p.SelectedIndex < items.Count ? items[p.SelectedIndex] : "")}>  opciones: {string.Join(" | ", items)}");
                break;
            case DatePicker d:
                Add($"<fecha: {d.Date:yyyy-MM-dd}>");
                break;
            case CheckBox c:
                Add(c.IsChecked ? "[x]" : "[ ]");
                break;
            case ActivityIndicator a:
                if (a.IsRunning) Add("(cargando...)");
                break;
            case Image img:
                if (img.Source is FileImageSource fs && !string.IsNullOrEmpty(fs.File)) Add($"(imagen {fs.File})");
                break;
            case ICameraDevice cam:
                Add(cam.IsDetecting ? "(cámara leyendo: scan <código>)" : "(cámara)");
                break;
            case ItemsView cv:
                foreach (var row in cv.LogicalChildren)
                {
                    int from = s.Nodes.Count;
                    Walk(row, depth + 1, s);
                    for (int i = from + 1; i < s.Nodes.Count; i++) s.Nodes[i] = s.Nodes[i] with { Join = true };
                    if (s.Nodes.Count > from)
                        s.Nodes[from] = s.Nodes[from] with { Text = "• " + s.Nodes[from].Text };
                }
                break;
            default:
                var kids = e.LogicalChildren;
                var horizontal = e is HorizontalStackLayout;
                int lastRow = -1;
                foreach (var c in kids)
                {
                    int from = s.Nodes.Count;
                    Walk(c, depth + (e is Frame or Border ? 1 : 0), s);
                    if (s.Nodes.Count == from) continue;
                    var row = e is Grid && c is BindableObject rb ? Grid.GetRow(rb) : -2;
                    if (lastRow != -1 && (horizontal || e is Grid && row == lastRow) && s.Nodes.Count - from <= 4)
                        for (int i = from; i < s.Nodes.Count; i++) s.Nodes[i] = s.Nodes[i] with { Join = true };
                    lastRow = row;
                }
                break;
        }
        if (Tappable(e) && s.Nodes.Count > first)
        {
            s.Nodes[first] = s.Nodes[first] with { Text = "» " + s.Nodes[first].Text };
            s.Taps.Add((AllText(s, first), e, () => { foreach (var g in ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped((View)e); return Task.CompletedTask; }));
        }
    }

    static List<string> PickerItems(Picker p) =>
        p.Items.Count > 0 ? p.Items.ToList() : (p.ItemsSource?.Cast<object?>().Select(o => o?.ToString() ?? "").ToList() ?? new());

    // ---- commands ----

    static (string Query, int Index) WithIndex(string q)
    {
        var h = q.LastIndexOf(" #", StringComparison.Ordinal);
        return h > 0 && int.TryParse(q[(h + 2)..], out var n) ? (q[..h].Trim(), n) : (q.Trim(), 1);
    }

    static bool Eq(string a, string b) => string.Compare(a.Trim(), b.Trim(), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0;
    static bool Has(string a, string b) => CultureInfo.InvariantCulture.CompareInfo.IndexOf(a, b.Trim(), CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;

    static T Find<T>(IEnumerable<(string[] Keys, T Item)> candidates, string query, string what)
    {
        var (q, n) = WithIndex(query);
        var list = candidates.ToList();
        if (int.TryParse(q, out var pos) && pos >= 1 && pos <= list.Count && !list.Any(c => c.Keys.Any(k => Eq(k, q)))) return list[pos - 1].Item;
        var hits = list.Where(c => c.Keys.Any(k => Eq(k, q))).ToList();
        if (hits.Count == 0) hits = list.Where(c => c.Keys.Any(k => k.Length > 0 && Has(k, q))).ToList();
        if (hits.Count < n) throw new InvalidOperationException($"no encontrado: {what} '{query}'");
        return hits[n - 1].Item;
    }

    // The keys a control is found by: its own text (placeholder, title) and the labels on its line or just before it.
    static IEnumerable<(string[] Keys, T Item)> Controls<T>(Snap s, Func<T, string?> own, bool labelAfter = false) where T : Element
    {
        for (int i = 0; i < s.Nodes.Count; i++)
        {
            if (s.Nodes[i].El is not T c) continue;
            var next = labelAfter && i + 1 < s.Nodes.Count && s.Nodes[i + 1].Join && s.Nodes[i + 1].El is Label ? s.Nodes[i + 1].Text : "";
            var before = s.Nodes.Take(i).LastOrDefault(n => n.El is Label)?.Text ?? "";
            yield return (new[] { Clean(own(c)), next, before }.Where(k => k.Length > 0).ToArray(), c);
        }
    }

    static (string Left, string Right) Split(string rest)
    {
        var eq = rest.IndexOf('=');
        if (eq < 0) throw new InvalidOperationException("falta '=': " + rest);
        return (rest[..eq].Trim(), rest[(eq + 1)..].Trim());
    }

    async Task<string?> Execute(string line)
    {
        var sp = line.IndexOf(' ');
        var cmd = (sp < 0 ? line : line[..sp]).ToLowerInvariant();
        var rest = sp < 0 ? "" : line[(sp + 1)..].Trim();
        var s = TrySnap() ?? throw new InvalidOperationException("pantalla ocupada");
        switch (cmd)
        {
            case "show" or "":
                return null;
            case "help":
                return "comandos:\n" + Help;
            case "tap":
                var tap = Find(s.Taps.Select(t => (new[] { t.Text }, t.Act)), rest, "elemento");
                await tap();
                return null;
            case "type":
                var (entryName, text) = Split(rest);
                var input = Find(Controls<InputView>(s, i => i.Placeholder), entryName, "entrada");
                // The whole text is set at once, so TextChanged fires once rather than once per
                // keystroke as when typing on a device.
                input.Text = text;
                return null;
            case "enter":
                var entry = Find(Controls<Entry>(s, i => i.Placeholder), rest, "entrada");
                entry.SendCompleted();
                return null;
            case "check":
                var box = Find(Controls<CheckBox>(s, _ => null, true), rest, "casilla");
                box.IsChecked = !box.IsChecked;
                return null;
            case "pick":
                var (pickerName, option) = Split(rest);
                var picker = Find(Controls<Picker>(s, p => p.Title), pickerName, "selector");
                var items = PickerItems(picker);
                picker.SelectedIndex = Find(items.Select((t, i) => (new[] { t }, i)), option, "opción");
                return null;
            case "date":
                var (dateName, value) = Split(rest);
                var dp = Find(Controls<DatePicker>(s, _ => null), dateName, "fecha");
                dp.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return null;
            case "menu":
                var go = Find(s.Menu.Select(m => (new[] { m.Title }, m.Act)), rest, "menú");
                await go();
                return null;
            case "back":
                var nav = _window.Page?.Navigation;
                if (nav == null) return "nada para volver";
                if (nav.ModalStack.Count > 0) await nav.PopModalAsync();
                else if (nav.NavigationStack.Count > 1) await nav.PopAsync();
                else return "nada para volver";
                return null;
            case "pull":
                var refresh = s.Pulls.FirstOrDefault() ?? throw new InvalidOperationException("nada que refrescar");
                refresh.IsRefreshing = true;
                return null;
            case "answer":
                (string Text, string[] Buttons, Action<string> Answer) d;
                lock (_dialogs)
                {
                    if (_dialogs.Count == 0) return "no hay aviso pendiente";
                    d = _dialogs[0];
                }
                var button = Find(d.Buttons.Select(b => (new[] { b }, b)), rest, "botón");
                lock (_dialogs) _dialogs.RemoveAt(0);
                d.Answer(button);
                return null;
            case "scan":
                var cam = s.Nodes.Select(n => n.El).OfType<ICameraDevice>().FirstOrDefault(c => c.IsDetecting)
                    ?? throw new InvalidOperationException("no hay cámara leyendo");
                cam.Deliver(rest);
                return null;
            case "file":
                var pick = _filePick ?? throw new InvalidOperationException("no se pidió ningún archivo");
                _filePick = null;
                // The path is only made absolute, so a path that names no file is still returned
                // as picked. A device picker offers only existing files.
                pick.TrySetResult(rest.Length == 0 ? null : Path.GetFullPath(rest));
                return null;
        }
        return $"comando desconocido: {cmd} (help)";
    }
}
