/*
 * Fetches two leaderboards from a score server over HTTP, a top list of named entries and a
 * score-to-ranking table, works out where the local player's best score falls in them, and posts
 * that score. The game calls UpdateLoading every frame; it ticks a 5-second timer per list and
 * calls LoadRank, which starts a request for any list that is neither loaded nor in flight. Each
 * request completes asynchronously and swaps in its parsed list and ready flag. Until both flags
 * are set, GetTopLeaderboards returns null and GetPlayerRanking returns -1. Player data comes from
 * GlowCore.SaveManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Glow;

namespace Glow
{
    public class RankManager
    {
        /// <summary>
        /// One row as handed to the caller; IsPlayer marks the row built from the local best score,
        /// which carries no Name.
        /// </summary>
        public struct PlayerEntry
        {
            public string Name;
            public int Score;
            public bool IsPlayer;
        }

        public bool IsReady
        {
            get
            {
                return globalRankReady && topRankReady;
            }
        }

        /// <summary>
        /// A line of the total table: a score and the ranking the server gives it.
        /// </summary>
        private struct GlobalRankElement
        {
            public int Score;
            public int Ranking;
        }

        /// <summary>
        /// A line of the top list: score, display name and the player ID the server holds for it,
        /// which is compared with the local UniqueGUID.
        /// </summary>
        private struct TopRankElement
        {
            public int Score;
            public string Name;
            public Guid ID;
        }

        private List<GlobalRankElement> globalRank = new List<GlobalRankElement>();
        private List<TopRankElement> topRank = new List<TopRankElement>(100);

        /// <summary>
        /// The ranking last computed and the BestScore it was computed for; a ranking is recomputed
        /// only when BestScore no longer equals cachedBestScore, and -1 means none computed yet.
        /// </summary>
        private int cachedRanking = -1;
        private int cachedBestScore = -1;

        private bool globalRankReady;
        private bool topRankReady;

        /// <summary>
        /// Set while a request for that list is outstanding, so LoadRank does not start a second
        /// one; cleared when the request fails or when its timer runs out.
        /// </summary>
        private bool globalWorking;
        private bool topWorking;

        /// <summary>
        /// Seconds left before an outstanding request is given up on and may be sent again.
        /// </summary>
        private float timeTop;
        private float timeGlobal;

        private void LoadRank()
        {
            if (IsReady)
            {
                return;
            }

            if (globalWorking == false && globalRankReady == false)
            {
                timeGlobal = 5.0f;

                LoadGlobalRank();
            }

            if (topWorking == false && topRankReady == false)
            {
                timeTop = 5.0f;                
                LoadTopRank();
            }
        }

        public void UpdateLoading(float dt)
        {
            // While either list is missing, both timers tick down; a timer below zero clears its
            // working flag, so the LoadRank call below sends a fresh request for that list. With
            // dt of 1/60 s, a stalled request is retried after about 300 frames. The first call
            // finds both flags clear and starts both requests.
            if (IsReady == false)
            {
                timeTop -= dt;
                timeGlobal -= dt;

                if (timeTop < 0)
                {
                    topWorking = false;
                }

                if (timeGlobal < 0)
                {
                    globalWorking = false;
                }

                LoadRank();                
            }
        }

        /// <summary>
        /// Merges the local player into the top list at the place GetPlayerRanking gives, capped at
        /// 100 rows. Server rows carrying the player's own ID are dropped, so the stored score is
        /// not shown beside the current best. When the loop reaches index ranking - 1, it inserts
        /// the player row without advancing i, so the server row at that index follows it: with
        /// ranking 3 and rows A, B, C the result is A, B, player, C.
        /// </summary>
        public List<PlayerEntry> GetTopLeaderboards()
        {
            if (IsReady == false)
            {
                return null;
            }

            List<PlayerEntry> leaderboards = new List<PlayerEntry>(100);

            int ranking = GetPlayerRanking();

            bool playerFound = false;

            int i = 0;

            while (i < topRank.Count && leaderboards.Count < 100)
            {
                if (i + 1 == ranking && playerFound == false)
                {
                    playerFound = true;
                    leaderboards.Add(new PlayerEntry()
                    {
                        IsPlayer = true,
                        Score = GlowCore.SaveManager.BestScore
                    });  
                }
                else
                {
                    if (topRank[i].ID != GlowCore.SaveManager.UniqueGUID)
                    {
                        leaderboards.Add(new PlayerEntry()
                        {
                            IsPlayer = false,
                            Name = topRank[i].Name,
                            Score = topRank[i].Score,
                        });
                    }

                    i++;
                }
            }

            // Covers a ranking one past the last server row, which the loop never reaches, such as
            // 101 after a full list of 100.
            if (playerFound == false && leaderboards.Count < 100 && i + 1 == ranking)
            {
                leaderboards.Add(new PlayerEntry()
                {
                    IsPlayer = true,
                    Score = GlowCore.SaveManager.BestScore
                });
            }

            return leaderboards;
        }

        /// <summary>
        /// Positions come from the top list when the player belongs in it and from the total table
        /// otherwise; the result is stored with the BestScore it was computed for, so repeated
        /// calls skip the scan.
        /// </summary>
        public int GetPlayerRanking()
        {
            if (IsReady == false)
            {
                return -1;
            }

            if (cachedBestScore == GlowCore.SaveManager.BestScore)
            {
                return cachedRanking;
            }

            int ranking;
            
            if (IsPlayerInTop())
            {
                ranking = GetPlayerRankingBasedOnTop();
            }
            else
            {
                ranking = GetPlayerRankingBasedOnGlobal();
            }

            cachedRanking = ranking;
            cachedBestScore = GlowCore.SaveManager.BestScore;

            return ranking;
        }

        /// <summary>
        /// Reads the top list as ordered from the highest score down: the position comes from the
        /// first row that is the player's own with the current best, or from the first row scoring
        /// below that best. With scores 500, 400, 300 and a best of 350, the row at index 2 is the
        /// first below, giving 3. Running off the end gives 101, one past a full list.
        /// </summary>
        private int GetPlayerRankingBasedOnTop()
        {
            for (int i = 0; i < topRank.Count; i++)
            {
                if (topRank[i].ID == GlowCore.SaveManager.UniqueGUID && topRank[i].Score == GlowCore.SaveManager.BestScore)
                {
                    return i + 1;
                }
                else if (topRank[i].Score < GlowCore.SaveManager.BestScore)
                {
                    return i + 1;
                }
            }

            return 101;
        }

        /// <summary>
        /// Reads the total table, which holds only rows scoring at or above the best score held at
        /// load time. An equal score shares that row's ranking; a higher best takes the place after
        /// the row before it. With rows (500, 10), (400, 20) and a best of 450, the row with 400 is
        /// the first below, and the result is 10 + 1 = 11.
        /// </summary>
        private int GetPlayerRankingBasedOnGlobal()
        {
            int playerScore = GlowCore.SaveManager.BestScore;

            for (int i = 0; i < globalRank.Count; i++)
            {
                int rankScore = globalRank[i].Score;

                if (playerScore == rankScore)
                {
                    return globalRank[i].Ranking;
                }

                if (playerScore > rankScore)
                {
                    if (i == 0)
                    {
                        return 1;
                    }
                    else
                    {
                        return globalRank[i - 1].Ranking + 1;
                    }
                }
            }

            // With no score at or above the player's, the player is first.
            return globalRank.Count == 0 ? 1 : globalRank[globalRank.Count - 1].Ranking + 1;
        }

        /// <summary>
        /// True when the player's ID appears in the list or some listed score is below the best
        /// score, that is, when the best would earn a place among these rows.
        /// </summary>
        private bool IsPlayerInTop()
        {
            for (int i = 0; i < topRank.Count; i++)
            {
                if (topRank[i].ID == GlowCore.SaveManager.UniqueGUID)
                {
                    return true;
                }
                else if (topRank[i].Score < GlowCore.SaveManager.BestScore)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Posts the best score as a form body and does not wait for it. The request stream and the
        /// response each complete through a callback, the response text is read and discarded, and
        /// every exception at each stage is swallowed, so the caller learns nothing of success or
        /// failure.
        /// </summary>
        public void SubmitPlayerRank()
        {
            try
            {
                // The tick count appended as a query value makes each URL distinct, so a cached
                // response is not served.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://scoreserver.example/vect/scoresubmit?nocache=" + DateTime.Now.Ticks);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                request.BeginGetRequestStream((requestResult) =>
                {
                    try
                    {
                        // The auth value is the low 12 bits of the score's bitwise complement, the
                        // same value SaveManager writes beside the score: for a score of 100 it is
                        // 4095 - 100 = 3995. The name is escaped for the form body and sent empty
                        // when null.
                        string post = "id=" + GlowCore.SaveManager.UniqueGUID + "&name=" + Uri.EscapeDataString(GlowCore.SaveManager.PlayerName ?? string.Empty) + "&score=" + GlowCore.SaveManager.BestScore + "&auth=" + (~GlowCore.SaveManager.BestScore & 0xfff);

                        byte[] postBytes = Encoding.UTF8.GetBytes(post);

                        using (Stream stream = request.EndGetRequestStream(requestResult))
                        {
                            stream.Write(postBytes, 0, postBytes.Length);
                        }

                        request.BeginGetResponse((responseResult) =>
                        {
                            try
                            {
                                using (WebResponse response = request.EndGetResponse(responseResult))
                                {
                                    using (Stream stream = response.GetResponseStream())
                                    {
                                        using (StreamReader reader = new StreamReader(stream))
                                        {
                                            string responseString = reader.ReadToEnd();
                                        }
                                    }
                                }
                            }
                            catch { }
                        }, null);
                    }
                    catch { }
                }, null);
            }
            catch { }
        }

        /// <summary>
        /// Requests the top list, parsed from lines of ID|name|score; lines without exactly three
        /// fields, or whose ID or score fails to parse, are skipped.
        /// </summary>
        private void LoadTopRank()
        {
            try
            {
                topWorking = true;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://scoreserver.example/vect/score_top_100.dat?nocache=" + DateTime.Now.Ticks);
                request.Method = "GET";

                request.BeginGetResponse((responseResult) =>
                {
                    try
                    {
                        using (WebResponse response = request.EndGetResponse(responseResult))
                        {
                            string status = ((HttpWebResponse)response).StatusDescription;

                            // When the status is not OK, topWorking stays set and the list stays
                            // unloaded until the timer in UpdateLoading runs out and a new request
                            // goes out.
                            if (status == "OK")
                            {
                                using (Stream stream = response.GetResponseStream())
                                {
                                    using (StreamReader reader = new StreamReader(stream))
                                    {
                                        List<TopRankElement> list = new List<TopRankElement>(100);

                                        char[] lineSplitter = new char[] { '|' };                                        

                                        while (reader.EndOfStream == false)
                                        {
                                            string line = reader.ReadLine();

                                            string[] splittedLine = line.Split(lineSplitter);

                                            if (splittedLine.Length == 3)
                                            {
                                                try
                                                {
                                                    Guid id = Guid.Parse(splittedLine[0]);
                                                    string name = splittedLine[1];
                                                    int score = int.Parse(splittedLine[2]);

                                                    list.Add(new TopRankElement()
                                                    {
                                                        ID = id,
                                                        Score = score,
                                                        Name = name
                                                    });
                                                }
                                                catch { }
                                            }
                                        }

                                        // Handed over whole, so the game never reads a list being filled.
                                        topRank = list;
                                        topRankReady = true;
                                    }
                                }
                            }
                        }
                    }
                    catch { 
                        // A failed request clears the flag, so the next LoadRank call can retry at
                        // once.
                        topWorking = false;
                    }
                }, null);
            }
            catch { 
                topWorking = false;
            }
        }

        /// <summary>
        /// Requests the total table, parsed from lines of score|ranking; malformed lines are
        /// skipped, as in LoadTopRank.
        /// </summary>
        private void LoadGlobalRank()
        {
            try
            {
                globalWorking = true;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://scoreserver.example/vect/score_total.dat?nocache=" + DateTime.Now.Ticks);
                request.Method = "GET";

                request.BeginGetResponse((responseResult) =>
                {
                    try
                    {
                        using (WebResponse response = request.EndGetResponse(responseResult))
                        {
                            string status = ((HttpWebResponse)response).StatusDescription;

                            // As with the top list, a status other than OK leaves globalWorking
                            // set until its timer runs out.
                            if (status == "OK")
                            {
                                using (Stream stream = response.GetResponseStream())
                                {
                                    using (StreamReader reader = new StreamReader(stream))
                                    {
                                        List<GlobalRankElement> list = new List<GlobalRankElement>();

                                        char[] lineSplitter = new char[] { '|' };

                                        while (!reader.EndOfStream)
                                        {
                                            string line = reader.ReadLine();

                                            string[] splittedLine = line.Split(lineSplitter);

                                            if (splittedLine.Length == 2)
                                            {
                                                try
                                                {
                                                    int score = int.Parse(splittedLine[0]);
                                                    int ranking = int.Parse(splittedLine[1]);

                                                    // Only rows at or above the best score held at this
                                                    // moment are kept, which is all
                                                    // GetPlayerRankingBasedOnGlobal needs to place that
                                                    // score.
                                                    if (score >= GlowCore.SaveManager.BestScore)
                                                    {
                                                        list.Add(new GlobalRankElement()
                                                        {
                                                            Score = score,
                                                            Ranking = ranking
                                                        });
                                                    }                                                    
                                                }
                                                catch { }
                                            }
                                        }

                                        globalRank = list;
                                        globalRankReady = true;
                                    }
                                }
                            }
                        }
                    }
                    catch { 
                        globalWorking = false;
                    }
                }, null);
            }
            catch { 
                globalWorking = false;
            }
        }        
    }    
}
