using System.Windows.Controls;

// Placeholders: the content of these scenes is not in the source, so each is a blank scene.
namespace boor
{
    public class Part0 : UserControl { }

    public class Part1 : UserControl { }

    public class Part2 : UserControl { }
}
