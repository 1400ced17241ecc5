/*
 * Plays a timed sequence of parts over the mp3 playback. Once the mp3 element loads, a zero-length
 * Storyboard is restarted from its own Completed handler, acting as a per-frame tick. Each tick
 * compares the time elapsed since playback began with the times table and swaps the current part
 * in LayoutRoot for the next one, disposing the old part. A frame-rate readout is written each
 * tick. A small two-rectangle progress bar is also defined.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Browser;

namespace boor
{
    public partial class PMS : UserControl
    {
        Warp w;
        Storyboard render;
        private UserControl newPart(int part) { 
            switch (part) { 
                case 0: return new Part0();
                case 1: return new Part1();
                case 2: 
                // Cases 2 and 4 share one Warp instance, created on first use and restarted each
                // time it is shown.
                case 4: { if (w == null) w = new Warp(); w.Start(); return w; }
                case 3: return new Part2();
            }
            return null;
        }

        DateTime t0, tp;
        long startFrame;
        public static int frameCounter = 0;
        /// <summary>
        /// Cumulative switch times in seconds from t0; times[k] ends part k, so part 0 runs until
        /// 21.22 s.
        /// </summary>
        double[] times = new double[]{21.22, 43.18, 94.16, 123.2, 182.01 };
        /// <summary>
        /// -1 means not started and -2 means finished; at -2 the check in render_Completed never
        /// calls nextPart again.
        /// </summary>
        int part =-1 ;

        public PMS() {
            InitializeComponent();
            render = new Storyboard();
            render.Completed += render_Completed;
            render.Duration = new System.TimeSpan(0);
        }

        void render_Completed(object sender, EventArgs e) {
            // Restarting here keeps the loop running, since the zero duration makes Completed fire
            // again almost at once.
            render.Begin();
            frameCounter++;
            var t1 = DateTime.Now;

            var ct = t1 - t0;
            if(part == -1 || (part >= 0 && ct.TotalSeconds >= times[part])){
                nextPart();
            }

            var dtf = (DateTime.Now - tp).TotalSeconds;

            // Frames per second since the current part began, guarded against a zero interval
            // right after a switch.
            if (dtf != 0)
            { info.Text = "!!! " + (frameCounter-startFrame) / dtf + " " + part; }
            
        }

        void nextPart()
        {
            startFrame = frameCounter;
            tp = DateTime.Now;
            if (part != -1) {
                //removing old part
                int kid = LayoutRoot.Children.Count - 1;
                var kpart = (UserControl)LayoutRoot.Children[kid];
                if(kpart is IDisposable) (kpart as IDisposable).Dispose();
                LayoutRoot.Children.RemoveAt(kid);
            }

            UserControl np = null;
            if (part == -1 || part >= 0)
            {
                 part++;
                np = newPart(part);
            }
            // After part 4 ends, part becomes 5, newPart returns null and 5 equals times.Length,
            // so the sequence ends.
            if (np == null || part >= times.Length)
            { //no more parts, EXIT
                part = -2;
            }
            else
            {
                LayoutRoot.Children.Add(np);
            }
        }


        private void mp3_Loaded(object sender, RoutedEventArgs e)
        {
            mp3.Position = new TimeSpan(0);

            mp3.Play();
            render.Begin();

            // Part times are measured from this moment, just after playback starts.
            t0 = DateTime.Now;

        }
    }

    class ProgressBar : Canvas { 

        public ProgressBar(){
            var lc = new Rectangle() { Stroke = new SolidColorBrush(Colors.White), StrokeThickness = 1, Width = 100, Height = 16 };
            var rc = new Rectangle() { Fill = new SolidColorBrush(Colors.White), Stroke = new SolidColorBrush(Colors.White), StrokeThickness = 1, Width = 1, Height = 16 };
            Children.Add(lc); Children.Add(rc);
        }

        /// <summary>
        /// Value is the fill rectangle's width in pixels, so 0 to 100 spans the outline.
        /// </summary>
        public int Value { 
            get {
                var c = (Rectangle)Children[1];
                return (int)c.Width;
            }
            set {
                var c = (Rectangle)Children[1];
                c.Width = value;
            }
        }

    }

}
