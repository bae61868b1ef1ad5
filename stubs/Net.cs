// Stands in for Microsoft.Xna.Framework.Net (XNA 4.0's Xbox LIVE networking), which MonoGame does
// not have. A plain local stand-in: a session holds only the signed-in local gamers, no data ever
// arrives, and packets are plain binary writers and readers over a stream.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Writes one packet's data (a BinaryWriter over the given stream).
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter(Stream output)
            : base(output)
        {
        }
    }

    /// <summary>
    /// Reads one packet's data (a BinaryReader over the given stream).
    /// </summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader(Stream input)
            : base(input)
        {
        }
    }

    /// <summary>
    /// Kind of session to create.
    /// </summary>
    public enum NetworkSessionType
    {
        PlayerMatch,
    }

    /// <summary>
    /// A gamer in a network session.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    /// <summary>
    /// A session gamer playing on this machine.
    /// </summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(string gamertag)
            : base(gamertag)
        {
        }

        /// <summary>
        /// Always false: there are no remote peers to send anything.
        /// </summary>
        public bool IsDataAvailable
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A session that nobody else can join: it holds the signed-in local gamers only.
    /// </summary>
    public sealed class NetworkSession
    {
        NetworkSession(List<NetworkGamer> gamers)
        {
            AllGamers = new ReadOnlyCollection<NetworkGamer>(gamers);
        }

        /// <summary>
        /// Creates a local session with up to maxLocalGamers of the signed-in gamers. maxGamers
        /// would cap remote joiners, of which there are none.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            List<NetworkGamer> gamers = new List<NetworkGamer>();
            for (int a = 0; a < Gamer.SignedInGamers.Count && gamers.Count < maxLocalGamers; a++)
                gamers.Add(new LocalNetworkGamer(Gamer.SignedInGamers[a].Gamertag));
            return new NetworkSession(gamers);
        }

        /// <summary>
        /// Everyone in the session.
        /// </summary>
        public ReadOnlyCollection<NetworkGamer> AllGamers { get; private set; }

        public bool AllowHostMigration { get; set; }

        public bool AllowJoinInProgress { get; set; }

        /// <summary>
        /// Pumps the session once a frame. Nobody else can join and no data arrives, so there is
        /// nothing to take in.
        /// </summary>
        public void Update()
        {
        }
    }
}
