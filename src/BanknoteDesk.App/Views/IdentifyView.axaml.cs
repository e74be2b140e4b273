using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using BanknoteDesk.App.ViewModels;

namespace BanknoteDesk.App.Views;

public partial class IdentifyView : UserControl
{
    private Point _start;

    public IdentifyView()
    {
        InitializeComponent();
        // The frame is drawn by dragging over the shown photo (CropArea has exactly its size).
        CropArea.PointerPressed += (_, e) => { _start = Clamp(e.GetPosition(CropArea)); Show(_start); };
        CropArea.PointerMoved += (_, e) =>
        {
            if (e.GetCurrentPoint(CropArea).Properties.IsLeftButtonPressed) Show(Clamp(e.GetPosition(CropArea)));
        };
        // Another photo (or its copy without background) clears the old frame.
        CropImage.PropertyChanged += (_, e) => { if (e.Property == Image.SourceProperty) Selection.IsVisible = false; };
    }

    private Point Clamp(Point p) => new(Math.Clamp(p.X, 0, CropArea.Bounds.Width), Math.Clamp(p.Y, 0, CropArea.Bounds.Height));

    private void Show(Point end)
    {
        Canvas.SetLeft(Selection, Math.Min(_start.X, end.X));
        Canvas.SetTop(Selection, Math.Min(_start.Y, end.Y));
        (Selection.Width, Selection.Height) = (Math.Abs(end.X - _start.X), Math.Abs(end.Y - _start.Y));
        Selection.IsVisible = true;
    }

    /// <summary>Crops to the drawn frame, in fractions of the photo; without a frame the photo stays whole.</summary>
    private void OnApplyCrop(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not IdentifyViewModel vm) return;
        var (w, h) = (CropArea.Bounds.Width, CropArea.Bounds.Height);
        if (!Selection.IsVisible || Selection.Width < 4 || Selection.Height < 4 || w <= 0 || h <= 0) vm.CommitCrop();
        else vm.ApplyCrop(Canvas.GetLeft(Selection) / w, Canvas.GetTop(Selection) / h, Selection.Width / w, Selection.Height / h);
        Selection.IsVisible = false;
    }

    private void OnKeep(object? sender, RoutedEventArgs e)
    {
        (DataContext as IdentifyViewModel)?.CommitCrop();
        Selection.IsVisible = false;
    }
}
