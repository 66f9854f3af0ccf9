using System;
using System.Windows;
using _20110507LT;

namespace Example
{
    /// <summary>
    /// Plays the browser plug-in: starts App at the width and height that the arguments give and
    /// runs as many frames as they say, as in `dotnet run --project example -- 800 600 3`.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var plugin = new Plugin(new App()))
            {
                int frames = int.Parse(args[2]);
                plugin.Resize(double.Parse(args[0]), double.Parse(args[1]));
                for (int frame = 0; frame < frames; frame++)
                {
                    plugin.Frame();
                }
            }
        }
    }
}
