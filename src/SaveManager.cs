/*
 * Keeps the player's persistent data (best score, counters, rating flag, name and a per-install
 * GUID) and reads and writes it as one binary file in isolated storage. The constructor sets a
 * fresh GUID and a default name, which Load replaces when a save exists. Save and Load must keep
 * the same field order. ShowNameChangeDialog edits the name through the system keyboard and
 * filters it before keeping it.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Glow
{
    public class SaveManager
    {
        public int BestScore { get; set; }
        public int RunCount { get; set; }
        public bool IsRated { get; set; }
        public int GameOverCount { get; set; }
        public DateTime LastScoreSubmission;

        public Guid UniqueGUID { get; set; }
        public string PlayerName { get; set; }        

        private static string SaveFilename = "vect.savedata";

        public SaveManager()
        {
            UniqueGUID = Guid.NewGuid();
            PlayerName = GenerateDefaultName();
        }

        public void ShowNameChangeDialog(Action<string> callback)
        {
            // res is null when no text comes back; the callback runs either way with whatever name
            // is now held.
            Guide.BeginShowKeyboardInput(PlayerIndex.One, "PLAYER NAME", "", PlayerName, (result) =>
            {
                string res = Guide.EndShowKeyboardInput(result);

                if (res != null)
                {
                    res = ValidateName(res);

                    // A filtered name must keep at least 4 characters, or the old name stays: "AB
                    // CD" filters to "ABCD" and is accepted, while "A B" filters to "AB" and is
                    // rejected.
                    if (string.IsNullOrWhiteSpace(res) == false && res.Trim().Length > 3)
                    {
                        PlayerName = res;
                    }
                }

                callback(PlayerName);
            }, null);            
        }

        private string GenerateDefaultName()
        {
            return "PLAYER " + GlowCore.Random.Next(100000);
        }

        private string ValidateName(string name)
        {
            const string allowedCharacters = "QWERTYUIOPASDFGHJKLZXCVBNMqwertyuiopasdfghjklzxcvbnm1234567890:)(!@#$.,-=+_";

            StringBuilder result = new StringBuilder();

            // Only the first 14 input characters are examined, and disallowed ones, spaces
            // included, are dropped, so the result can be shorter than 14.
            for (int i=0; i<name.Length && i<14; i++)
            {
                char c = name[i];

                if (allowedCharacters.IndexOf(c) != -1)
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        public void Load()
        {
            // An exception at any read leaves the fields read before it set and the rest as they
            // were, because the catch below swallows it.
            try
            {
                using (IsolatedStorageFile storage = GetIsolatedStorage())
                {
                    if (storage.FileExists(SaveFilename))
                    {
                        using (var file = storage.OpenFile(SaveFilename, FileMode.Open))
                        {
                            using (var reader = new BinaryReader(file))
                            {
                                int key = reader.ReadInt32();
                                int score = reader.ReadInt32();

                                // The stored key must equal the low 12 bits of the score's
                                // complement, as Save writes it; for 100 that is 3995. Otherwise
                                // BestScore keeps its value while the remaining fields are still
                                // read.
                                if (key == (~score & 0xfff))
                                {
                                    BestScore = score;
                                }

                                RunCount = reader.ReadInt32();
                                IsRated = reader.ReadBoolean();

                                GameOverCount = reader.ReadInt32();

                                PlayerName = reader.ReadString();
                                UniqueGUID = Guid.Parse(reader.ReadString());
                                LastScoreSubmission = new DateTime(reader.ReadInt64());
                            }
                        }
                    }                    
                }                
            }
            catch { }
        }

        public void Save()
        {
            try
            {
                using (IsolatedStorageFile storage = GetIsolatedStorage())
                {
                    // Written beside the save and moved over it once whole, so a failed write
                    // leaves the last save as it was.
                    using (var file = storage.CreateFile(SaveFilename + ".tmp"))
                    {
                        using (var writer = new BinaryWriter(file))
                        {
                            // Field order here matches the reads in Load.
                            writer.Write(~BestScore & 0xfff);
                            writer.Write(BestScore);

                            writer.Write(RunCount);
                            writer.Write(IsRated);

                            writer.Write(GameOverCount);

                            writer.Write(PlayerName);
                            writer.Write(UniqueGUID.ToString());
                            writer.Write(LastScoreSubmission.Ticks);
                        }
                    }  

                    storage.DeleteFile(SaveFilename);
                    storage.MoveFile(SaveFilename + ".tmp", SaveFilename);
                }
            }
            catch { }
        }        

        private IsolatedStorageFile GetIsolatedStorage()
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            return storage;
        }
    }
}
