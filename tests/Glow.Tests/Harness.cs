/*
 * Gives the tests one shared game and a local score server. A module initializer runs before any
 * test: it points saves at a fresh temporary folder and starts the python score server, whose
 * address also becomes the default web proxy so the game's requests reach it. GameThread runs
 * every piece of game work, one at a time, on a single background thread. Play wraps the one
 * static activity and game and steps them in fixed 1/30 s frames by calling the framework's
 * protected Update and Draw through reflection. Tests drive a Play with taps, keys and frames and
 * read private state with Field; all of this state is static, so test parallelisation is turned
 * off.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Glow;
using Glow.Android;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Glow.Tests
{
    /// <summary>
    /// Saves go to a folder of the test run's own, and the game's score-server requests to the stand-in
    /// server, started for the run.
    /// </summary>
    static class Setup
    {
        /// <summary>
        /// Runs once when the test assembly loads, before any test code, so the save folder and the
        /// server exist for every test.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            // The Start test shows that vect.savedata lands under XDG_DATA_HOME, so this keeps
            // each run's saves apart from the user's and from earlier runs.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("vect-tests").FullName);
            ScoreServer.Start();
        }
    }

    /// <summary>
    /// Every game of the tests runs on this one thread: MonoGame keeps GL to the first thread that used it.
    /// </summary>
    static class GameThread
    {
        /// <summary>
        /// Exactly one thread consumes this queue, so posted actions run one at a time in the order
        /// they were added.
        /// </summary>
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GameThread()
        {
            // IsBackground keeps this endless consumer from holding the test process open once the
            // tests end.
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The returned task completes after the action has run. An exception goes into the task
        /// instead of killing the consumer thread, so later work still runs.
        /// </summary>
        public static Task Post(Action action)
        {
            var done = new TaskCompletionSource();
            work.Add(() =>
            {
                try { action(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        /// <summary>
        /// Blocks the caller and rethrows the action's own exception with its stack, not the
        /// AggregateException, so a failed assert inside shows as itself. It must not be called
        /// from an action already on the game thread, because the single consumer would then wait
        /// on its own queue.
        /// </summary>
        public static void Run(Action action)
        {
            try { Post(action).Wait(); }
            catch (AggregateException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    /// <summary>
    /// The game as GlowActivity makes it, stepped 1/30 s a frame; each Play starts it again the way the
    /// program starts (LoadContent). Touches and keys go in where the platform puts them. There is one game
    /// for the whole run: MonoGame on Mesa's llvmpipe crashes with two games alive, and can hang closing
    /// the display when the last one goes.
    /// </summary>
    sealed class Play : IDisposable
    {
        /// <summary>
        /// Looked up once by its exact signature (touch id, state, position), because the touch
        /// panel has no public way to inject touches.
        /// </summary>
        static readonly MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
            null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        static GlowActivity activity;
        /// <summary>
        /// Static so one game serves every Play of the run, and reflection calls reach the same
        /// instance across tests.
        /// </summary>
        static XnaGame game;
        /// <summary>
        /// The same list object is handed to the keyboard once, so Key changes what the keyboard
        /// reports just by editing this list.
        /// </summary>
        static readonly List<Keys> keys = new List<Keys>();
        /// <summary>
        /// Keeps growing across Plays, so game time never runs backwards between tests.
        /// </summary>
        static TimeSpan total;

        public GlowActivity Activity => activity;
        public XnaGame Game => game;

        /// <summary>
        /// Unless keepSave is set, the save file is deleted before the game loads, so each test
        /// starts from a fresh save.
        /// </summary>
        public Play(bool keepSave = false)
        {
            if (!keepSave)
            {
                ClearSave();
            }

            GameThread.Run(() =>
            {
                // The first Play of the run builds the game; every later one only reloads content
                // on the existing game.
                if (game == null)
                {
                    activity = new GlowActivity();
                    game = new XnaGame(activity);
                    // One frame first, so the game's initialisation has run before keys are wired
                    // in and Frames starts stepping.
                    game.RunOneFrame();
                    typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys });
                }
                else
                {
                    // Nulls the event's backing field, which drops every handler subscribed to
                    // Deactivated before LoadContent runs again.
                    SetField(typeof(Game), game, "Deactivated", null);
                    // A previous test may have left the activity finishing (the MainMenu test
                    // backs out of the menu), so the flag is cleared before the restart.
                    SetField(typeof(global::Android.App.Activity), activity, "<IsFinishing>k__BackingField", false);
                    typeof(XnaGame).GetMethod("LoadContent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
                }
            });
            // Two frames let the reloaded content reach its first screen before the test looks at
            // it.
            Frames(2);
        }

        public static void ClearSave()
        {
            using var storage = IsolatedStorageFile.GetUserStoreForApplication();
            // IsolatedStorage's DeleteFile on a missing file is avoided by checking first, so a
            // fresh run with no save passes through.
            if (storage.FileExists("vect.savedata")) storage.DeleteFile("vect.savedata");
        }

        public void Frames(int count)
        {
            GameThread.Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    // 333333 ticks is 33.3333 ms, so 30 frames advance the game clock by 9999990
                    // ticks, just under one second.
                    var step = TimeSpan.FromTicks(333333);
                    total += step;
                    var time = new GameTime(total, step);
                    // Pumps the framework's dispatcher, which a real game loop does each tick,
                    // before the game's own Update and Draw.
                    FrameworkDispatcher.Update();
                    Call("Update", time);
                    Call("Draw", time);
                }
            });
        }

        /// <summary>
        /// Rounds to whole frames: 1.1 s gives 33 frames and 6.5 s gives 195.
        /// </summary>
        public void Seconds(float seconds) => Frames((int)Math.Round(seconds * 30));

        /// <summary>
        /// Steps until the condition holds, at most the given seconds of play; the network has real time.
        /// </summary>
        public void Until(Func<bool> condition, float seconds = 10)
        {
            bool met = false;
            // The limit counts frames, so 10 s allows up to 300 checks and 0.5 s allows 15. The
            // condition is checked before any frame, so a condition that already holds returns
            // without stepping.
            for (int i = 0; i < seconds * 30; i++)
            {
                // The condition is evaluated on the game thread so it reads game state between
                // frames, never during one.
                GameThread.Run(() => met = condition());
                if (met) return;
                Frames(1);
                // The real-time pause gives network threads room to answer, since game frames
                // alone take almost no wall time.
                Thread.Sleep(5);
            }
            Assert.Fail("not reached in " + seconds + " s of play");
        }

        /// <summary>
        /// Yields null whenever the current screen is of another type, which the tests use to
        /// assert which screen is shown.
        /// </summary>
        public T Screen<T>() where T : Screen => GlowCore.ScreenManager.CurrentScreen as T;

        public T Show<T>(Action<T> set = null) where T : Screen, new()
        {
            T screen = null;
            GameThread.Run(() =>
            {
                screen = GlowCore.ScreenManager.ShowScreen<T>();
                // The set callback runs on the game thread before any frame, so the screen's first
                // Update already sees the values it sets.
                set?.Invoke(screen);
            });
            Frames(2);
            return screen;
        }

        public void Touch(TouchLocationState state, Vector2 position)
        {
            // Touch id 1 is always used, so Pressed, Moved and Released calls from a test form a
            // single finger's gesture.
            GameThread.Run(() => addTouch.Invoke(null, new object[] { 1, state, position }));
        }

        /// <summary>
        /// One frame between press and release lets the game see the press. The two frames after
        /// the release let the tap's outcome, such as a screen change, take effect.
        /// </summary>
        public void Tap(Vector2 position)
        {
            Touch(TouchLocationState.Pressed, position);
            Frames(1);
            Touch(TouchLocationState.Released, position);
            Frames(2);
        }

        /// <summary>
        /// Single throws if no button or more than one button has this text, so a tap never lands
        /// on a guessed button.
        /// </summary>
        public void Tap(string buttonText) => Tap(Buttons().Single(b => b.Text == buttonText).TargetPosition);

        public void Key(Keys key, bool down)
        {
            // The shared list is only changed on the game thread, between frames, so the keyboard
            // never sees it mid-frame. The frame after lets the input manager pick up the change.
            GameThread.Run(() => { if (down) keys.Add(key); else keys.Remove(key); });
            Frames(1);
        }

        /// <summary>
        /// A full Escape press and release, then one more frame for the screen change it triggers.
        /// </summary>
        public void Back()
        {
            Key(Keys.Escape, true);
            Key(Keys.Escape, false);
            Frames(1);
        }

        /// <summary>
        /// What the game prints while the action runs: the host stand-ins print what Android would show.
        /// </summary>
        public static string Printed(Action action)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            // The finally restores the console even if the action throws. Output printed on the
            // game thread during the action is captured too, because GameThread.Run waits for it.
            try { action(); } finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>
        /// Reads the current screen's private element list. Button order is the list's order, which
        /// the tests index into.
        /// </summary>
        public List<Button> Buttons() => Field<List<ScreenElement>>(GlowCore.ScreenManager.CurrentScreen, "elements").OfType<Button>().ToList();

        void Call(string method, GameTime time)
        {
            // Update and Draw are protected on the framework's Game, so they are invoked through
            // reflection with the frame's GameTime.
            typeof(Game).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, new object[] { time });
        }

        public static T Field<T>(object owner, string name)
        {
            // Passing a Type reads a static field of that type; passing any other object reads an
            // instance field of its class.
            Type type = owner as Type ?? owner.GetType();
            FieldInfo field = null;
            // Walks up from the given type through its base types until the field is found, so
            // private fields declared on a base class are reached too.
            for (; field == null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return (T)field.GetValue(owner is Type ? null : owner);
        }

        /// <summary>
        /// Like Field, a Type means a static field. Unlike Field, it searches only the type itself,
        /// not its base types.
        /// </summary>
        public static void SetField(object owner, string name, object value) =>
            SetField(owner as Type ?? owner.GetType(), owner is Type ? null : owner, name, value);

        static void SetField(Type type, object owner, string name, object value) =>
            type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(owner, value);

        public void Dispose()
        {
            // Only stops music. The game itself stays alive for the next Play, because the run
            // keeps a single game.
            GameThread.Run(MediaPlayer.Stop);
        }
    }

    /// <summary>
    /// The score-server stand-in in stubs/, run for the tests on a port of their own.
    /// </summary>
    static class ScoreServer
    {
        /// <summary>
        /// Read when the test process exits, so the kill always reaches the latest process, even
        /// after Restart.
        /// </summary>
        static Process process;
        public static int Port;

        public static void Start()
        {
            // The port is picked once: port 0 makes the system assign a free loopback port, which
            // is read and released. Restart keeps it, so the proxy and any child process set up
            // with it stay valid.
            if (Port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }

            // Climbs from the build output folder until it finds the folder holding Glow.csproj,
            // where stubs/ lives.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Glow.csproj"))) root = Path.GetDirectoryName(root);

            // The script path is quoted so a repository path with spaces stays one argument. The
            // port is the only other argument.
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "scoreserver.py")}\" {Port}") { RedirectStandardError = true });
            // Standard error is drained into an empty handler so the server's log output cannot
            // fill the pipe and stall it.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            // Each Start adds one more handler; all of them kill whatever process the field holds
            // at exit.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();
            // The game's WebRequest traffic goes through this server as its HTTP proxy, whatever
            // host the game names.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);

            // Polls up to 100 times with 50 ms pauses, about 5 s, then goes on whether or not the
            // server answers.
            for (int i = 0; i < 100 && !Answers(); i++) Thread.Sleep(50);
        }

        static bool Answers()
        {
            // Only a refused or failed connection counts as "not yet". Any other exception still
            // propagates.
            try { Top(); return true; } catch (HttpRequestException) { return false; }
        }

        /// <summary>
        /// Waits for the old process to end so its port is free before the new one binds it. The
        /// new server starts with empty score lists, which the ranking tests rely on.
        /// </summary>
        public static void Restart()
        {
            process.Kill();
            process.WaitForExit();
            Start();
        }

        /// <summary>
        /// ConnectionClose makes each request use a new connection, so none is kept open to a
        /// server that Restart has killed.
        /// </summary>
        static readonly HttpClient client = new HttpClient { DefaultRequestHeaders = { ConnectionClose = true } };

        /// <summary>
        /// The auth field is derived from the score: for 100, ~100 is -101, and its low 12 bits
        /// give 3995.
        /// </summary>
        public static void Submit(Guid id, string name, int score)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["id"] = id.ToString(), ["name"] = name, ["score"] = score.ToString(), ["auth"] = (~score & 0xfff).ToString(),
            });
            // Once in a few runs the first post after a restart ends with no answer; a second one goes through.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // EnsureSuccessStatusCode throws HttpRequestException on a non-success status,
                    // so a refused post takes the same single retry.
                    client.PostAsync($"http://127.0.0.1:{Port}/vect/scoresubmit", form).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                    return;
                }
                catch (HttpRequestException) when (attempt == 0)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// One line per player in the form id|name|score. Blank lines, including the one after a
        /// trailing newline, are dropped.
        /// </summary>
        public static string[] Top() =>
            client.GetStringAsync($"http://127.0.0.1:{Port}/vect/score_top_100.dat").GetAwaiter().GetResult().Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }
}
