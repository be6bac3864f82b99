/*
 * Turns plain card data into a 1080×1080 picture, then writes it as a PNG, copies it to the
 * clipboard and tells the user where it went. SaveAndShow calls Render, which calls Build to
 * assemble a WPF element tree in memory, forces layout on it and draws it into a frozen bitmap.
 * That bitmap goes to both the PNG encoder and the clipboard. Build lays every part into one Grid
 * cell, so the later children draw on top of the earlier ones. Percent is a standalone helper that
 * produces the signed change strings a metric's Delta can show.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace Lorvavo.Services;

/// <summary>
/// A line on the share card, with the good/bad accent that makes Lorvavo's cards
/// instantly readable.
/// </summary>
public sealed record ShareLine(bool Good, string Text);

/// <summary>
/// Everything a Lorvavo card is made from, as plain data. Each card code and the Gaming
/// recap describe themselves this way, instead of each carrying its own renderer.
/// </summary>
public sealed class ShareCardData
{
    /// <summary>Small label above the title, eg. "GAMING RECAP" / "LOGGED RUNS".</summary>
    public string Kind { get; init; } = "";
    /// <summary>The headline, large.</summary>
    public string Title { get; init; } = "";
    /// <summary>One factual line under the title. Optional.</summary>
    public string Subtitle { get; init; } = "";
    /// <summary>
    /// Build draws only the first four metrics; any further ones are dropped without notice.
    /// </summary>
    public List<ShareMetric> Metrics { get; init; } = [];
    /// <summary>
    /// Build draws only the first seven lines, each trimmed with an ellipsis to a single row.
    /// </summary>
    public List<ShareLine> Lines { get; init; } = [];
    /// <summary>Footer line above the brand. Optional.</summary>
    public string? Note { get; init; }
}

/// <summary>
/// The one card Lorvavo shows — for the Gaming recap and every shareable code.
/// One design, one renderer.
/// </summary>
public static class ShareCard
{
    /// <summary>Where cards land. ~/Pictures/Lorvavo.</summary>
    public static readonly string Folder = System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Lorvavo");

    /// <summary>A 1080×1080 PNG per the card's data; clipboard + folder. Owned by the
    /// window it's shown over so its dialogs stay modal to it.</summary>
    public static void SaveAndShow(Window owner, ShareCardData data)
    {
        // One handler covers rendering, writing the file and the dialog, so any throw among them
        // ends in the error log and an error dialog instead of escaping.
        try
        {
            var bmp = Render(data);
            Directory.CreateDirectory(Folder);
            // The name carries the time only to the second, so two cards saved in the same second
            // share a path, and File.Create replaces the earlier file.
            var path = System.IO.Path.Combine(Folder, $"lorvavo-{DateTime.Now:yyyyMMdd-HHmmss}.png");
            using (var fs = File.Create(path))
            {
                var enc = new PngBitmapEncoder();
                // The same frozen bitmap feeds both the encoder here and the clipboard below.
                enc.Frames.Add(BitmapFrame.Create(bmp));
                enc.Save(fs);
            }

            var onClipboard = false;
            // A clipboard failure is swallowed on purpose, since the file is already saved;
            // onClipboard then stays false and the dialog leaves out the paste hint.
            try { Clipboard.SetImage(bmp); onClipboard = true; } catch { }

            AppServices.Log.Success(Loc.T("Kartica"), Loc.T("Sačuvana: {0}", path));
            // Primary is the first button, "open folder"; any other answer just closes the dialog.
            if (Lorvavo.Windows.MessageDialog.Show(owner, Loc.T("Kartica je spremna"),
                    (onClipboard ? Loc.T("Kopirana je — samo je nalepi (Ctrl+V) u Discord, TikTok ili Instagram.") + "\n\n" : "")
                    + Loc.T("Sačuvana je i ovde:") + "\n" + path,
                    Loc.T("Otvori folder"), Loc.T("U redu")) == Lorvavo.Windows.DialogChoice.Primary)
            {
                // The /select switch makes Explorer open the folder with the new file highlighted;
                // the quotes keep a path that contains spaces as a single argument.
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"")
                    { UseShellExecute = true });
            }
        }
        catch (Exception ex)
        {
            // Only the exception message reaches the log and the dialog, not the stack trace.
            AppServices.Log.Error(Loc.T("Kartica"), ex.Message);
            Lorvavo.Windows.MessageDialog.Show(owner, Loc.T("Nije uspelo"), ex.Message, Loc.T("U redu"));
        }
    }

    /// <summary>
    /// Both the card's width and its height in pixels; at the 96 DPI used in Render, one layout
    /// unit equals one pixel.
    /// </summary>
    const int Size = 1080;

    /// <summary>Renders a card to a <see cref="BitmapSource"/> at 1080×1080.</summary>
    public static BitmapSource Render(ShareCardData d)
    {
        // The tree is never placed in a window, so nothing lays it out by itself; without the
        // Measure, Arrange and UpdateLayout calls that follow, the elements would have no size and
        // the bitmap would come out blank.
        var grid = Build(d);
        grid.Measure(new Size(Size, Size));
        grid.Arrange(new Rect(0, 0, Size, Size));
        grid.UpdateLayout();
        // Pbgra32 keeps alpha, so the semi-transparent glows blend over the background when drawn.
        var rtb = new RenderTargetBitmap(Size, Size, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(grid);
        // Freezing makes the bitmap read-only and usable off the UI thread, and it stays valid
        // after the element tree is discarded.
        rtb.Freeze();
        return rtb;
    }

    /// <summary>
    /// Parses a "#RRGGBB" literal into a new brush; every call site passes a fixed literal, so the
    /// parse does not fail at run time.
    /// </summary>
    static SolidColorBrush B(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    static Grid Build(ShareCardData d)
    {
        // ---- palette (cool, dark) ----
        var bg = B("#061217");
        var white = B("#ECFCFF");
        var muted = B("#93B4BC");
        var cyan = B("#22D3EE");
        var green = B("#2BD99F");
        var amber = B("#FFB627");
        var rule = B("#183540");
        var font = new FontFamily("Bahnschrift");
        var ui = new FontFamily("Segoe UI");

        var root = new Grid { Width = Size, Height = Size, Background = bg, ClipToBounds = true };
        // Set on the root so every TextBlock below inherits it; Ideal layout suits text that is
        // rendered to a bitmap rather than shown on a screen.
        TextOptions.SetTextFormattingMode(root, TextFormattingMode.Ideal);

        // Accent glows — soft, corner-anchored, so the card reads as designed not dark.
        root.Children.Add(new Ellipse
        {
            Width = 900, Height = 900, HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, -420, -380, 0),
            Fill = new RadialGradientBrush(Color.FromArgb(85, 6, 182, 212), Color.FromArgb(0, 6, 182, 212))
        });
        // The negative margins push each glow mostly off the card, and ClipToBounds on the root
        // cuts off the rest, so only a soft arc shows in a corner. They are added before the
        // content so they draw beneath it.
        root.Children.Add(new Ellipse
        {
            Width = 700, Height = 700, HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(-360, 0, 0, -380),
            Fill = new RadialGradientBrush(Color.FromArgb(51, 94, 234, 247), Color.FromArgb(0, 94, 234, 247))
        });

        // There is no bottom margin: the stack and the footer share the root cell, so neither one
        // makes room for the other.
        var stack = new StackPanel { Margin = new Thickness(84, 76, 84, 0) };
        root.Children.Add(stack);

        // ---- brand row: gem + wordmark ----
        var brand = new StackPanel { Orientation = Orientation.Horizontal };
        // The badge is drawn on a 40×40 canvas and scaled up by the Viewbox below.
        var gem = new Canvas { Width = 40, Height = 40 };
        gem.Children.Add(new Path
        {
            Data = Geometry.Parse("M20,1.5 L37,10.75 L37,29.25 L20,38.5 L3,29.25 L3,10.75 Z"),
            Fill = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(Color.FromRgb(6, 182, 212), 0),
                new GradientStop(Color.FromRgb(94, 234, 247), 0.5),
                new GradientStop(Color.FromRgb(240, 253, 255), 1)
            }, new Point(0, 0), new Point(1, 1))
        });
        // A dark hexagon inset a little inside the gradient one, which leaves only a thin gradient
        // rim visible.
        gem.Children.Add(new Path
        {
            Data = Geometry.Parse("M20,4.3 L34.6,12.2 L34.6,27.8 L20,35.7 L5.4,27.8 L5.4,12.2 Z"),
            Fill = B("#071419")
        });
        // An open stroke path on top of the dark hexagon, with rounded caps and joins.
        gem.Children.Add(new Path
        {
            Data = Geometry.Parse("M15,28 L15,12 L26,12 M15,20 L24,20"),
            Stroke = Brushes.White, StrokeThickness = 3.2,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round
        });
        // The Viewbox scales the 40-unit canvas to 70, a factor of 1.75, which also thickens the
        // 3.2 stroke.
        brand.Children.Add(new Viewbox { Width = 70, Height = 70, Child = gem });
        var wordmark = new StackPanel { Margin = new Thickness(18, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        wordmark.Children.Add(new TextBlock
        {
            Text = "LORVAVO", FontFamily = font, FontWeight = FontWeights.Bold,
            FontSize = 38, Foreground = white
        });
        wordmark.Children.Add(new TextBlock
        {
            Text = "GAME BOOSTER", FontFamily = font, FontWeight = FontWeights.SemiBold,
            FontSize = 16, Foreground = cyan, Margin = new Thickness(2, -4, 0, 0)
        });
        brand.Children.Add(wordmark);
        stack.Children.Add(brand);

        // ---- kind + title ----
        stack.Children.Add(new TextBlock
        {
            Text = d.Kind, FontFamily = font, FontWeight = FontWeights.SemiBold,
            FontSize = 24, Foreground = cyan, Margin = new Thickness(0, 64, 0, 0)
        });
        // Long titles step down in size: a 30-character title is longer than 28, so it gets size
        // 52 with line height 58, while a 20-character one gets 64 and 70.
        stack.Children.Add(new TextBlock
        {
            Text = d.Title, FontFamily = font, FontWeight = FontWeights.Bold,
            FontSize = d.Title.Length > 28 ? 52 : 64, Foreground = white,
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0),
            LineHeight = d.Title.Length > 28 ? 58 : 70
        });
        // Subtitle defaults to "", so an empty one adds no element at all and leaves no empty gap.
        if (d.Subtitle.Length > 0)
            stack.Children.Add(new TextBlock
            {
                Text = d.Subtitle, FontFamily = ui, FontSize = 26, Foreground = muted,
                TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(0, 10, 0, 0)
            });

        // ---- the numbers — one row per metric, a hairline between rows ----
        if (d.Metrics.Count > 0)
        {
            // Column 0 (star) holds the label and fills the remaining width; column 1 (Auto) holds
            // the values and is exactly as wide as the widest value.
            var rows = new Grid { Margin = new Thickness(0, 46, 0, 0) };
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The running row index. Row 0 gets no top border, so hairlines appear only between
            // rows and never above the first one.
            var y = 0;
            foreach (var m in d.Metrics.Take(4))
            {
                rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // This Border has no child and only draws the divider; it spans both columns and
                // stretches to the row's height.
                var line = new Border
                {
                    BorderBrush = rule, BorderThickness = new Thickness(0, y == 0 ? 0 : 2, 0, 0),
                    Padding = new Thickness(0, 22, 0, 22)
                };
                Grid.SetRow(line, y); Grid.SetColumnSpan(line, 2);
                rows.Children.Add(line);
                // The 22-unit vertical margin on the label is what sets the row height, because
                // Auto rows size to their content.
                var label = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 22, 0, 22) };
                label.Children.Add(new TextBlock
                {
                    Text = m.Label, FontFamily = font, FontWeight = FontWeights.SemiBold,
                    FontSize = 26, Foreground = muted
                });
                // Better picks the colour: true gives green, false gives amber and null gives
                // muted.
                if (m.Delta is not null)
                    label.Children.Add(new TextBlock
                    {
                        Text = m.Delta, FontFamily = font, FontWeight = FontWeights.SemiBold,
                        FontSize = 26, Margin = new Thickness(0, 4, 0, 0),
                        Foreground = m.Better == true ? green : (m.Better == false ? amber : muted)
                    });
                Grid.SetRow(label, y); rows.Children.Add(label);
                var values = new StackPanel
                {
                    Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                // When Before is present the row reads "Before → After"; otherwise only After is
                // shown.
                if (m.Before is not null)
                {
                    values.Children.Add(new TextBlock
                    {
                        Text = m.Before, FontFamily = font, FontWeight = FontWeights.SemiBold,
                        FontSize = 44, Foreground = muted, VerticalAlignment = VerticalAlignment.Center
                    });
                    values.Children.Add(new TextBlock
                    {
                        Text = "  →  ", FontFamily = font, FontSize = 40, Foreground = cyan,
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }
                values.Children.Add(new TextBlock
                {
                    Text = m.After, FontFamily = font, FontWeight = FontWeights.Bold,
                    FontSize = 62, Foreground = white, VerticalAlignment = VerticalAlignment.Center
                });
                Grid.SetRow(values, y); Grid.SetColumn(values, 1);
                rows.Children.Add(values);
                // Advances the row for the next metric, which also turns on the top hairline from
                // the second row on.
                y++;
            }
            stack.Children.Add(rows);
        }

        // ---- the story ----
        if (d.Lines.Count > 0)
        {
            var lines = new StackPanel { Margin = new Thickness(0, 40, 0, 0) };
            // Each line is a glyph and text: "✓" in green for Good, "!" in amber otherwise.
            foreach (var (good, text) in d.Lines.Take(7))
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 18) };
                row.Children.Add(new TextBlock
                {
                    Text = good ? "✓" : "!", FontFamily = font, FontWeight = FontWeights.Bold,
                    FontSize = 30, Width = 44, Foreground = good ? green : amber
                });
                // A 44-wide glyph plus a MaxWidth of 860 stays inside the 912 units left between
                // the stack's 84-unit side margins.
                row.Children.Add(new TextBlock
                {
                    Text = text, FontFamily = ui, FontSize = 28, Foreground = white,
                    TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 860
                });
                lines.Children.Add(row);
            }
            stack.Children.Add(lines);
        }

        // ---- footer note (above the brand) ----
        if (d.Note is { } note)
            stack.Children.Add(new TextBlock
            {
                Text = note, FontFamily = ui, FontSize = 24, Foreground = muted,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 26, 0, 0)
            });

        // ---- footer: domain (left) + date (right), pinned to the bottom ----
        var footer = new DockPanel
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(84, 0, 84, 64)
        };
        // The date is taken at render time, in day.month.year form.
        var date = new TextBlock
        {
            Text = DateTime.Now.ToString("dd.MM.yyyy"),
            FontFamily = ui, FontSize = 24, Foreground = muted, VerticalAlignment = VerticalAlignment.Center
        };
        // The date is docked right, and the handle, added last, fills the rest because a DockPanel
        // fills with its last child by default.
        DockPanel.SetDock(date, Dock.Right);
        footer.Children.Add(date);

        var handle = new StackPanel { Orientation = Orientation.Horizontal };
        handle.Children.Add(new TextBlock
        {
            Text = "cardshare.example", FontFamily = font, FontWeight = FontWeights.Bold,
            FontSize = 30, Foreground = cyan
        });
        handle.Children.Add(new TextBlock
        {
            Text = "   " + Loc.T("stvarno izmereno, ne obećano"), FontFamily = ui, FontSize = 24,
            Foreground = muted, VerticalAlignment = VerticalAlignment.Center
        });
        footer.Children.Add(handle);
        // The footer is added after the stack, so where the two overlap the footer draws on top.
        root.Children.Add(footer);

        // A cyan rule on the bottom edge; the card's frame in two notes of colour.
        root.Children.Add(new Rectangle
        {
            Height = 8, VerticalAlignment = VerticalAlignment.Bottom,
            Fill = new LinearGradientBrush(
                Color.FromRgb(6, 182, 212), Color.FromRgb(94, 234, 247), 0)
        });

        // The last root child is the 8-unit gradient rule, which runs left to right (angle 0)
        // along the bottom edge, below the footer's 64-unit margin.
        return root;
    }

    /// <summary>A signed percentage: "+14%", "−30%".</summary>
    public static string Percent(double before, double after)
        => before <= 0 ? "" : $"{(after - before) / before * 100.0:+0;−0}%";
}
