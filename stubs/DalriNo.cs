// Stands in for the rest of the DalriNo online high-score library (its interface IOnlineSyncTarget
// and AfterStopDelegate are in src/DalriNo/OnlineSyncTarget.cs): the top-score lists, which do the
// real list work and persist through save/load, and the sync manager, a stand-in for peer sync
// over Xbox LIVE that, with no LIVE peers, transfers nothing.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace DalriNo
{
    /// <summary>
    /// One gamer's score in a list.
    /// </summary>
    public class TopScoreEntry
    {
        public TopScoreEntry(string gamertag, int score)
        {
            Gamertag = gamertag;
            Score = score;
        }

        public string Gamertag { get; private set; }

        public int Score { get; private set; }

        /// <summary>
        /// 1-based rank, set when the entry is put on a page by one of the fillPage* calls.
        /// </summary>
        public int RankAtLastPageFill { get; set; }
    }

    /// <summary>
    /// Several top-score lists, each kept best first, capped at maxEntries and holding at most one
    /// entry per gamertag (gamertags compare without regard to case, as on LIVE). Pages are filled
    /// with copies, so callers never change the lists.
    /// </summary>
    public class TopScoreListContainer : IOnlineSyncTarget
    {
        readonly List<TopScoreEntry>[] lists;
        readonly int maxEntries;

        /// <summary>
        /// Entries read from peers during a synchronization, merged by endSynchronization.
        /// </summary>
        readonly List<KeyValuePair<int, TopScoreEntry>> received = new List<KeyValuePair<int, TopScoreEntry>>();

        /// <summary>
        /// Entries to send, taken by prepareForSending, and the next one to write.
        /// </summary>
        List<KeyValuePair<int, TopScoreEntry>> sending = new List<KeyValuePair<int, TopScoreEntry>>();
        int nextToSend;

        public TopScoreListContainer(int listCount, int maxEntries)
        {
            this.maxEntries = maxEntries;
            lists = new List<TopScoreEntry>[listCount];
            for (int a = 0; a < listCount; a++)
                lists[a] = new List<TopScoreEntry>();
        }

        /// <summary>
        /// Reads lists written by save.
        /// </summary>
        public TopScoreListContainer(BinaryReader reader)
            : this(reader.ReadInt32(), reader.ReadInt32())
        {
            for (int a = 0; a < lists.Length; a++)
            {
                int count = reader.ReadInt32();
                for (int b = 0; b < count; b++)
                {
                    string gamertag = reader.ReadString();
                    lists[a].Add(new TopScoreEntry(gamertag, reader.ReadInt32()));
                }
            }
        }

        /// <summary>
        /// Layout: list count, maxEntries, then for each list its entry count and each entry's
        /// gamertag and score, best first.
        /// </summary>
        public void save(BinaryWriter writer)
        {
            writer.Write(lists.Length);
            writer.Write(maxEntries);
            foreach (List<TopScoreEntry> list in lists)
            {
                writer.Write(list.Count);
                foreach (TopScoreEntry entry in list)
                {
                    writer.Write(entry.Gamertag);
                    writer.Write(entry.Score);
                }
            }
        }

        /// <summary>
        /// Puts a score into a list. A gamer already listed keeps the better of the two scores; a
        /// tie goes below the entries already there; entries past maxEntries drop off the end.
        /// The sync manager would share new entries with peers; with none it is not used.
        /// </summary>
        public void addEntry(int list, TopScoreEntry entry, OnlineDataSyncManager syncManager)
        {
            List<TopScoreEntry> scores = lists[list];
            int old = IndexOf(scores, entry.Gamertag);
            if (old >= 0)
            {
                if (scores[old].Score >= entry.Score)
                    return;
                scores.RemoveAt(old);
            }

            int place = 0;
            while (place < scores.Count && scores[place].Score >= entry.Score)
                place++;

            scores.Insert(place, new TopScoreEntry(entry.Gamertag, entry.Score));
            if (scores.Count > maxEntries)
                scores.RemoveRange(maxEntries, scores.Count - maxEntries);
        }

        /// <summary>
        /// Fills entries with page number page (0-based, entries.Length per page) of the list.
        /// </summary>
        public void fillPageFromFullList(int list, int page, TopScoreEntry[] entries)
        {
            FillPage(lists[list], page, entries);
        }

        /// <summary>
        /// Fills entries with the page of the list that holds gamertag's entry, or the first page
        /// when the gamertag is not listed.
        /// </summary>
        public void fillPageThatContainsGamertagFromFullList(int list, TopScoreEntry[] entries, string gamertag)
        {
            int index = IndexOf(lists[list], gamertag);
            int page = (index < 0 || entries.Length == 0) ? 0 : index / entries.Length;
            FillPage(lists[list], page, entries);
        }

        /// <summary>
        /// Like fillPageFromFullList, but over only the entries of gamer and gamer's friends, ranked
        /// among themselves.
        /// </summary>
        public void fillPageFromFilteredList(int list, int page, TopScoreEntry[] entries, SignedInGamer gamer)
        {
            List<TopScoreEntry> filtered = new List<TopScoreEntry>();
            foreach (TopScoreEntry entry in lists[list])
            {
                if (SameGamertag(entry.Gamertag, gamer.Gamertag))
                    filtered.Add(entry);
                else
                    foreach (string friend in gamer.FriendGamertags)
                        if (SameGamertag(entry.Gamertag, friend))
                        {
                            filtered.Add(entry);
                            break;
                        }
            }
            FillPage(filtered, page, entries);
        }

        public bool containsEntryForGamertag(int list, string gamertag)
        {
            return IndexOf(lists[list], gamertag) >= 0;
        }

        /// <summary>
        /// Forgets anything read in an earlier synchronization.
        /// </summary>
        public void startSynchronization()
        {
            received.Clear();
        }

        /// <summary>
        /// Merges the entries read since startSynchronization into the lists.
        /// </summary>
        public void endSynchronization()
        {
            foreach (KeyValuePair<int, TopScoreEntry> pair in received)
                addEntry(pair.Key, pair.Value, null);
            received.Clear();
        }

        /// <summary>
        /// Takes a snapshot of every entry of every list to send, one per transfer record.
        /// </summary>
        public void prepareForSending()
        {
            sending = new List<KeyValuePair<int, TopScoreEntry>>();
            for (int a = 0; a < lists.Length; a++)
                foreach (TopScoreEntry entry in lists[a])
                    sending.Add(new KeyValuePair<int, TopScoreEntry>(a, entry));
            nextToSend = 0;
        }

        /// <summary>
        /// Writes the next entry of the snapshot (list index, score, gamertag), going round to the
        /// first again after the last. False when there is nothing to send.
        /// </summary>
        public bool writeTransferRecord(PacketWriter writer)
        {
            if (sending.Count == 0)
                return false;

            KeyValuePair<int, TopScoreEntry> pair = sending[nextToSend];
            nextToSend = (nextToSend + 1) % sending.Count;

            writer.Write(pair.Key);
            writer.Write(pair.Value.Score);
            writer.Write(pair.Value.Gamertag);
            return true;
        }

        /// <summary>
        /// Reads one record written by writeTransferRecord and keeps it for endSynchronization.
        /// False when the record is cut short or names no list of this container or no gamertag.
        /// </summary>
        public bool readTransferRecord(PacketReader reader)
        {
            int list, score;
            string gamertag;
            try
            {
                list = reader.ReadInt32();
                score = reader.ReadInt32();
                gamertag = reader.ReadString();
            }
            catch (EndOfStreamException)
            {
                return false;
            }

            if (list < 0 || list >= lists.Length || string.IsNullOrEmpty(gamertag))
                return false;

            received.Add(new KeyValuePair<int, TopScoreEntry>(list, new TopScoreEntry(gamertag, score)));
            return true;
        }

        /// <summary>
        /// Copies page number page of source into entries, setting each copy's 1-based rank, and
        /// nulls the slots past the end of source.
        /// </summary>
        static void FillPage(List<TopScoreEntry> source, int page, TopScoreEntry[] entries)
        {
            int first = page * entries.Length;
            for (int a = 0; a < entries.Length; a++)
            {
                int index = first + a;
                if (index >= 0 && index < source.Count)
                {
                    entries[a] = new TopScoreEntry(source[index].Gamertag, source[index].Score);
                    entries[a].RankAtLastPageFill = index + 1;
                }
                else
                    entries[a] = null;
            }
        }

        static int IndexOf(List<TopScoreEntry> scores, string gamertag)
        {
            for (int a = 0; a < scores.Count; a++)
                if (SameGamertag(scores[a].Gamertag, gamertag))
                    return a;
            return -1;
        }

        static bool SameGamertag(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Stand-in for the component that keeps a sync target in step with LIVE peers. There are no
    /// LIVE peers, so a started sync transfers nothing, and stopping finishes at once.
    /// </summary>
    public class OnlineDataSyncManager : GameComponent
    {
        SignedInGamer gamer;
        IOnlineSyncTarget target;

        /// <summary>
        /// gameVersion would keep peers of other versions apart; with no peers it is not used.
        /// </summary>
        public OnlineDataSyncManager(int gameVersion, Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Starts keeping target in step for gamer, ending any sync already running.
        /// </summary>
        public void start(SignedInGamer gamer, IOnlineSyncTarget target)
        {
            stop(null, false);
            this.gamer = gamer;
            this.target = target;
        }

        /// <summary>
        /// Ends any sync, then calls afterStop if it is not null. exiting is true when the game
        /// quits afterwards; with no peers to leave, both ways stop at once.
        /// </summary>
        public void stop(AfterStopDelegate afterStop, bool exiting)
        {
            gamer = null;
            target = null;

            if (afterStop != null)
                afterStop();
        }

        /// <summary>
        /// True while a stop is under way. stop finishes before it returns, so this is always false.
        /// </summary>
        public bool isStopping()
        {
            return false;
        }
    }
}
