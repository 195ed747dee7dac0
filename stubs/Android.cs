// Stand-in for the Android host (Xamarin.Android and MonoGame's Android activity), which cannot run here:
// the game runs as a desktop MonoGame program, and these are only the members its files call. Finish marks
// the activity finishing and calls Activity.Finished, which the launcher sets to end the program;
// StartActivity prints what Android would open; SetContentView lets the mouse stand in for the touch screen.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity
    {
        /// <summary>
        /// What finishing an activity does to the host: the launcher ends the program with it.
        /// </summary>
        public static Action Finished;

        public bool IsFinishing { get; private set; }

        public string PackageName
        {
            get { return GetType().Assembly.GetName().Name.ToLowerInvariant(); }
        }

        internal void Create(Android.OS.Bundle bundle)
        {
            OnCreate(bundle);
        }

        protected virtual void OnCreate(Android.OS.Bundle bundle)
        {
        }

        public void SetContentView(Android.Views.View view)
        {
            // The game's window is its view here, and the mouse stands in for its touch screen.
            TouchPanel.EnableMouseTouchPoint = true;
            TouchPanel.EnableMouseGestures = true;

            var game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            game.Components.Add(new Android.Views.MouseTouchScreen(game));
        }

        public void Finish()
        {
            IsFinishing = true;

            if (Finished != null)
            {
                Finished();
            }
        }

        public void StartActivity(Android.Content.Intent intent)
        {
            Console.WriteLine("StartActivity: " + intent);
        }
    }
}

namespace Android.Content
{
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        private readonly string action;
        private readonly Android.Net.Uri data;
        private readonly List<string> extras = new List<string>();

        public Intent(string action, Android.Net.Uri data)
        {
            this.action = action;
            this.data = data;
        }

        public Intent PutExtra(string name, string value)
        {
            extras.Add(name + "=" + value);
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent("android.intent.action.CHOOSER", null)
                .PutExtra("android.intent.extra.TITLE", title)
                .PutExtra("android.intent.extra.INTENT", "{" + target + "}");
        }

        public override string ToString()
        {
            return action + (data == null ? "" : " " + data) + (extras.Count == 0 ? "" : " " + string.Join(" ", extras));
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    public enum ScreenOrientation { Unspecified, Landscape, Portrait, SensorLandscape }

    [Flags]
    public enum ConfigChanges { Keyboard = 16, KeyboardHidden = 32, Orientation = 128 }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            return new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Views
{
    public class View
    {
    }

    /// <summary>
    /// Hands the left mouse button's presses, drags and releases to the touch panel as the touches an
    /// Android view reports; MonoGame's desktop window reports none. It has no public way in, hence the
    /// reflection.
    /// </summary>
    internal class MouseTouchScreen : GameComponent
    {
        private static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
            null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

        private bool down;

        public MouseTouchScreen(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool pressed = mouse.LeftButton == ButtonState.Pressed;

            if (pressed || down)
            {
                TouchLocationState state = !pressed ? TouchLocationState.Released : down ? TouchLocationState.Moved : TouchLocationState.Pressed;
                addEvent.Invoke(null, new object[] { 0, state, new Vector2(mouse.X, mouse.Y), true });
            }

            down = pressed;
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
    }
}

// Named only in `using` directives of the game's files.
namespace Android.Runtime { }
namespace Android.Widget { }
namespace Android.Graphics { }
namespace Android.Media { }
namespace Android.Gms.GCM { }
namespace Java.Util.Zip { }
