/*
 * Runs one end-to-end test for each thing a player can do, from launching the built program in its
 * own process to menus, play, pause, game over, rating prompts, ads, leaderboard, about links,
 * saved progress, music and a graphics device reset. Apart from Start, each test drives the shared
 * in-process game through a Play from the harness. Those tests read and set private game state by
 * reflection and step time frame by frame, checking what is shown, printed, saved or sent to the
 * score server. Tests that read the leaderboard restart the score server first, to start from
 * empty lists.
 */
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Reflection;
using Android.App;
using Glow;
using Glow.Android;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Glow.Tests
{
    /// <summary>
    /// One test for each job the game offers, in the order of the jobs list.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The score a player sees is the points protected minus the protection amount, read from
        /// two private fields.
        /// </summary>
        static int Score(ScreenGame game) => Play.Field<int>(game, "pointsProtected") - Play.Field<int>(game, "protectionAmount");

        static List<Particle> Particles() => Play.Field<List<Particle>>(GlowCore.ParticleEngine, "particles");

        /// <summary>
        /// The start command's own path, in a process of its own: the launcher, GlowActivity, XnaGame.
        /// </summary>
        [Fact]
        public void Start()
        {
            // The launched program gets a save folder of its own, so its save is found and read
            // back after it exits.
            string saves = Directory.CreateTempSubdirectory("vect-start").FullName;
            var start = new ProcessStartInfo("dotnet", "Vect.dll") { WorkingDirectory = AppContext.BaseDirectory };
            start.Environment["XDG_DATA_HOME"] = saves;
            start.Environment["http_proxy"] = "http://127.0.0.1:" + ScoreServer.Port;
            // The launched game sends its score on start, so the test waits for the top list to
            // grow past this count.
            int players = ScoreServer.Top().Length;

            using (Process game = Process.Start(start))
            {
                // Up to 300 checks 100 ms apart, about 30 s, for the new player's entry. A fresh
                // player's entry ends in score 0.
                for (int i = 0; i < 300 && ScoreServer.Top().Length == players; i++)
                    Thread.Sleep(100);
                Assert.Contains(ScoreServer.Top(), line => line.EndsWith("|0"));

                Thread.Sleep(1000);
                // Moves the pointer over the window, then holds Escape for 0.3 s so the game sees
                // a press and a release. Backing out of the main menu finishes the activity, and
                // the launcher's Finished hook exits with code 0.
                Process.Start("xdotool", "mousemove 400 240 keydown Escape sleep 0.3 keyup Escape").WaitForExit();
                Assert.True(game.WaitForExit(20000));
                Assert.Equal(0, game.ExitCode);
            }

            using var save = new BinaryReader(File.OpenRead(Directory.GetFiles(saves, "vect.savedata", SearchOption.AllDirectories).Single()));
            // Skips the save's first 8 bytes. The next Int32 is expected to be 1 after this single
            // launch.
            save.ReadInt64();
            Assert.Equal(1, save.ReadInt32());
        }

        [Fact]
        public void MainMenu()
        {
            using (var play = new Play())
            {
                // Button order follows the screen's element list.
                Assert.Equal(new[] { "PLAY", "RANK", "ABOUT" }, play.Buttons().Select(b => b.Text));
                play.Seconds(1);
                Assert.Contains(Particles(), p => p is RotatingParticle);

                play.Tap("ABOUT");
                Assert.NotNull(play.Screen<ScreenAbout>());
                play.Back();
                play.Tap("RANK");
                Assert.NotNull(play.Screen<ScreenRank>());
                play.Back();
                play.Tap("PLAY");
                Assert.NotNull(play.Screen<ScreenGame>());

                play.Back();
                play.Tap("EXIT");
                // Set after leaving the game, so the Back below, which finishes the activity from
                // the main menu, must write the count to the save for the next Play to read it.
                GameThread.Run(() => GlowCore.SaveManager.GameOverCount = 9);
                play.Back();
                Assert.True(play.Activity.IsFinishing);
            }

            // keepSave leaves the file from the first block in place, so this reload proves the
            // finishing Back saved the count.
            using (new Play(keepSave: true))
            {
                Assert.Equal(9, GlowCore.SaveManager.GameOverCount);
            }
        }

        [Fact]
        public void Playing()
        {
            using var play = new Play();
            play.Tap("PLAY");
            var game = play.Screen<ScreenGame>();
            var rects = Play.Field<List<PopRect>>(game, "rects");
            // Rectangles appear only after the game starts, so the test waits (up to 10 s) for the
            // first one.
            play.Until(() => rects.Count > 0);
            PopRect rect = rects[0];
            Assert.Equal(0, Score(game));

            // A tap on its centre pops it: one point, a burst of exactly 30 bouncing particles and
            // one touch animation.
            play.Tap(rect.Position);
            Assert.False(rect.IsAlive);
            Assert.Equal(1, Score(game));
            Assert.Equal(30, Particles().Count(p => p is BouncingParticle));
            Assert.Single(Play.Field<System.Collections.IList>(game, "touchAnimations"));

            // Lets the round run out on its own, allowing up to 60 s of play.
            play.Until(() => Play.Field<bool>(game, "isOver"), 60);
            // 6.5 s is 195 frames after the end with no game-over screen yet. It must then appear
            // within the next 30 frames.
            play.Seconds(6.5f);
            Assert.Null(play.Screen<ScreenGameOver>());
            play.Until(() => play.Screen<ScreenGameOver>() != null, 1);
            var over = play.Screen<ScreenGameOver>();
            Assert.Equal(1, over.GameScore);
            // One tap that hit gives 100 percent precision.
            Assert.Equal(100, over.Precision);
        }

        [Fact]
        public void Pause()
        {
            using var play = new Play();
            play.Tap("PLAY");
            var game = play.Screen<ScreenGame>();
            // Back is only sent once the game has started, so it pauses a running round.
            play.Until(() => Play.Field<bool>(game, "started"));

            play.Back();
            Assert.NotNull(play.Screen<ScreenPause>());
            Assert.False(game.IsActive);
            float time = Play.Field<float>(game, "gameTime");
            // Three seconds (90 frames) under the pause screen must leave the game clock exactly
            // where it was.
            play.Seconds(3);
            Assert.Equal(time, Play.Field<float>(game, "gameTime"));
            Assert.Equal(MediaState.Paused, MediaPlayer.State);

            play.Tap("RESUME");
            // After RESUME the game is not running at once; it waits until the started flag is set
            // again.
            play.Until(() => Play.Field<bool>(game, "started"));
            Assert.True(game.IsActive);
            play.Seconds(1);
            Assert.True(Play.Field<float>(game, "gameTime") > time);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);

            // Calls the game's deactivation handler directly, as when the app loses focus. That
            // alone must bring up the pause screen.
            GameThread.Run(() => typeof(XnaGame).GetMethod("OnDeactivated", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(play.Game, new object[] { play.Game, EventArgs.Empty }));
            play.Frames(2);
            Assert.NotNull(play.Screen<ScreenPause>());
            play.Tap("EXIT");
            Assert.NotNull(play.Screen<ScreenMainMenu>());
        }

        [Fact]
        public void GameOver()
        {
            using var play = new Play();
            // A best score of 10 and a count of 2 are set first, so showing the game-over screen
            // for 50 must raise both.
            GameThread.Run(() => { GlowCore.SaveManager.BestScore = 10; GlowCore.SaveManager.GameOverCount = 2; });
            play.Show<ScreenGameOver>(over => { over.GameScore = 50; over.Precision = 80; });

            Assert.Equal(new[] { "50", "PRECISION: 80%", "GAME OVER", "BEST: 50" }, play.Buttons().Select(b => b.Text));
            Assert.Equal(3, GlowCore.SaveManager.GameOverCount);
            // A new SaveManager loading from disk sees 50, so the new best was written to the
            // file, not just kept in memory.
            var saved = new SaveManager();
            GameThread.Run(saved.Load);
            Assert.Equal(50, saved.BestScore);

            // With the count now 3, an odd number, any tap leaves straight for the main menu (see
            // the rule test on even counts).
            play.Tap("PRECISION: 80%");
            Assert.NotNull(play.Screen<ScreenMainMenu>());
        }

        [Fact]
        public void RatePrompt()
        {
            using var play = new Play();
            // askedToRate is static on the screen class, and earlier tests in the same process may
            // have set it, so it is reset.
            Play.SetField(typeof(ScreenGameOver), "askedToRate", false);
            // Showing the game-over screen raises the count to 2, which leads to the rating
            // prompt.
            GameThread.Run(() => GlowCore.SaveManager.GameOverCount = 1);
            play.Show<ScreenGameOver>();
            play.Back();
            Assert.NotNull(play.Screen<ScreenRate>());

            // Tapping RATE prints the store intent instead of opening it, saves IsRated and
            // returns to the menu.
            string printed = Play.Printed(() => play.Tap("RATE THE GAME"));
            Assert.Contains("android.intent.action.VIEW market://details?id=vect", printed);
            Assert.NotNull(play.Screen<ScreenMainMenu>());
            var saved = new SaveManager();
            GameThread.Run(saved.Load);
            Assert.True(saved.IsRated);

            // LATER and Back must each leave the prompt without marking the game rated.
            GameThread.Run(() => GlowCore.SaveManager.IsRated = false);
            play.Show<ScreenRate>();
            play.Tap("LATER");
            Assert.NotNull(play.Screen<ScreenMainMenu>());
            play.Show<ScreenRate>();
            play.Back();
            Assert.NotNull(play.Screen<ScreenMainMenu>());
            Assert.False(GlowCore.SaveManager.IsRated);
        }

        [Fact]
        public void Ad()
        {
            using var play = new Play();
            // Already rated, so an even count of 2 leads to the ad instead of the rating prompt.
            GameThread.Run(() => { GlowCore.SaveManager.IsRated = true; GlowCore.SaveManager.GameOverCount = 1; });
            play.Show<ScreenGameOver>();
            play.Tap("GAME OVER");
            Assert.NotNull(play.Screen<ScreenAd>());

            // Within the first 33 frames the ad is both shown and closed.
            string printed = Play.Printed(() => play.Seconds(1.1f));
            Assert.Contains("Interstitial ad shown", printed);
            Assert.Contains("Interstitial ad closed", printed);
            play.Seconds(0.8f);
            // The ad screen stays a little longer: still up after a further 24 frames, gone within
            // the 15 after that.
            Assert.NotNull(play.Screen<ScreenAd>());
            play.Until(() => play.Screen<ScreenMainMenu>() != null, 0.5f);
        }

        [Fact]
        public void Leaderboard()
        {
            // Restart empties the lists, so only the 12 players below (scores 100 to 1200) and
            // this player are on the board.
            ScoreServer.Restart();
            for (int i = 1; i <= 12; i++)
                ScoreServer.Submit(Guid.NewGuid(), "P" + i, i * 100);

            using var play = new Play();
            string id = GlowCore.SaveManager.UniqueGUID.ToString();
            // Starting a Play sends the player's own entry, so the test waits for it before
            // changing name and best score.
            play.Until(() => ScoreServer.Top().Any(line => line.StartsWith(id)));
            GameThread.Run(() => { GlowCore.SaveManager.BestScore = 250; GlowCore.SaveManager.PlayerName = "ME"; GlowCore.Rank.SubmitPlayerRank(); });
            play.Until(() => ScoreServer.Top().Contains(id + "|ME|250"));

            play.Tap("RANK");
            var rank = play.Screen<ScreenRank>();
            // Loading is not instant, so the rank screen is checked as not loaded yet right after
            // the tap.
            Assert.False(Play.Field<bool>(rank, "loaded"));
            play.Until(() => play.Buttons().Count == 2);
            // Ten players (1200 down to 300) beat 250, so the player is 11th. Rows hold those ten,
            // the player and the two below.
            Assert.Equal("RANK #11", play.Buttons()[0].Text);
            var rows = Play.Field<List<RankManager.PlayerEntry>>(rank, "leaderboard");
            Assert.Equal(13, rows.Count);
            Assert.Equal(new[] { 1200, 1100, 1000 }, rows.Take(3).Select(r => r.Score));
            Assert.True(rows[10].IsPlayer);
            Assert.Equal(new[] { "P2", "P1" }, rows.Skip(11).Select(r => r.Name));

            var scroller = Play.Field<Scroller>(rank, "scroller");
            // A drag up from y 400 to 100 in 30 steps of 10 px, one frame each, must scroll the
            // list past -200.
            play.Touch(TouchLocationState.Pressed, new Vector2(400, 400));
            for (int y = 390; y >= 100; y -= 10)
            {
                play.Touch(TouchLocationState.Moved, new Vector2(400, y));
                play.Frames(1);
            }
            Assert.True(scroller.Position < -200);
            play.Touch(TouchLocationState.Released, new Vector2(400, 100));
            // After release the scroller has 5 s to settle back inside its range.
            play.Seconds(5);
            Assert.InRange(-scroller.Position, scroller.Min, scroller.Max);

            Button name = play.Buttons()[1];
            // The name dialog reads a line from standard input, so each test answer is queued
            // there before the tap.
            Console.SetIn(new StringReader("NEWNAME\n"));
            play.Tap(name.TargetPosition);
            play.Until(() => name.Text == "NAME: NEWNAME");
            Assert.Equal("NEWNAME", GlowCore.SaveManager.PlayerName);

            // A three-letter answer is refused, so the name stays NEWNAME and the button's text,
            // set to "NAME: ?" by hand, is set again to show it.
            Console.SetIn(new StringReader("abc\n"));
            name.Text = "NAME: ?";
            play.Tap(name.TargetPosition);
            play.Until(() => name.Text != "NAME: ?");
            Assert.Equal("NAME: NEWNAME", name.Text);

            play.Back();
            Assert.NotNull(play.Screen<ScreenMainMenu>());
        }

        [Fact]
        public void ScoreSubmission()
        {
            Guid id;
            using (var play = new Play())
            {
                Console.SetIn(new StringReader("SUBMITTER\n"));
                GameThread.Run(() => GlowCore.SaveManager.ShowNameChangeDialog(name => { }));
                // The dialog answers asynchronously, so the test waits for the saved name to
                // change.
                play.Until(() => GlowCore.SaveManager.PlayerName == "SUBMITTER");
                GameThread.Run(() => GlowCore.SaveManager.BestScore = 321);
                id = GlowCore.SaveManager.UniqueGUID;
                play.Back();
            }

            // A restart with the kept save sends the saved name and best score to the server.
            using var again = new Play(keepSave: true);
            again.Until(() => ScoreServer.Top().Contains(id + "|SUBMITTER|321"));
        }

        [Fact]
        public void About()
        {
            using var play = new Play();
            play.Tap("ABOUT");
            Assert.Equal("VECT", play.Buttons()[0].Text);

            // Four taps give exactly three printed lines, so one of these buttons opens nothing.
            // Each of the others prints one intent it would start on Android.
            string printed = Play.Printed(() =>
            {
                play.Tap("VECT");
                play.Tap("CREATED BY JOHN SAMPLE");
                play.Tap("TWITTER: SAMPLEDEV");
                play.Tap("CONTACT SUPPORT");
            });
            Assert.Equal(new[]
            {
                "StartActivity: android.intent.action.VIEW http://sampledev.example/",
                "StartActivity: android.intent.action.VIEW https://twitter.com/sampledev",
                "StartActivity: android.intent.action.CHOOSER android.intent.extra.TITLE=Send email... " +
                    "android.intent.extra.INTENT={android.intent.action.SENDTO mailto:support@sampledev.example android.intent.extra.SUBJECT=Vect}",
            }, printed.Split('\n', StringSplitOptions.RemoveEmptyEntries));

            play.Back();
            Assert.NotNull(play.Screen<ScreenMainMenu>());
        }

        [Fact]
        public void Progress()
        {
            Guid id;
            using (var play = new Play())
            {
                GameThread.Run(() =>
                {
                    var save = GlowCore.SaveManager;
                    // Back from the menu writes these to the save before the next Play reloads it.
                    save.BestScore = 77; save.IsRated = true; save.GameOverCount = 4; save.PlayerName = "KEEPER";
                });
                id = GlowCore.SaveManager.UniqueGUID;
                play.Back();
            }

            using (new Play(keepSave: true))
            {
                var save = GlowCore.SaveManager;
                // Two starts on the same save give a run count of 2. The other values and the
                // player's id are read back as set.
                Assert.Equal((77, 2, true, 4, "KEEPER", id), (save.BestScore, save.RunCount, save.IsRated, save.GameOverCount, save.PlayerName, save.UniqueGUID));
            }

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var file = storage.OpenFile("vect.savedata", FileMode.Open))
                file.WriteByte(0);

            using (new Play(keepSave: true))
            {
                // After that change the best score reads 0, while the run count and the name keep
                // their earlier values.
                Assert.Equal((0, 2, "KEEPER"), (GlowCore.SaveManager.BestScore, GlowCore.SaveManager.RunCount, GlowCore.SaveManager.PlayerName));
            }
        }

        [Fact]
        public void MusicAndSound()
        {
            using var play = new Play();
            play.Seconds(1);
            Assert.Equal("MenuMusic", MediaPlayer.Queue.ActiveSong.Name);
            // One second in, the menu music is still fading in, so the volume is between its ends.
            // By 2.5 s it is at 1.
            Assert.InRange(MediaPlayer.Volume, 0.2f, 0.8f);
            play.Seconds(1.5f);
            Assert.Equal(1, MediaPlayer.Volume);

            play.Tap("PLAY");
            var game = play.Screen<ScreenGame>();
            play.Until(() => MediaPlayer.Queue.ActiveSong.Name == "GameMusic");
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            play.Seconds(3);
            // The game-music time follows play time, so 3 s (90 frames) gives about 3.
            Assert.InRange(Play.Field<float>(GlowCore.MusicManager, "gameMusicTime"), 2.5f, 3.5f);

            play.Until(() => Play.Field<bool>(game, "isOver"), 60);
            play.Seconds(2.5f);
            // 2.5 s after the round ends the music has stopped and its time is back to 0.
            Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            Assert.Equal(0, Play.Field<float>(GlowCore.MusicManager, "gameMusicTime"));
        }

        [Fact]
        public void DeviceReset()
        {
            using var play = new Play();
            var stripes = Play.Field<Texture2D>(play.Game, "stripes");
            // A device reset on the game thread must lead, within two frames, to the stripes
            // texture being made again and the old one disposed.
            GameThread.Run(() => play.Game.GraphicsDevice.Reset());
            play.Frames(2);
            Assert.NotSame(stripes, Play.Field<Texture2D>(play.Game, "stripes"));
            Assert.True(stripes.IsDisposed);
            Assert.False(Play.Field<bool>(play.Game, "needsReloadContent"));
        }

        [Fact]
        public void VideoTest()
        {
            using var play = new Play();
            play.Show<ScreenVideoTest>();
            play.Seconds(1);
            Button title = play.Buttons().Single();
            // The screen holds a single button, the title at size 200, and tapping it must not
            // leave the screen.
            Assert.Equal(("VECT", 200f), (title.Text, title.FontSize));
            Assert.Contains(Particles(), p => p is RotatingParticle);
            play.Tap("VECT");
            Assert.NotNull(play.Screen<ScreenVideoTest>());
        }
    }
}
