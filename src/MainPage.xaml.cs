/*
 * Hosts the rendering: the page owns a Scene, which holds a camera and a Cube, and redraws it on
 * each draw callback of the drawing surface. An endlessly restarted storyboard keeps adding to the
 * yaw and pitch values in State that Cube reads, so the cube keeps turning. Size changes of the
 * surface reset the aspect ratio of the projection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace _20110507LT
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the Cube and its device resources
        /// are built before InitializeComponent.
        /// </summary>
        private Scene scene = new Scene();

        public MainPage()
        {
            InitializeComponent();

            // The storyboard holds no animations; restarting it from its own Completed handler
            // repeats the step endlessly, each pass adding 0.005 radians to yaw and pitch.
            Storyboard storyboard = new Storyboard();
            storyboard.Completed += (o, e) =>
            {
                State.sliderYawVal += 0.005f;
                State.sliderPitchVal += 0.005f;

                storyboard.Begin();
            };

            storyboard.Begin();
        }

        void OnDraw(object sender, DrawEventArgs args)
        {
            scene.Draw(args.GraphicsDevice, args.TotalTime);

            // Invalidate to draw again.
            args.InvalidateSurface();
        }

        private void DrawingSurface_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawingSurface ds = sender as DrawingSurface;
            // For example, an 800 by 600 surface gives 800 / 600 = 1.333.
            scene.AspectRatio = (float)ds.ActualWidth / (float)ds.ActualHeight;
        }

        #region Other random things
        public class Scene
        {
            private static readonly Color transparent = new Color(0, 0, 0, 0);

            private Matrix view;
            private Matrix projection;

            private Cube Cube = new Cube();

            public Scene()
            {
                // The camera sits 8 units out on +z looking at the origin; cube corners lie within
                // about 1.73 of the origin, so depths of about 6.3 to 9.7 fall between the near
                // plane 1 and far plane 100.
                var cameraPosition = new Vector3(0.0f, 0.0f, 8.0f);
                var cameraTarget = Vector3.Zero;

                view = Matrix.CreateLookAt(cameraPosition, cameraTarget, Vector3.Up);
            }

            /// <summary>
            /// Until this setter runs, projection is the all-zero default matrix, so drawing relies
            /// on a size change having set it first.
            /// </summary>
            public float AspectRatio
            {
                set
                {
                    projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, value, 1, 100.0f);
                }
            }

            public void Draw(GraphicsDevice graphicsDevice, TimeSpan totalTime)
            {
                // Colour is cleared to fully transparent black and depth to 1.0, the far value,
                // before each cube draw.
                graphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, transparent, 1.0f, 0);

                Cube.Draw(graphicsDevice, totalTime, view * projection);
            }
        }
        #endregion
    }
}
