// Stand-in for Silverlight 5's runtime (System.Windows) and the browser page: only what the
// application calls, with a small XAML loader in place of the code that Silverlight's build
// generates. It shows nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using StbImageSharp;

namespace System.Windows
{
    public class Application
    {
        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public FrameworkElement RootVisual { get; set; }

        /// <summary>
        /// Resources ship beside the assembly, as a XAP's content does.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            return new StreamResourceInfo(File.OpenRead(Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString)));
        }

        protected void InitializeComponent()
        {
            XamlLoader.Load(this);
        }

        internal void RaiseStartup()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; }

        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class FrameworkElement
    {
        public event EventHandler<SizeChangedEventArgs> SizeChanged;

        public double ActualWidth { get; private set; }

        public double ActualHeight { get; private set; }

        /// <summary>
        /// Takes the size that the parent gives; SizeChanged is raised only when it changes.
        /// </summary>
        internal virtual void Resize(double width, double height)
        {
            if (width != ActualWidth || height != ActualHeight)
            {
                ActualWidth = width;
                ActualHeight = height;
                SizeChanged?.Invoke(this, new SizeChangedEventArgs());
            }
        }
    }

    public class SizeChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Builds what a component's .xaml describes: the root element is the component itself, an
    /// element's name is a stand-in type, an attribute that names an event is hooked to that
    /// method of the component, and a property element such as Application.Resources is passed
    /// over.
    /// </summary>
    internal static class XamlLoader
    {
        public static void Load(object component)
        {
            Type type = component.GetType();
            using (Stream stream = type.Assembly.GetManifestResourceStream(type.FullName + ".xaml"))
            {
                Fill(component, XElement.Load(stream), component);
            }
        }

        private static void Fill(object target, XElement element, object component)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                EventInfo handled = target.GetType().GetEvent(attribute.Name.LocalName);
                if (handled != null)
                {
                    handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, component, attribute.Value));
                }
            }
            foreach (XElement childElement in element.Elements().Where(e => !e.Name.LocalName.Contains('.')))
            {
                Type childType = typeof(XamlLoader).Assembly.GetTypes().First(t => t.Name == childElement.Name.LocalName);
                FrameworkElement child = (FrameworkElement)Activator.CreateInstance(childType);
                Fill(child, childElement, component);
                if (target is Grid grid)
                {
                    grid.Children.Add(child);
                }
                else
                {
                    ((UserControl)target).Content = child;
                }
            }
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        internal StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// Queues work that the plug-in runs after each step.
    /// </summary>
    public class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();

        public void BeginInvoke(Action action)
        {
            queue.Enqueue(action);
        }

        internal void Run()
        {
            while (queue.Count > 0)
            {
                queue.Dequeue()();
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public FrameworkElement Content { get; set; }

        protected void InitializeComponent()
        {
            XamlLoader.Load(this);
        }

        internal override void Resize(double width, double height)
        {
            base.Resize(width, height);
            Content?.Resize(width, height);
        }
    }

    public class Grid : FrameworkElement
    {
        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();

        internal override void Resize(double width, double height)
        {
            base.Resize(width, height);
            Children.ForEach(child => child.Resize(width, height));
        }
    }

    public class DrawingSurface : FrameworkElement
    {
        /// <summary>
        /// The surfaces that the plug-in draws on its next frame; a new surface asks for its first.
        /// </summary>
        internal static readonly HashSet<DrawingSurface> Invalidated = new HashSet<DrawingSurface>();

        public DrawingSurface()
        {
            Invalidated.Add(this);
        }

        public event EventHandler<DrawEventArgs> Draw;

        internal void RaiseDraw(DrawEventArgs e)
        {
            Draw?.Invoke(this, e);
        }
    }

    public class DrawEventArgs : EventArgs
    {
        private readonly DrawingSurface surface;

        internal DrawEventArgs(DrawingSurface surface, GraphicsDevice graphicsDevice, TimeSpan totalTime)
        {
            this.surface = surface;
            GraphicsDevice = graphicsDevice;
            TotalTime = totalTime;
        }

        public GraphicsDevice GraphicsDevice { get; }

        public TimeSpan TotalTime { get; }

        public void InvalidateSurface()
        {
            DrawingSurface.Invalidated.Add(surface);
        }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Holds no animation: the plug-in completes each begun storyboard on its next frame.
    /// </summary>
    public class Storyboard
    {
        internal static readonly HashSet<Storyboard> Begun = new HashSet<Storyboard>();

        public event EventHandler Completed;

        public void Begin()
        {
            Begun.Add(this);
        }

        internal void RaiseCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        internal byte[] Pixels { get; private set; }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        public void SetSource(Stream streamSource)
        {
            ImageResult image = ImageResult.FromStream(streamSource, ColorComponents.RedGreenBlueAlpha);
            Pixels = image.Data;
            PixelWidth = image.Width;
            PixelHeight = image.Height;
        }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    /// <summary>
    /// The page's window evaluates nothing: a script goes to standard error, where a browser would
    /// show a script error.
    /// </summary>
    public class HtmlWindow
    {
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }
}
