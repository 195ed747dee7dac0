// Stand-in for Android's text-input dialog behind XNA's Guide (MonoGame 3.8 has no GamerServices): asks on
// the console and reads one line from standard input off the game's loop; end of input is a cancel (null).
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + " (now: " + defaultText + "), type it and press Enter:");

            Task<string> input = Task.Factory.StartNew(s => Console.In.ReadLine(), state);
            input.ContinueWith(task => callback(task));
            return input;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }
    }
}
