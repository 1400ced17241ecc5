// Stands in for Silverlight's System.Windows.Media: brushes and transforms as data, and the storyboard
// clock that the plug-in's frames drive.
using System.Collections.Generic;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
    }

    public static class Colors
    {
        public static Color White => new Color { A = 255, R = 255, G = 255, B = 255 };
    }

    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY) {
            M11 = m11; M12 = m12; M21 = m21; M22 = m22; OffsetX = offsetX; OffsetY = offsetY;
        }

        public static Matrix Identity => new Matrix(1, 0, 0, 1, 0, 0);
        public double M11, M12, M21, M22, OffsetX, OffsetY;
    }

    public class Transform { }

    public class MatrixTransform : Transform
    {
        public Matrix Matrix { get; set; }
    }

    public class Brush
    {
        public Transform Transform { get; set; }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public enum Stretch { Fill }

    public class ImageSource { }

    public class ImageBrush : Brush
    {
        public Stretch Stretch { get; set; }
        public ImageSource ImageSource { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Unlike Silverlight's, this storyboard holds no child animations and its Duration is a
    /// TimeSpan that defaults to zero, so without one it completes at the first frame after Begin.
    /// </summary>
    public class Storyboard
    {
        static readonly List<Storyboard> running = new List<Storyboard>();
        DateTime begun;
        public TimeSpan Duration { get; set; }
        public event EventHandler Completed;

        public void Begin() {
            begun = DateTime.Now;
            if (!running.Contains(this))
                running.Add(this);
        }

        public void Stop() {
            running.Remove(this);
        }

        // One rendered frame: each storyboard begun before it, still running and whose Duration has run
        // out completes once.
        internal static void Tick() {
            foreach (var s in running.ToArray())
                if (running.Contains(s) && DateTime.Now - s.begun >= s.Duration) {
                    running.Remove(s);
                    s.Completed?.Invoke(s, EventArgs.Empty);
                }
        }
    }
}
