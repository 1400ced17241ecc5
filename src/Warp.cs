/*
 * Warps a picture across a grid of square cells, each a polygon with its own image brush. A
 * zero-length storyboard restarts itself on completion, so render_Completed runs once per frame.
 * Each frame it maps every grid vertex through a circle inversion around a drifting centre. It
 * then gives each cell's brush an affine transform built from three of its corners. Start begins
 * the loop and Dispose stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace boor {
    public partial class Warp : UserControl, IDisposable{
        /// <summary>
        /// W and H are the cell size in pixels; s, t, ow and oh scale against a 1280 by 576 area.
        /// </summary>
        private const int W = 30, H = 30 ;
        private const double
        s = (double)W / 1280,
        t = (double)H / 576,
        ow = 1.0 / 1280, oh = 1.0 / 576;
        private int frames = 0;
        Storyboard render;
        private int uw;
        private int vh;
        /// <summary>
        /// Per-vertex coordinates stored row by row, uw + 1 entries per row.
        /// </summary>
        private double[] u,v;
        System.Windows.Media.Matrix mat= new System.Windows.Media.Matrix();
        public Warp() {
            InitializeComponent();
            // For a width of 1280, 1280 / 30 truncates to 42, so uw is 43, matching the 43 cells
            // per row the loop below adds.
            uw = (int)(1 + this.Width / W);
            vh = (int)(1 + this.Height / H);
            u = new double[(uw + 1) * (vh + 1)];
            v = new double[(uw + 1) * (vh + 1)];
            for (int h = 0; h < Height; h += H)
                for (int x = 0; x < Width; x += W)
                    grid.Children.Add(createCell(x, h));

            render = new Storyboard();
            render.Completed += new EventHandler(render_Completed);
            // With zero duration, Completed fires almost at once, so the handler acts as a
            // per-frame callback.
            render.Duration = new TimeSpan(0);
            for (int y = 0; y < vh; y++) {
                int n = y * uw;
                for (int x = 0; x < uw; x++) {
                    u[n] = x * 0.1;
                    v[n] = y * 0.15;
                    n++;
                }
            }
        }

        // Iniciálás, akkor kell meghívni, amikor a this.Dispatcher.BeginInvoke beléphetne.
        public void Start() {
            render.Begin();
        }

        // Inaktiválás, ha már nincs szükség a látványra, mert pl. elhagyják a weboldalt.
        public void Dispose() {
            render.Stop();
        }

        // Itt minden látható képkockára csak egyszer kell kiszámítani
        // a deformáció paramétereit.
        void render_Completed(object sender, EventArgs e) {
            // Restarting first keeps the loop alive even when the handler returns early below.
            render.Begin();

            frames++;
            // The indexing below needs one cell per grid square.
            if (Visibility == Visibility.Collapsed ||
                grid.Children.Count < vh * uw)
                return;
            int p = 0;
            int k = 0;
            // Squared inversion radius, swinging between 40000 and 160000.
            double glassR = 100000.0 + 60000.0 * Math.Sin(frames * 0.031);
            for (int y1 = 0; y1 <= vh * H; y1 += H) {
                p = y1 / H * (uw + 1);
                for (int x1 = 0; x1 <= uw * W; x1 += W) {
                    // The centre drifts between 5% and 95% of each dimension.
                    double glassX = (0.5 + 0.45 * Math.Sin(frames * 0.005)) * this.Width;
                    double glassY = (0.5 + 0.45 * Math.Cos(frames * 0.007)) * this.Height;
                    double dx = x1 - glassX;
                    double dy = y1 - glassY;
                    double d2 = dx * dx + dy * dy;
                    double x2, y2;
                    // A vertex at distance d moves to distance glassR / d along the same
                    // direction. At frame 0 with a 1280 by 576 size, the centre is (640, 288), and
                    // vertex (740, 288) maps to x2 = 1640. A vertex on the centre stays there to
                    // avoid dividing by zero.
                    if (d2 != 0.0) {
                        x2 = glassX + glassR * dx / d2;
                        y2 = glassY + glassR * dy / d2;
                    }
                    else {
                        x2 = glassX;
                        y2 = glassY;
                    }
                    // Mirrors horizontally, so that vertex gets u = 1280 - 1640 = -360.
                    u[p] = this.Width - x2;
                    v[p] = y2;
                    p++;
                }
            }
            // Visits cells in the row-major order the constructor added them, so child k matches
            // this vertex position.
            for (int y1 = 0; y1 < vh * H; y1 += H) {
                p = y1 / H * (uw + 1);
                for (int x1 = 0; x1 < uw * W; x1 += W) {
                    Shape polygon = (Shape)grid.Children[k++];
                    // The top-left, top-right and bottom-left corners fix the affine map; the
                    // bottom-right corner is not used.
                    setMat((MatrixTransform)polygon.Fill.Transform,
                        u[p], v[p], u[p + 1], v[p + 1], u[p + uw + 1], v[p + uw + 1]);
                    p++;
                }
            }
        }

        /// <summary>
        /// Inverts a 2D affine matrix as adjugate over determinant; a singular matrix yields the
        /// identity. Scaling x by 2 gives det 2 and M11 = 0.5.
        /// </summary>
        public static System.Windows.Media.Matrix Invert(System.Windows.Media.Matrix m) {
            double m11, m12, m21, m22, offsetX, offsetY;
            double det = m.M11 * m.M22 - m.M12 * m.M21;
            m11 = m.M22;
            m12 = -m.M12;
            m21 = -m.M21;
            m22 = m.M11;
            offsetX = m.M21 * m.OffsetY - m.M22 * m.OffsetX;
            offsetY = m.M12 * m.OffsetX - m.M11 * m.OffsetY;
            if (det == 0)
                return System.Windows.Media.Matrix.Identity;
            double D = 1.0 / det;
            return new System.Windows.Media.Matrix(m11 * D, m12 * D, m21 * D, m22 * D, offsetX * D, offsetY * D);
        }

        private Polygon createCell(int x, int y) {
            Polygon polygon = new Polygon();
            polygon.Points.Add(new Point(x, y));
            polygon.Points.Add(new Point(x + W, y));
            polygon.Points.Add(new Point(x + W, y + H));
            polygon.Points.Add(new Point(x, y + H));
            polygon.Fill = createBrush(x, y);
            return polygon;
        }

        private System.Windows.Media.ImageBrush createBrush(float x, float y) {
            System.Windows.Media.ImageBrush imageBrush;
            imageBrush = new System.Windows.Media.ImageBrush();
            imageBrush.Stretch = System.Windows.Media.Stretch.Fill;
            BitmapImage bitmap = new BitmapImage();
            bitmap.UriSource = new Uri("images/warp.jpg", UriKind.Relative);
            imageBrush.ImageSource = bitmap;
            imageBrush.Transform = new MatrixTransform { Matrix = Invert(new System.Windows.Media.Matrix()) };

            return imageBrush;
        }
        /// <summary>
        /// Builds the forward map from the two cell edge vectors and the first corner, then stores
        /// its inverse as the brush transform. For an undistorted edge with u2 - u1 = 30, M11 is
        /// 30/1280, which the inverse turns into about 42.7.
        /// </summary>
        void setMat(MatrixTransform mt, double u1, double v1, double u2, double v2, double u3, double v3) {
            double dX = u2 - u1,
            dY = v2 - v1,
            dXX = u3 - u1,
            dYY = v3 - v1,
            offsetX = u1,
            offsetY = v1;
            mat.M11 = dX * ow;
            mat.M12 = dY * oh;
            mat.M21 = dXX * ow;
            mat.M22 = dYY * oh;
            mat.OffsetX = offsetX * s;
            mat.OffsetY = offsetY * t;
            mt.Matrix = Invert(mat);
        }
    }
}
