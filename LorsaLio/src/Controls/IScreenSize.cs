/*
 * Supplies the screen's width and height as read-only double values.
 */
namespace LorsaLio.Controls;

public interface IScreenSize
{
    double Width { get; }

    double Height { get; }
}
