/*
 * Keeps a results view model refreshed by polling and redraws the page from its data. Appearing
 * stamps the date from DominicanTime.Now, renders the closed-game cards, fetches once and starts a
 * loop whose delay grows from 15 to 60 seconds; disappearing cancels that loop. Each
 * ResultsUpdated event from the view model rebuilds the active-draw tickers and the collapsible
 * history cards from scratch. A one-shot display-info handler repeats the closed-games render once
 * the screen is measured, and CreateLotteryItemTemplate builds themed list rows whose styles and
 * colors come through FindResource.
 */
using CommunityToolkit.Maui.Views;
using LoteriasApp.Fonts;
using LoteriasApp.Models.Api;
using LoteriasApp.Services;
using LoteriasApp.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using System.Diagnostics;

namespace LoteriasApp.Views;

public partial class LoteriasPage : ContentPage
{
    // Backoff para polling (segundos)
    private static readonly int[] PollBackoffs = { 15, 15, 20, 25, 30, 40, 60 };
    /// <summary>
    /// Index into PollBackoffs; grows by one on every loop turn and is reset to 0 in OnAppearing.
    /// </summary>
    private int _pollAttempt;
    /// <summary>
    /// Owned by StartPolling and StopPolling; null while no loop runs, replaced each time a loop
    /// starts.
    /// </summary>
    private CancellationTokenSource? _pollCts;

    /// <summary>
    /// RenderResults is subscribed here, so every ResultsUpdated from the view model redraws the
    /// results tab.
    /// </summary>
    public LoteriasPage(LoteriasViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        viewModel.ResultsUpdated += RenderResults;
        // Render inicial cuando Android ya midió el layout (más confiable que solo en Loaded)
        DeviceDisplay.Current.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
    }

    /// <summary>
    /// Makes OnMainDisplayInfoChanged do its work once, even if a second change event arrives
    /// before the handler is removed.
    /// </summary>
    private bool _initialRenderDone;

    /// <summary>
    /// Runs on the first display-info change only, unsubscribes itself, then draws the closed games
    /// with the measured screen.
    /// </summary>
    private void OnMainDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        if (_initialRenderDone) return;
        _initialRenderDone = true;
        DeviceDisplay.Current.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
        RenderClosedGames();
    }

    // ==================== PREPARATIONS TAB ====================

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // With the counter back at 0, the first poll after each appearance waits the shortest
        // delay, 15 seconds.
        _pollAttempt = 0;

        // Update date
        if (DateLabel != null)
        {
            var now = DominicanTime.Now;
            // DayOfWeek counts Sunday as 0, matching this array; the month array starts with an
            // empty entry because Month runs 1 to 12, so Month 3 reads Marzo.
            var dayNames = new[] { "Domingo", "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado" };
            var monthNames = new[] { "", "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" };
            DateLabel.Text = $"{dayNames[(int)now.DayOfWeek]}, {now.Day} de {monthNames[now.Month]}";
        }
        if (BindingContext is LoteriasViewModel vm)
        {
            // CheckCloseTimers runs before the closed-games render, which is queued on the main
            // thread instead of run inline.
            vm.CheckCloseTimers();
            MainThread.BeginInvokeOnMainThread(() => RenderClosedGames());
            // Not awaited, so OnAppearing returns at once; the polling loop's own first fetch
            // comes only after its first delay.
            _ = vm.FetchResultsAsync(); // refrescar preps + results del caché primero
            StartPolling();
        }
    }
    protected override void OnDisappearing()
    {
        // Stopping before the base call cancels a pending delay, so no new fetch starts after the
        // page leaves.
        StopPolling();
        base.OnDisappearing();
    }

    private void StartPolling()
    {
        // Cancelling any earlier loop first means the old loop ends at its next cancellation check
        // instead of running beside the new one.
        StopPolling();
        _pollCts = new CancellationTokenSource();
        // Started without awaiting; the loop ends through cancellation, and its
        // OperationCanceledException is caught inside PollLoopAsync.
        _ = PollLoopAsync(_pollCts.Token);
    }

    private void StopPolling()
    {
        // Cancel comes before Dispose so a loop waiting in Task.Delay wakes with
        // OperationCanceledException; setting null lets repeated calls skip the disposed source.
        _pollCts?.Cancel();
        _pollCts?.Dispose();
        _pollCts = null;
    }

    private async Task PollLoopAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // Attempts 0 and 1 wait 15 s, attempt 2 waits 20, attempt 3 waits 25, and from
                // attempt 6 on Math.Min pins the index to the last entry, 60 s.
                int delay = PollBackoffs[Math.Min(_pollAttempt, PollBackoffs.Length - 1)];
                _pollAttempt++;
                // The token only cancels this delay; FetchResultsAsync is not given it, so a fetch
                // already running completes and the while check then ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(delay), ct);
                if (BindingContext is LoteriasViewModel vm)
                    await vm.FetchResultsAsync();
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Manual refresh button.
    /// </summary>
    private async void OnPrepRefreshClicked(object? sender, EventArgs e)
    {
        // Fetches on demand without touching the polling schedule or _pollAttempt.
        if (BindingContext is LoteriasViewModel vm)
            await vm.FetchResultsAsync();
    }

    /// <summary>
    /// Rebuilds the closed-games strip from vm.ClosedGames: one card 160 wide per game, 12 apart,
    /// with the first card's left margin centering the row when it fits. Exceptions are written to
    /// debug output only.
    /// </summary>
    private void RenderClosedGames()
    {
        try
        {
            if (BindingContext is not LoteriasViewModel vm)
            {
                ClosedGamesList.Children.Clear();
                return;
            }

            var closed = vm.ClosedGames;
            ClosedGamesList.Children.Clear();

            const double cardW = 160;
            const double gap = 12;
            // Before layout, Width is not positive, so the screen's pixel width divided by density
            // gives device-independent units; 1080 px at density 2.75 gives about 392.7.
            double availableW = Width;
            if (availableW <= 0) availableW = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            // Two games: 2 × 160 + 12 = 332, so leftMargin = (392.7 − 332) / 2 ≈ 30.4. Cards wider
            // than the space clamp the margin to 0, and with no games totalW is −12, which the
            // count check turns into 0.
            double totalW = closed.Count * cardW + (closed.Count - 1) * gap;
            double leftMargin = closed.Count > 0 ? Math.Max(0, (availableW - totalW) / 2) : 0;

            for (int i = 0; i < closed.Count; i++)
            {
                var game = closed[i];
                // Every card carries the gap as its right margin; only the first also carries
                // leftMargin.
                ClosedGamesList.Children.Add(new Border
                {
                    WidthRequest = cardW,
                    Padding = new Thickness(10, 10),
                    Stroke = Color.FromArgb("#FF8C00"),
                    StrokeThickness = 2,
                    StrokeShape = new RoundRectangle { CornerRadius = 8 },
                    BackgroundColor = Color.FromArgb("#16213E"),
                    Margin = new Thickness(i == 0 ? leftMargin : 0, 0, gap, 0),
                    Content = new Label
                    {
                        Text = $"🔴 {game.Name}  —  CERRADO",
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromArgb("#FFC107"),
                        FontSize = 11,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                });
            }

            // Header and scroll are hidden when nothing is closed; the list was already cleared
            // above either way.
            ClosedGamesLabel.IsVisible = closed.Count > 0;
            ClosedGamesScroll.IsVisible = closed.Count > 0;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"Nora debug: {ex}");
        }
    }

    // ==================== RESULTS TAB ====================
    private void RenderResults()
    {
        // Rebuilds the results tab from vm.ActiveDrawResults and vm.DrawHistory on each call,
        // clearing the stacks first; an exception is written to debug output and leaves whatever
        // was built up to that point.
        try
        {
            if (BindingContext is not LoteriasViewModel vm)
            {
                return;
            }

            var active = vm.ActiveDrawResults;
            var history = vm.DrawHistory;

            // With both lists empty only the empty-state label shows; the stacks keep their old
            // children, just hidden.
            if (active.Count == 0 && history.Count == 0)
            {
                ResultsStack.IsVisible = false;
                EmptyResultsLabel.IsVisible = true;
                return;
            }

            ResultsStack.IsVisible = true;
            EmptyResultsLabel.IsVisible = false;

            // ---- Active tickers ----
            ActiveTickersSection.IsVisible = active.Count > 0;
            ActiveTickersStack.Children.Clear();

            foreach (var result in active)
            {
                // A name containing DR in any letter case gets purple tones; every other lottery
                // gets green, for both background and accent.
                var isDR = result.LotteryName.Contains("DR", StringComparison.OrdinalIgnoreCase);
                var bgColor = isDR ? Color.FromArgb("#1A0A2E")! : Color.FromArgb("#0A2E1A")!;
                var accentColor = isDR ? Color.FromArgb("#9C27B0")! : Color.FromArgb("#4CAF50")!;

                var tickerFrame = new Border
                {
                    Padding = new Thickness(10, 6, 10, 2),
                    Margin = new Thickness(0, 0, 0, 2),
                    StrokeShape = new RoundRectangle { CornerRadius = 8 },
                    Stroke = accentColor,
                    StrokeThickness = 1.5,
                    BackgroundColor = bgColor
                };

                // Column 0 holds the pending dot or the names, column 2 the numbers, and the star
                // column 1 takes the spare width.
                var horizontalRow = new Grid
                {
                    RowDefinitions = { new RowDefinition(GridLength.Auto) },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)
                    },
                    ColumnSpacing = 6
                };

                // Column 0: Name + draw label + time
                if (result.IsPending)
                {
                    // The red dot appears only for pending draws and takes column 0.
                    var dotLabel = new Label
                    {
                        Text = "🔴",
                        FontSize = 8,
                        VerticalTextAlignment = TextAlignment.Center,
                        WidthRequest = 14
                    };
                    horizontalRow.Add(dotLabel, 0, 0);
                }

                var nameStack = new VerticalStackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                nameStack.Add(new Label
                {
                    Text = result.LotteryName,
                    TextColor = Color.FromArgb("#FFFFFF")!,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12,
                });
                nameStack.Add(new Label
                {
                    Text = $"{result.DrawLabel} · {result.DisplayTime}",
                    TextColor = accentColor,
                    FontSize = 9,
                    Margin = new Thickness(0, -2, 0, 0)
                });

                // Pending rows move the name stack to column 1 after the dot; completed rows put
                // it in column 0, leaving column 1 as empty space before the badges.
                horizontalRow.Add(nameStack, result.IsPending ? 1 : 0, 0);
                Grid.SetColumn(nameStack, result.IsPending ? 1 : 0);

                // Column 2: Numbers (for pending: horizontal row) or first number huge (for completed)
                if (result.IsPending)
                {
                    // Collect all numbers for this slot (including duplicates across games)
                    var closingForSlot = vm.GetSlotNumbers(result.DisplayTime);

                    var numbersRow = new HorizontalStackLayout
                    {
                        Spacing = 4,
                        VerticalOptions = LayoutOptions.Center
                    };

                    // GetSlotNumbers(result.DisplayTime) supplies the entries for this time slot;
                    // every draw of each entry is laid out here, ordered by Position within its
                    // entry, with D2 turning 7 into 07.
                    foreach (var cr in closingForSlot)
                    {
                        foreach (var draw in cr.Result.Draws.OrderBy(d => d.Position))
                        {
                            var digitLabel = new Label
                            {
                                Text = draw.Number.ToString("D2"),
                                TextColor = Color.FromArgb("#FFC107")!,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 14,
                            };
                            numbersRow.Add(digitLabel);
                        }
                    }

                    if (result.IsUpNext)
                    {
                        var bellIcon = new Label
                        {
                            Text = "⏰",
                            FontSize = 14,
                            VerticalTextAlignment = TextAlignment.Center
                        };
                        // Inserted at index 0 after the digits are added, so the clock icon leads
                        // the row.
                        numbersRow.Children.Insert(0, bellIcon);
                    }

                    horizontalRow.Add(numbersRow, 2, 0);
                }
                else
                {
                    // Completed draw: big standard badges like DrawResultPage
                    var drawViews = result.Result.Draws.Select((d, i) =>
                    {
                        // For each draw: 00 pads to two digits, lucky draws get green and others
                        // orange, and positions 1 to 3 get an ordinal caption; any other position
                        // of 3 or less, such as 0, gets an empty caption.
                        var fmtNum = d.Number.ToString("00");
                        var winning = d.Position switch { 1 => "1er", 2 => "2do", 3 => "3er", _ => "" };
                        var bg = d.IsLucky ? Color.FromArgb("#4CAF50") : Color.FromArgb("#FF9800");
                        var label = new Label
                        {
                            Text = fmtNum,
                            TextColor = Color.FromArgb("#FFFFFF"),
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 28,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                        };
                        var frame = new Frame
                        {
                            WidthRequest = 60, HeightRequest = 60,
                            CornerRadius = 30,
                            Padding = new Thickness(0),
                            BackgroundColor = bg,
                            HasShadow = false,
                            BorderColor = Colors.Transparent,
                            Content = label
                        };
                        if (d.Position <= 3)
                        {
                            return (View)new VerticalStackLayout
                            {
                                // Negative spacing pulls the 60-unit circle up under its caption
                                // by 6 units.
                                Spacing = -6,
                                HorizontalOptions = LayoutOptions.Center,
                                Children =
                                {
                                    new Label { Text = winning, TextColor = Color.FromArgb("#FFD700"), FontAttributes = FontAttributes.Bold, FontSize = 12, HorizontalOptions = LayoutOptions.Center },
                                    frame
                                }
                            };
                        }
                        else
                        {
                            return (View)frame;
                        }
                    }).ToList();

                    // Use a horizontal scroll with chips if more than 2
                    if (drawViews.Count > 2)
                    {
                        // More than two badges go into a horizontal scroll with no scroll bar; one
                        // or two sit centered in a plain row.
                        var chipsRow = new HorizontalStackLayout
                        {
                            Spacing = 8
                        };
                        foreach (var drawView in drawViews)
                            chipsRow.Add(drawView);

                        var scroll = new ScrollView
                        {
                            Orientation = ScrollOrientation.Horizontal,
                            Content = chipsRow,
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Never
                        };

                        horizontalRow.Add(scroll, 2, 0);
                    }
                    else
                    {
                        var badgeRow = new HorizontalStackLayout
                        {
                            Spacing = 8,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center
                        };
                        foreach (var drawView in drawViews)
                            badgeRow.Add(drawView);
                        horizontalRow.Add(badgeRow, 2, 0);
                    }
                }

                tickerFrame.Content = horizontalRow;
                ActiveTickersStack.Children.Add(tickerFrame);
            }

            // ---- Draw history cards (grouped by game, collapsible) ----
            HistoryCardsStack.Children.Clear();

            // Total count label
            TotalResultsLabel.Text = $"{history.Count} resultados";

            // One collapsible card per history group; TotalResultsLabel above counts these groups,
            // not single results. IsCollapsed lives on the group, so the glyph and visibility set
            // here survive a redraw.
            foreach (var group in history)
            {
                // Same DR test as the tickers, but other lotteries get an orange accent here.
                var isDR = group.LotteryName.Contains("DR", StringComparison.OrdinalIgnoreCase);
                var accentColor = isDR ? Color.FromArgb("#9C27B0")! : Color.FromArgb("#FF9800")!;

                var cardBorder = new Border
                {
                    Padding = 8,
                    Margin = new Thickness(0, 0, 0, 6),
                    StrokeShape = new RoundRectangle { CornerRadius = 8 },
                    Stroke = accentColor,
                    StrokeThickness = 1,
                    BackgroundColor = Color.FromArgb("#1A1A1A")
                };

                var mainStack = new VerticalStackLayout { Spacing = 4 };

                // Game header with collapse toggle: "Nombre de la lotería"
                var headerStack = new HorizontalStackLayout { Spacing = 4 };
                var toggleLabel = new Label
                {
                    Text = group.IsCollapsed ? "▸" : "▾",
                    TextColor = Color.FromArgb("#FFC107")!,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 20
                };
                headerStack.Add(toggleLabel);
                headerStack.Add(new Label
                {
                    Text = group.LotteryName,
                    TextColor = Color.FromArgb("#FFC107")!,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                });
                mainStack.Add(headerStack);

                // Container for draw rows (shown/hidden)
                var drawsContainer = new VerticalStackLayout { Spacing = 4 };

                foreach (var drawResult in group.Results)
                {
                    // Subtitle: "Primera · 12:00 PM" in gray
                    var subtitleText = $"{drawResult.CloseDraw.DrawName}";

                    // Each result yields a details stack: draw name, the number line and, when
                    // available, the next-prep line.
                    var resultRow = new HorizontalStackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.Fill };
                    var detailsStack = new VerticalStackLayout { Spacing = 2 };

                    detailsStack.Children.Add(new Label
                    {
                        Text = subtitleText,
                        TextColor = Color.FromArgb("#AAA"),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 12
                    });

                    // Numbers colors: gold → orange → red
                    var numberColor = drawResult.Position == 0 ? Color.FromArgb("#FFD700")! :
                                       drawResult.Position == 1 ? Color.FromArgb("#FFA500")! :
                                       drawResult.Position == 2 ? Color.FromArgb("#FF4444")! :
                                       Color.FromArgb("#FFFFFF");

                    // Missing draws show a dash, so a result with a single draw reads 07, then two
                    // dashes.
                    var numberString0 = drawResult.Result.Draws.Count > 0 ? drawResult.Result.Draws[0].Number.ToString("D2") : "—";
                    var numberString1 = drawResult.Result.Draws.Count > 1 ? drawResult.Result.Draws[1].Number.ToString("D2") : "—";
                    var numberString2 = drawResult.Result.Draws.Count > 2 ? drawResult.Result.Draws[2].Number.ToString("D2") : "—";

                    // Depends only on the group: true when any current prep time, after
                    // DominicanTime.ApplyOffset, is in vm.QuickHotTimes, and false for null preps.
                    // Every row of a hot group gets the red dot.
                    var isHotTime = group.CurrentPreps?.Any(p => vm.QuickHotTimes.Contains(DominicanTime.ApplyOffset(p.PrepTime))) ?? false;

                    // Position 0 is gold with no padding; positions 1 and 2 are orange and red,
                    // others white, and row n is prefixed by two spaces plus n × 6 spaces, so
                    // Position 2 starts with 14 spaces.
                    if (drawResult.Position == 0)
                    {
                        var hotIcon = isHotTime ? "🔴" : "";
                        resultRow.Add(new Label
                        {
                            Text = $"{hotIcon} {numberString0}      {numberString1}      {numberString2}",
                            TextColor = numberColor,
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 20,
                            HorizontalTextAlignment = TextAlignment.End,
                            VerticalOptions = LayoutOptions.Center
                        });
                    }
                    else
                    {
                        var padText = new string(' ', drawResult.Position * 6);
                        var hotIcon = isHotTime ? "🔴" : "";
                        resultRow.Add(new Label
                        {
                            Text = $"  {padText}{hotIcon} {numberString0}      {numberString1}      {numberString2}",
                            TextColor = numberColor,
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 20,
                            HorizontalTextAlignment = TextAlignment.End,
                            VerticalOptions = LayoutOptions.Center
                        });
                    }

                    detailsStack.Children.Add(resultRow);

                    // "Próximo sorteo" sub-label (shown in gray under the result) for preps from open games
                    if (group.CurrentPreps is not null && group.CurrentPreps.Count > 0)
                    {
                        // A null from NextPrepLineForGame adds nothing; a non-null line is
                        // repeated under every result row of the group.
                        var nextLine = vm.NextPrepLineForGame(group.CurrentPreps);
                        if (nextLine is not null)
                        {
                            detailsStack.Children.Add(new Label
                            {
                                Text = nextLine,
                                TextColor = Color.FromArgb("#AAA"),
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 12
                            });
                        }
                    }

                    drawsContainer.Children.Add(detailsStack);
                }

                // Wrap in a ScrollView with explicit height so the
                // individual result rows never disappear when the
                // parent isn't tall enough.
                var scrollContainer = new ScrollView
                {
                    Content = drawsContainer,
                    HeightRequest = drawsContainer.Children.Count * 44,
                    IsVisible = !group.IsCollapsed
                };

                // HeightRequest allows 44 units per details stack, so three results give 132,
                // whatever their real content height.
                mainStack.Add(scrollContainer);

                // Tap toggle handler
                var tapGesture = new TapGestureRecognizer();
                // The handler captures this group, scroll and glyph label; tapping the card body
                // flips group.IsCollapsed and updates both without a full redraw.
                tapGesture.Tapped += (s, e) =>
                {
                    group.IsCollapsed = !group.IsCollapsed;
                    scrollContainer.IsVisible = !group.IsCollapsed;
                    toggleLabel.Text = group.IsCollapsed ? "▸" : "▾";
                };
                mainStack.GestureRecognizers.Add(tapGesture);

                cardBorder.Content = mainStack;
                HistoryCardsStack.Children.Add(cardBorder);
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"Nora debug: {ex}");
        }
    }

    // ==================== LOTTERY LIST ITEM ====================

    /// <summary>
    /// Card template for a lottery list row: color bar, name with abbreviation chip, code and closing hour.
    /// </summary>
    private DataTemplate CreateLotteryItemTemplate()
    {
        // The factory runs for each row built; string bindings resolve against the row's
        // LotteryListDto, and theme colors are looked up while each row is built.
        return new DataTemplate(() =>
        {
            var colorBar = new Frame
            {
                WidthRequest = 8,
                HeightRequest = 42,
                CornerRadius = 4,
                Padding = new Thickness(0),
                BorderColor = Colors.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center
            };
            colorBar.SetBinding(VisualElement.BackgroundColorProperty, nameof(LotteryListDto.ColorInHex));

            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(LotteryListDto.Name));

            var abrLabel = new Label
            {
                FontSize = 11,
                FontAttributes = FontAttributes.Bold
            };
            abrLabel.SetBinding(Label.TextProperty, nameof(LotteryListDto.Abr));
            // SetAppThemeColor takes the light-theme color first: PrimaryDark text on light,
            // PrimaryLight on dark.
            abrLabel.SetAppThemeColor(Label.TextColorProperty, ThemeColor("PrimaryDark"), ThemeColor("PrimaryLight"));

            // The as cast gives null when ChipFrameStyle is missing or not a Style, leaving the
            // chip without that style.
            var abrChip = new Frame
            {
                Style = FindResource("ChipFrameStyle") as Style,
                Padding = new Thickness(8, 2),
                Content = abrLabel
            };
            abrChip.SetAppThemeColor(VisualElement.BackgroundColorProperty, ThemeColor("PrimarySoft"), ThemeColor("PrimarySoftDark"));

            var titleRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8
            };
            titleRow.Add(nameLabel, 0, 0);
            titleRow.Add(abrChip, 1, 0);

            var codeLabel = new Label { FontSize = 12 };
            codeLabel.SetBinding(Label.TextProperty, nameof(LotteryListDto.Code));
            codeLabel.SetAppThemeColor(Label.TextColorProperty, ThemeColor("LightTextSecondary"), ThemeColor("DarkTextSecondary"));

            var infoStack = new VerticalStackLayout
            {
                Spacing = 3,
                VerticalOptions = LayoutOptions.Center
            };
            infoStack.Add(titleRow);
            infoStack.Add(codeLabel);

            var clockIcon = new Label
            {
                Text = FontAwesomeIcons.Clock,
                FontFamily = "FontAwesomeSolid",
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center
            };
            clockIcon.SetAppThemeColor(Label.TextColorProperty, ThemeColor("LightTextSecondary"), ThemeColor("DarkTextSecondary"));

            var closeHourLabel = new Label
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            closeHourLabel.SetBinding(Label.TextProperty, nameof(LotteryListDto.CloseHourOfDay));

            var closeStack = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 2
            };
            closeStack.Add(clockIcon);
            closeStack.Add(closeHourLabel);

            var rowGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 12
            };
            rowGrid.Add(colorBar, 0, 0);
            rowGrid.Add(infoStack, 1, 0);
            rowGrid.Add(closeStack, 2, 0);

            return new Frame
            {
                Style = FindResource("ListItemCardStyle") as Style,
                Content = rowGrid
            };
        });
    }

    /// <summary>
    /// Page resources win over application resources; null comes back when neither dictionary holds
    /// the key.
    /// </summary>
    private object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    /// <summary>
    /// A missing key yields a null Color; a resource of another type throws InvalidCastException.
    /// </summary>
    private Color ThemeColor(string key) => (Color)FindResource(key)!;

    // ==================== EVENT HANDLERS ====================
}
