/*
 * Lets the user drag a crop rectangle over the shown image. A press starts the drag, each move
 * redraws the Selection overlay while the drag lasts, and release ends it. ApplyCrop then passes
 * the rectangle to the view model as fractions of the image size.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using BanknoteDesk.App.ViewModels;

namespace BanknoteDesk.App.Views;

public partial class CollectionCoinEditView : UserControl
{
    /// <summary>
    /// Set only between press and release; null means no drag is under way.
    /// </summary>
    private Point? _start;
    private Rect _selection;

    public CollectionCoinEditView() => InitializeComponent();

    // Le rectangle se trace en glissant sur l'image affichée ; ses coins restent dans l'image.
    private void CropPressed(object? sender, PointerPressedEventArgs e)
    {
        var p = Inside(e);
        _start = p;
        Show(p, p);
    }

    private void CropMoved(object? sender, PointerEventArgs e)
    {
        if (_start is { } start) Show(start, Inside(e));
    }

    private void CropReleased(object? sender, PointerReleasedEventArgs e) => _start = null;

    private Point Inside(PointerEventArgs e)
    {
        var p = e.GetPosition(CropImage);
        // Clamping keeps each corner inside the image even when the pointer leaves it.
        return new Point(Math.Clamp(p.X, 0, CropImage.Bounds.Width), Math.Clamp(p.Y, 0, CropImage.Bounds.Height));
    }

    private void Show(Point a, Point b)
    {
        _selection = new Rect(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
        Canvas.SetLeft(Selection, _selection.X);
        Canvas.SetTop(Selection, _selection.Y);
        Selection.Width = _selection.Width;
        Selection.Height = _selection.Height;
        Selection.IsVisible = true;
    }

    // Sans rectangle tracé (ou trop petit), l'image entière, détourée ou non, est gardée.
    private void ApplyCrop(object? sender, RoutedEventArgs e)
    {
        var (vm, size) = ((CollectionCoinEditViewModel)DataContext!, CropImage.Bounds.Size);
        // Fractions lie in 0..1, e.g. a 100 by 50 selection at (50, 25) on a 200 by 100 image
        // gives 0.25, 0.25, 0.5, 0.5.
        if (_selection.Width > 4 && _selection.Height > 4)
            vm.ApplyCrop(_selection.X / size.Width, _selection.Y / size.Height, _selection.Width / size.Width, _selection.Height / size.Height);
        else
            vm.CommitCrop();
        ClearSelection(sender, e);
    }

    private void ClearSelection(object? sender, RoutedEventArgs e)
    {
        _selection = default;
        Selection.IsVisible = false;
    }
}
