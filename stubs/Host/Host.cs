// Stands in for the Silverlight plug-in: starts boor.App and renders frames at about 60 a second until
// Ctrl+C, printing once a second the time, the scene on the stage and the stage's info text.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

class Host
{
    static void Main() {
        var app = new boor.App();
        Plugin.Start(app);
        var stage = (FrameworkElement)app.RootVisual;
        var scenes = (Panel)stage.FindName("LayoutRoot");
        var info = (TextBlock)stage.FindName("info");
        var clock = Stopwatch.StartNew();
        for (long frame = 1, second = 0; ; frame++) {
            Plugin.RenderFrame();
            if (clock.ElapsedMilliseconds >= second * 1000) {
                var scene = scenes.Children.Count > 0 ? scenes.Children[scenes.Children.Count - 1].GetType().Name : "none";
                Console.WriteLine(second++ + " s  " + scene + "  " + info.Text);
            }
            var wait = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0)
                Thread.Sleep((int)wait);
        }
    }
}
