/*
 * Checks, one test each, the rules the game's behaviour rests on: box intersection, colour from
 * hue, key states over frames, which screen takes input, name filtering, point growth and touch
 * reach, tap counting, background flashes and the order of rating prompt and ads after a game
 * over. It also checks how the player's rank is worked out from the top list or the global table,
 * and how a list request that never answers is retried. Most tests run the shared game through
 * Play. The ranking tests build RankManager instances directly and step them with UpdateLoading
 * against the score server, or against a raw TCP listener set up as the web proxy.
 */
using System.Net;
using System.Net.Sockets;
using Android.Gms.Ads;
using Glow;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Glow.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// A square of half-width half centred at x, y and turned by the given degrees.
        /// </summary>
        static OrientedBoundingBox Box(float x, float y, float half, float degrees) => new OrientedBoundingBox
        {
            Origin = new Vector2(x, y), HalfWidths = new Vector2(half), AngleInRadians = MathHelper.ToRadians(degrees),
        };

        [Fact]
        public void RotatedBoxesIntersectOnlyWithoutASeparatingAxis()
        {
            // Two axis-aligned squares of half-width 10, 22 apart, leave a 2 px gap. Turning the
            // second by 45 degrees brings its corner to 22 - 14.14 = 7.86 from the first centre,
            // inside the first square's edge at 10.
            Assert.False(Box(0, 0, 10, 0).Intersects(Box(22, 0, 10, 0)));
            Assert.True(Box(0, 0, 10, 0).Intersects(Box(22, 0, 10, 45)));
            // Edges that just touch, at 20 apart, count as intersecting.
            Assert.True(Box(0, 0, 10, 0).Intersects(Box(20, 0, 10, 0)));
            // Two diamonds whose bounding squares overlap, apart along their own edges.
            Assert.False(Box(0, 0, 10, 45).Intersects(Box(15, 15, 10, 45)));
            // Along their shared diagonal, (14, 14) puts the centres 19.8 apart against the 20
            // that the two half-widths span, so they overlap. At (15, 15) the distance is 21.2.
            Assert.True(Box(0, 0, 10, 45).Intersects(Box(14, 14, 10, 45)));
        }

        [Fact]
        public void HuesGoRoundTheColourWheel()
        {
            Assert.Equal(Color.Red, ColorHelper.ColorFromHSV(0, 1, 1));
            Assert.Equal(new Color(255, 255, 0), ColorHelper.ColorFromHSV(60, 1, 1));
            Assert.Equal(new Color(0, 255, 0), ColorHelper.ColorFromHSV(120, 1, 1));
            Assert.Equal(Color.Blue, ColorHelper.ColorFromHSV(240, 1, 1));
            // A hue of 360 wraps round to red. With no saturation the colour is grey at the given
            // value: 0.5 gives 127 in each channel.
            Assert.Equal(Color.Red, ColorHelper.ColorFromHSV(360, 1, 1));
            Assert.Equal(new Color(127, 127, 127), ColorHelper.ColorFromHSV(200, 0, 0.5f));
        }

        [Fact]
        public void KeysGoInHeldOutAndUp()
        {
            using var play = new Play();
            KeyState State() => GlowCore.InputManager.GetKeyState(Keys.A);
            play.Key(Keys.A, true);
            // PressedIn lasts one frame after the key goes down, then Pressed. PressedOut lasts
            // one frame after it comes up, then Released.
            Assert.Equal(KeyState.PressedIn, State());
            play.Frames(1);
            Assert.Equal(KeyState.Pressed, State());
            play.Key(Keys.A, false);
            Assert.Equal(KeyState.PressedOut, State());
            play.Frames(1);
            Assert.Equal(KeyState.Released, State());
        }

        [Fact]
        public void ButtonsAnswerOnlyOnTheActiveScreen()
        {
            using var play = new Play();
            play.Show<ScreenPause>();
            play.Tap("RESUME");
            // RESUME on a pause screen over the main menu must leave the menu in charge after 3.5
            // s, and its PLAY button must still work.
            play.Seconds(3.5f);
            Assert.IsType<ScreenMainMenu>(GlowCore.ScreenManager.CurrentScreen);
            play.Tap("PLAY");
            Assert.NotNull(play.Screen<ScreenGame>());
        }

        [Fact]
        public void NamesKeepAllowedCharactersUpTo14AndMoreThan3()
        {
            using var play = new Play();
            string Answer(string typed)
            {
                string shown = null;
                Console.SetIn(new StringReader(typed));
                GlowCore.SaveManager.ShowNameChangeDialog(name => shown = name);
                play.Until(() => shown != null);
                return shown;
            }

            // Input is cut to 14 characters first and filtered after: "ab cd-é!xyz123" is the
            // first 14, and dropping the space and the é leaves "abcd-!xyz123".
            Assert.Equal("abcd-!xyz123", Answer("ab cd-\u00e9!xyz12345678\n"));
            // "abc", " a b " (which filters to "ab") and no line at all are refused, so the
            // callback gets the previous name.
            Assert.Equal("abcd-!xyz123", Answer("abc\n"));
            Assert.Equal("abcd-!xyz123", Answer(" a b \n"));
            Assert.Equal("abcd-!xyz123", Answer(""));
            // Seven characters filter to "WXYZ"; four is more than three, so it is taken.
            Assert.Equal("WXYZ", Answer("W X Y Z\n"));
        }

        [Fact]
        public void PointsGrowWithSizeAndTouchesReachPastTheEdge()
        {
            using var play = new Play();
            // A rectangle growing 100 per second at the screen centre, set up with no game.
            var rect = new PopRect { Position = new Vector2(400, 240), GrowthSpeed = 100 };
            rect.Initialize(null);
            rect.Update(0.5f);
            // Half a second of growth is worth 1 point, two and a half seconds 3.
            Assert.Equal(1, rect.Points);
            rect.Update(2);
            Assert.Equal(3, rect.Points);
            // The touch box reaches 8 px past the 250 px square, however it is turned, and a touch is a
            // square 20 px either way.
            Assert.True(rect.Intersects(new Vector2(400 + 133 + 19, 240), 20));
            // At 45 degrees the corner reaches 133 × 1.415, about 188 px out. A touch centred 21
            // px beyond that misses even though its square spans 20 px.
            Assert.False(rect.Intersects(new Vector2(400 + 133 * 1.415f + 21, 240), 20));
            // Growth stops at the screen's height, 480 px.
            for (int i = 0; i < 100; i++)
                rect.Update(0.1f);
            // 100 steps of 0.1 s would grow it far past the cap, but points stop at 5.
            Assert.Equal(5, rect.Points);
        }

        static (ScreenGame, List<PopRect>) Run(Play play)
        {
            play.Tap("PLAY");
            var game = play.Screen<ScreenGame>();
            var rects = Play.Field<List<PopRect>>(game, "rects");
            // Waits for at least two rectangles, since some tests move or pop the second one.
            play.Until(() => rects.Count >= 2);
            return (game, rects);
        }

        [Fact]
        public void APressCountsOnceHoweverManyRectsItPops()
        {
            using var play = new Play();
            var (game, rects) = Run(play);
            // The second rectangle is moved onto the first and set up again, on the game thread,
            // so one tap covers both.
            GameThread.Run(() => { rects[1].Position = rects[0].Position; rects[1].Initialize(game); });
            play.Tap(rects[0].Position);
            Assert.False(rects[0].IsAlive || rects[1].IsAlive);
            // Both pop, but the taps count as one tap and one accurate tap.
            Assert.Equal((1, 1), (Play.Field<int>(game, "totalTaps"), Play.Field<int>(game, "accurateTaps")));
        }

        [Fact]
        public void PopsFlashTheBackgroundOnlyAtHigherScores()
        {
            using var play = new Play();
            var (game, rects) = Run(play);
            Color calm = GlowCore.Background.BackgroundColor;
            play.Tap(rects[0].Position);
            Assert.Equal(calm, GlowCore.Background.BackgroundColor);

            // Score is pointsProtected minus protectionAmount, so this makes the score 1000 before
            // the second pop.
            GameThread.Run(() => Play.SetField(game, "pointsProtected", Play.Field<int>(game, "protectionAmount") + 1000));
            play.Tap(rects[1].Position);
            Assert.NotEqual(calm, GlowCore.Background.BackgroundColor);
            play.Seconds(1.5f);
            // The flash fades back to the calm colour within 1.5 s.
            Assert.Equal(calm, GlowCore.Background.BackgroundColor);
        }

        [Fact]
        public void GameOverLeadsToRateThenAdsOnEvenCounts()
        {
            using var play = new Play();
            Play.SetField(typeof(ScreenGameOver), "askedToRate", false);
            // Sets the count one below the given number, since showing the game-over screen adds
            // one, then returns the screen the tap leads to. The 3.5 s after lets that screen
            // finish before the next call.
            Type After(int gameOvers)
            {
                GameThread.Run(() => GlowCore.SaveManager.GameOverCount = gameOvers - 1);
                play.Show<ScreenGameOver>();
                play.Tap("GAME OVER");
                Type next = GlowCore.ScreenManager.CurrentScreen.GetType();
                play.Seconds(3.5f);
                return next;
            }

            Assert.Equal(typeof(ScreenMainMenu), After(3));
            // The first even count asks to rate. Asked once, the same count then shows an ad.
            Assert.Equal(typeof(ScreenRate), After(4));
            Assert.Equal(typeof(ScreenAd), After(4));
            // With the ad manager's interstitial replaced by a new InterstitialAd, the even count
            // 6 leads to the main menu instead.
            Play.SetField(GlowCore.AdManager, "interstitial", new InterstitialAd());
            Assert.Equal(typeof(ScreenMainMenu), After(6));
        }

        static RankManager Load()
        {
            var rank = new RankManager();
            // Up to 500 steps of 1/30 s game time, with 10 ms real pauses so the server's answers
            // can arrive.
            for (int i = 0; i < 500 && !rank.IsReady; i++)
            {
                rank.UpdateLoading(1 / 30f);
                Thread.Sleep(10);
            }
            Assert.True(rank.IsReady);
            return rank;
        }

        [Fact]
        public void RankingComesFromTheTopListOrElseTheGlobalTable()
        {
            ScoreServer.Restart();
            using var play = new Play();
            var save = GlowCore.SaveManager;
            // The new Play sends the player's entry; waiting for it keeps it from reaching the
            // server after the restart below.
            play.Until(() => ScoreServer.Top().Length == 1);
            // Empty lists, the player's score not in them yet: the player is first.
            ScoreServer.Restart();
            Assert.Equal(1, Load().GetPlayerRanking());

            ScoreServer.Submit(Guid.NewGuid(), "P1", 500);
            ScoreServer.Submit(Guid.NewGuid(), "P2", 300);
            ScoreServer.Submit(save.UniqueGUID, "ME", 200);
            ScoreServer.Submit(Guid.NewGuid(), "P3", 100);

            save.BestScore = 200;
            RankManager rank = Load();
            Assert.Equal(3, rank.GetPlayerRanking());
            // The player's best of 200 is in the top list as sent, so it is third of the four.
            Assert.Equal(new[] { 500, 300, 200, 100 }, rank.GetTopLeaderboards().Select(e => e.Score));

            // A new best not sent yet ranks among the others by score.
            save.BestScore = 400;
            rank = Load();
            Assert.Equal(2, rank.GetPlayerRanking());
            // The unsent best of 400 takes the place of the player's own entry, so there are still
            // four rows and the player is second.
            Assert.Equal(new[] { false, true, false, false }, rank.GetTopLeaderboards().Select(e => e.IsPlayer));

            // 100 scores from 1000 to 1099 fill the top list, so the player's rank comes from the
            // global table.
            for (int i = 0; i < 100; i++)
                ScoreServer.Submit(Guid.NewGuid(), "Q" + i, 1000 + i);
            save.BestScore = 300;
            // 300 has 101 scores above it (the 100 new ones and 500); the equal 300 is not
            // counted, giving 102. For 250 the 300 also counts, giving 103.
            Assert.Equal(102, Load().GetPlayerRanking());
            save.BestScore = 250;
            Assert.Equal(103, Load().GetPlayerRanking());
        }

        /// <summary>
        /// A server that answers the top list at once and the global table only the third time it is asked;
        /// the first asking then gets a late answer, only in part.
        /// </summary>
        [Fact]
        public void AListThatHangsIsAskedForAgainOnlyAfterItsTimeOut()
        {
            using var play = new Play();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int globalRequests = 0;
            var held = new List<TcpClient>();
            _ = Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        string request = new StreamReader(stream).ReadLine();
                        // A proxied request line carries the whole URL, so the list asked for is
                        // told apart by its name.
                        if (request.Contains("score_total"))
                        {
                            // The first two global-table requests are kept open with no answer.
                            // Only the third is answered.
                            if (Interlocked.Increment(ref globalRequests) < 3)
                            {
                                held.Add(client);
                                continue;
                            }
                            // Content-Length 15 matches the three 5-byte lines of the body.
                            stream.Write("HTTP/1.0 200 OK\r\nContent-Length: 15\r\n\r\n30|1\n20|2\n10|3\n"u8);
                            client.Close();
                        }
                        else
                        {
                            stream.Write("HTTP/1.0 200 OK\r\nContent-Length: 0\r\n\r\n"u8);
                            client.Close();
                        }
                    }
                }
                catch (SocketException) { }
            });

            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                var rank = new RankManager();
                // 9 s of loading at 1/30 s a step (270 steps) must leave it not ready, after
                // exactly one repeat of the global request.
                for (int frame = 0; frame < 9 * 30; frame++)
                {
                    rank.UpdateLoading(1 / 30f);
                    Thread.Sleep(5);
                }
                Assert.False(rank.IsReady);
                Assert.Equal(2, globalRequests);

                // Within 3 s more the third request is made, answered and loaded.
                for (int frame = 0; frame < 3 * 30 && !rank.IsReady; frame++)
                {
                    rank.UpdateLoading(1 / 30f);
                    Thread.Sleep(5);
                }
                Assert.True(rank.IsReady);
                // The first, held request now gets a body shorter than its declared length. After
                // 300 ms the rank must still be 4, under the three scores of the third answer.
                held[0].GetStream().Write("HTTP/1.0 200 OK\r\nContent-Length: 100\r\n\r\n5|1\n"u8);
                Thread.Sleep(300);
                Assert.Equal(4, rank.GetPlayerRanking());
            }
            finally
            {
                // The finally puts back the score server's proxy and closes every socket, even
                // when an assert fails.
                WebRequest.DefaultWebProxy = proxy;
                listener.Stop();
                held.ForEach(client => client.Close());
            }
        }
    }
}
