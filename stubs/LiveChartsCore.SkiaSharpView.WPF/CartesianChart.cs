// Stand-in for the LiveChartsCore.SkiaSharpView.WPF package (not served here): a CartesianChart
// control with only the properties and commands that the project's XAML binds. The drawing is
// handed to the served package's SKCartesianChart; its image is drawn into the control when a
// property changes and on a short timer while the control is shown. Pointer commands carry
// that SKCartesianChart and the pointer's position, so the view model's axis code runs on a real
// chart.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LvcPointD = LiveChartsCore.Drawing.LvcPointD;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WPF;

public class CartesianChart : FrameworkElement
{
    public static readonly DependencyProperty SeriesProperty = Register(nameof(Series), typeof(IEnumerable<ISeries>));
    public static readonly DependencyProperty XAxesProperty = Register(nameof(XAxes), typeof(IEnumerable<ICartesianAxis>));
    public static readonly DependencyProperty YAxesProperty = Register(nameof(YAxes), typeof(IEnumerable<ICartesianAxis>));
    public static readonly DependencyProperty SectionsProperty = Register(nameof(Sections), typeof(IEnumerable<CoreSection>));
    public static readonly DependencyProperty DrawMarginProperty = Register(nameof(DrawMargin), typeof(Margin));
    public static readonly DependencyProperty LegendTextPaintProperty = Register(nameof(LegendTextPaint), typeof(Paint));
    public static readonly DependencyProperty UpdateStartedCommandProperty = Register(nameof(UpdateStartedCommand), typeof(ICommand));
    public static readonly DependencyProperty PointerPressedCommandProperty = Register(nameof(PointerPressedCommand), typeof(ICommand));
    public static readonly DependencyProperty PointerMoveCommandProperty = Register(nameof(PointerMoveCommand), typeof(ICommand));
    public static readonly DependencyProperty PointerReleasedCommandProperty = Register(nameof(PointerReleasedCommand), typeof(ICommand));

    private readonly SKCartesianChart _chart = new();
    /// <summary>
    /// The real control follows changes inside its series and axes. This stub only sees a property
    /// being replaced, so anything changed inside them shows up on the next 100 ms tick of this
    /// timer, and only while the control is loaded.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(100) };
    private ImageSource _image;

    public CartesianChart()
    {
        // Transparent like the real control, so the panel behind it shows.
        _chart.Background = SKColors.Transparent;
        _timer.Tick += (_, _) => Redraw();
        Loaded += (_, _) => _timer.Start();
        Unloaded += (_, _) => _timer.Stop();
        SizeChanged += (_, _) => Redraw();
    }

    public IEnumerable<ISeries> Series { get => (IEnumerable<ISeries>)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
    public IEnumerable<ICartesianAxis> XAxes { get => (IEnumerable<ICartesianAxis>)GetValue(XAxesProperty); set => SetValue(XAxesProperty, value); }
    public IEnumerable<ICartesianAxis> YAxes { get => (IEnumerable<ICartesianAxis>)GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
    public IEnumerable<CoreSection> Sections { get => (IEnumerable<CoreSection>)GetValue(SectionsProperty); set => SetValue(SectionsProperty, value); }
    public Margin DrawMargin { get => (Margin)GetValue(DrawMarginProperty); set => SetValue(DrawMarginProperty, value); }
    public Paint LegendTextPaint { get => (Paint)GetValue(LegendTextPaintProperty); set => SetValue(LegendTextPaintProperty, value); }
    public ICommand UpdateStartedCommand { get => (ICommand)GetValue(UpdateStartedCommandProperty); set => SetValue(UpdateStartedCommandProperty, value); }
    public ICommand PointerPressedCommand { get => (ICommand)GetValue(PointerPressedCommandProperty); set => SetValue(PointerPressedCommandProperty, value); }
    public ICommand PointerMoveCommand { get => (ICommand)GetValue(PointerMoveCommandProperty); set => SetValue(PointerMoveCommandProperty, value); }
    public ICommand PointerReleasedCommand { get => (ICommand)GetValue(PointerReleasedCommandProperty); set => SetValue(PointerReleasedCommandProperty, value); }

    private static DependencyProperty Register(string name, Type type) =>
        DependencyProperty.Register(name, type, typeof(CartesianChart),
            new PropertyMetadata(null, (d, _) => ((CartesianChart)d).Redraw()));

    private void Redraw()
    {
        if (ActualWidth < 1 || ActualHeight < 1) return;

        _chart.Width = (int)ActualWidth;
        _chart.Height = (int)ActualHeight;
        _chart.Series = Series ?? Array.Empty<ISeries>();
        _chart.Sections = Sections ?? Array.Empty<CoreSection>();
        if (XAxes != null) _chart.XAxes = XAxes;
        if (YAxes != null) _chart.YAxes = YAxes;
        if (DrawMargin != null) _chart.DrawMargin = DrawMargin;
        if (LegendTextPaint != null) _chart.LegendTextPaint = LegendTextPaint;

        Execute(UpdateStartedCommand, new ChartCommandArgs(_chart));

        // The chart's pixels go to WPF as they are, in WPF's premultiplied BGRA.
        using var image = _chart.GetImage();
        using var pixels = new SKBitmap(new SKImageInfo(image.Width, image.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
        image.ReadPixels(pixels.PeekPixels());
        var bitmap = BitmapSource.Create(pixels.Width, pixels.Height, 96, 96, PixelFormats.Pbgra32, null,
            pixels.GetPixels(), pixels.ByteCount, pixels.RowBytes);
        bitmap.Freeze();
        _image = bitmap;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // The transparent fill makes the whole area take the pointer.
        drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        if (_image != null) drawingContext.DrawImage(_image, new Rect(RenderSize));
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        CaptureMouse();
        RaisePointer(PointerPressedCommand, e);
    }

    protected override void OnMouseMove(MouseEventArgs e) => RaisePointer(PointerMoveCommand, e);

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        ReleaseMouseCapture();
        RaisePointer(PointerReleasedCommand, e);
    }

    private void RaisePointer(ICommand command, MouseEventArgs e)
    {
        // Unlike the real control, whose pointer commands carry the WPF chart itself, this stub
        // passes its off-screen SKCartesianChart as the chart, with the position in this control's
        // coordinates.
        var position = e.GetPosition(this);
        // What the command moves is drawn on the next tick of the timer.
        Execute(command, new PointerCommandArgs(_chart, new LvcPointD(position.X, position.Y), e));
    }

    private static void Execute(ICommand command, object args)
    {
        if (command?.CanExecute(args) == true) command.Execute(args);
    }
}
