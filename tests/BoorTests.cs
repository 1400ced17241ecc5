/*
 * Drives the PMS show and the Warp, Invert and ProgressBar pieces through the stub plug-in, where
 * nothing is drawn. The show test starts the app with Plugin.Start, then fakes elapsed time by
 * setting PMS's private t0 back before each RenderFrame. At each moment it checks which single
 * scene LayoutRoot holds and what the info text shows. The Warp tests read each grid cell's fill
 * matrix to see whether cells move between frames and how their inverted matrices meet their
 * neighbours'.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using boor;
using Xunit;

// The storyboard clock and PMS.frameCounter are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BoorTests
{
    [Fact]
    public void ShowRunsEachSceneOnTheSoundtracksClockThenEnds() {
        var app = new App();
        Plugin.Start(app);
        var pms = (PMS)app.RootVisual;
        var scenes = ((Panel)pms.FindName("LayoutRoot")).Children;
        var info = (TextBlock)pms.FindName("info");
        var t0 = typeof(PMS).GetField("t0", BindingFlags.NonPublic | BindingFlags.Instance);
        // Sets t0 to the given number of seconds before now, then renders one frame; frameAt(21.3)
        // puts t0 21.3 s in the past.
        Action<double> frameAt = seconds => {
            t0.SetValue(pms, DateTime.Now.AddSeconds(-seconds));
            Plugin.RenderFrame();
        };

        frameAt(0);
        Assert.IsType<Part0>(Assert.Single(scenes));
        // Lets real time pass between the two frames before the info text is read.
        Thread.Sleep(100);
        frameAt(1);
        var shown = info.Text.Split(' ');
        Assert.Equal("!!!", shown[0]);
        Assert.InRange(double.Parse(shown[1]), 1, 10);
        Assert.Equal("0", shown[2]);

        // Each pair is a time and the one scene LayoutRoot must hold then; 21.1 and 21.3 fall on
        // either side of the switch from Part0 to Part1.
        foreach (var (seconds, scene) in new[] { (21.1, typeof(Part0)), (21.3, typeof(Part1)), (43.3, typeof(Warp)),
            (94.3, typeof(Part2)), (123.3, typeof(Warp)) }) {
            frameAt(seconds);
            Assert.IsType(scene, Assert.Single(scenes));
        }

        // Keeps the last Warp so that its cell matrices can still be compared after it leaves
        // LayoutRoot.
        var warp = (Warp)scenes[0];
        frameAt(182.1);
        Assert.Empty(scenes);
        var stopped = Transforms(warp);
        // A frame long after the end must bring no scene back and must leave the removed Warp's
        // cells where they stopped.
        frameAt(1000);
        Assert.Empty(scenes);
        Assert.EndsWith(" -2", info.Text);
        Assert.Equal(stopped, Transforms(warp));
    }

    /// <summary>
    /// Reads, in Children order, the matrix of each Shape's fill transform under the Warp's grid
    /// panel; a child that is not a Shape, or a fill transform that is not a MatrixTransform,
    /// throws InvalidCastException.
    /// </summary>
    static Matrix[] Transforms(Warp warp) {
        return ((Panel)warp.FindName("grid")).Children
            .Select(c => ((MatrixTransform)((Shape)c).Fill.Transform).Matrix).ToArray();
    }

    [Fact]
    public void WarpMovesItsCellsEveryFrameFromStartToDisposeButNotWhileCollapsed() {
        var warp = new Warp();
        warp.Start();
        Plugin.RenderFrame();
        var first = Transforms(warp);
        // 860 cells, which at 43 per row, the stride the neighbour test uses, is 20 rows.
        Assert.Equal(860, first.Length);
        // No cell may still be at identity, so even the first frame moves every cell.
        Assert.DoesNotContain(Matrix.Identity, first);

        Plugin.RenderFrame();
        var second = Transforms(warp);
        Assert.NotEqual(first, second);

        // Collapsing the Warp must freeze the matrices, and making it visible again must resume
        // the motion.
        warp.Visibility = Visibility.Collapsed;
        Plugin.RenderFrame();
        Assert.Equal(second, Transforms(warp));

        warp.Visibility = Visibility.Visible;
        Plugin.RenderFrame();
        var third = Transforms(warp);
        Assert.NotEqual(second, third);

        warp.Dispose();
        Plugin.RenderFrame();
        Assert.Equal(third, Transforms(warp));
    }

    // Each cell maps the image from its grid point with axes to its right and lower neighbours' points,
    // so a cell's axes reach the offsets of the cells beside and below it.
    [Fact]
    public void WarpCellsJoinTheirNeighbours() {
        var warp = new Warp();
        warp.Start();
        Plugin.RenderFrame();
        warp.Dispose();
        // The stored fill transforms are inverted first, so the offsets and axes compared below
        // are those of each cell's own mapping.
        var cells = Transforms(warp).Select(Warp.Invert).ToArray();
        Action<double, double> near = (expected, actual) =>
            Assert.True(Math.Abs(expected - actual) <= 1e-6 * (1 + Math.Abs(expected)), expected + " != " + actual);
        for (int k = 0; k < cells.Length; k++) {
            // k % 43 == 42 marks a row's last cell (k = 42, 85, …), which has no right neighbour
            // in its row; each axis times 30 must reach the neighbour's offset.
            if (k % 43 != 42) {
                near(cells[k].OffsetX + 30 * cells[k].M11, cells[k + 1].OffsetX);
                near(cells[k].OffsetY + 30 * cells[k].M12, cells[k + 1].OffsetY);
            }
            else {
                // The last cell's right axis reaches the grid point past the row's end, not the next row's first.
                Assert.InRange(30 * (cells[k].M11 - cells[k - 1].M11), -0.1, 0.1);
                Assert.InRange(30 * (cells[k].M12 - cells[k - 1].M12), -0.1, 0.1);
            }
            // Cells with k ≥ 817 form the last row and have no cell below, so the downward check
            // stops there.
            if (k + 43 < cells.Length) {
                near(cells[k].OffsetX + 30 * cells[k].M21, cells[k + 43].OffsetX);
                near(cells[k].OffsetY + 30 * cells[k].M22, cells[k + 43].OffsetY);
            }
        }
    }

    [Fact]
    public void InvertGivesTheInverseAffineMatrixOrIdentityForASingularOne() {
        // The determinant is 1·4 − 2·3 = −2, so the linear part is (4, −2, −3, 1)/−2 = (−2, 1,
        // 1.5, −0.5), and the offset is −(5·−2 + 6·1.5, 5·1 + 6·−0.5) = (1, −2).
        Assert.Equal(new Matrix(-2, 1, 1.5, -0.5, 1, -2), Warp.Invert(new Matrix(1, 2, 3, 4, 5, 6)));
        // Rows (1, 2) and (2, 4) are proportional, so the determinant is 1·4 − 2·2 = 0 and
        // Identity comes back.
        Assert.Equal(Matrix.Identity, Warp.Invert(new Matrix(1, 2, 2, 4, 5, 6)));
    }

    [Fact]
    public void ProgressBarValueIsTheWidthOfItsFill() {
        // A Value of 42 gives a fill 42 wide over a track that stays 100 wide.
        var bar = new ProgressBar();
        bar.Value = 42;
        Assert.Equal(42, bar.Value);
        Assert.Equal(42, ((Rectangle)bar.Children[1]).Width);
        Assert.Equal(100, ((Rectangle)bar.Children[0]).Width);
    }
}
