// Stand-in for the browser plug-in's part: it starts an application, sizes its root visual and
// runs its frames, and raises Exit when the run ends.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Silverlight;

namespace System.Windows
{
    public sealed class Plugin : IDisposable
    {
        private readonly Application application;
        private readonly Stopwatch clock = new Stopwatch();

        public Plugin(Application application)
        {
            this.application = application;
            Step(application.RaiseStartup);
            clock.Start();
        }

        public void Resize(double width, double height)
        {
            Step(() => application.RootVisual?.Resize(width, height));
        }

        /// <summary>
        /// Completes the storyboards begun since the last frame, then draws the surfaces that
        /// asked for it.
        /// </summary>
        public void Frame()
        {
            Step(() => Array.ForEach(Take(Storyboard.Begun), storyboard => storyboard.RaiseCompleted()));
            Step(() => Array.ForEach(Take(DrawingSurface.Invalidated), surface => surface.RaiseDraw(new DrawEventArgs(surface, GraphicsDeviceManager.Current.GraphicsDevice, clock.Elapsed))));
        }

        /// <summary>
        /// Empties the set before its handlers run, so that what they add waits for the next frame.
        /// </summary>
        private static T[] Take<T>(HashSet<T> set)
        {
            T[] taken = set.ToArray();
            set.Clear();
            return taken;
        }

        public void Dispose()
        {
            application.RaiseExit();
            Storyboard.Begun.Clear();
            DrawingSurface.Invalidated.Clear();
        }

        /// <summary>
        /// An exception that escapes the application's handlers goes to its UnhandledException:
        /// the run goes on when that handled it, and stops when it did not.
        /// </summary>
        private void Step(Action step)
        {
            try
            {
                step();
            }
            catch (Exception exception)
            {
                var e = new ApplicationUnhandledExceptionEventArgs(exception);
                application.RaiseUnhandledException(e);
                if (!e.Handled)
                {
                    throw;
                }
            }
            Deployment.Current.Dispatcher.Run();
        }
    }
}
