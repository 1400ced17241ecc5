// Stands in for Silverlight's controls and shapes: plain data holders.
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }

    public class Canvas : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    // Plays no sound.
    public class MediaElement : FrameworkElement
    {
        /// <summary>
        /// Setting Position here only stores the value, whereas Silverlight's MediaElement seeks
        /// the media to that time.
        /// </summary>
        public TimeSpan Position { get; set; }

        public void Play() { }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Rectangle : Shape { }

    public class Polygon : Shape
    {
        public List<Point> Points { get; } = new List<Point>();
    }
}
