// Stands in for Microsoft.Xna.Framework.GamerServices (XNA 4.0's Xbox LIVE sign-in, Guide and
// marketplace), which MonoGame does not have. A plain local stand-in: one local profile named
// after the OS user on PlayerIndex.One, never signed in to LIVE; the game always runs as a trial
// (Guide.SimulateTrialMode); the Guide never shows and completes nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The component XNA needed registered before Guide and gamer calls; here it does nothing.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    /// <summary>
    /// Thrown by XNA when a gamer lacks a privilege; the stand-in never throws it.
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
    }

    /// <summary>
    /// Thrown by XNA when the Guide is already showing; the stand-in never throws it.
    /// </summary>
    public class GuideAlreadyVisibleException : Exception
    {
    }

    /// <summary>
    /// Icon of a Guide message box.
    /// </summary>
    public enum MessageBoxIcon
    {
        Alert,
    }

    /// <summary>
    /// The system overlay. It is never shown: message boxes close at once with no button chosen,
    /// the marketplace completes no purchase and sign-in does nothing.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// What IsTrialMode answers. Starts true (trial, unpaid); only a test may set it. No game,
        /// start-up or settings code sets it.
        /// </summary>
        public static bool SimulateTrialMode = true;

        /// <summary>
        /// Whether the game runs as a trial; see SimulateTrialMode.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// The Guide is never visible.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// There is no marketplace: returns without a purchase, so IsTrialMode does not change.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Shows nothing; the box counts as closed at once with no button chosen, and callback is
        /// called before this returns.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            IAsyncResult result = new CompletedAsyncResult(null, state);
            if (callback != null)
                callback(result);
            return result;
        }

        /// <summary>
        /// Index of the button chosen, always null (none).
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)CompletedAsyncResult.End(result);
        }

        /// <summary>
        /// There is no LIVE to sign in to: does nothing.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }
    }

    /// <summary>
    /// Someone with a gamertag.
    /// </summary>
    public abstract class Gamer
    {
        static SignedInGamerCollection signedInGamers;

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }

        /// <summary>
        /// The local profiles: one, on PlayerIndex.One, named after the OS user.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get
            {
                if (signedInGamers == null)
                    signedInGamers = new SignedInGamerCollection(new SignedInGamer(Environment.UserName, PlayerIndex.One));
                return signedInGamers;
            }
        }
    }

    /// <summary>
    /// A local profile. Never signed in to LIVE, so it has no online privileges and no friends.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
            FriendGamertags = new ReadOnlyCollection<string>(new List<string>());
        }

        /// <summary>
        /// The controller slot the profile is signed in on.
        /// </summary>
        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>
        /// Always false: there is no LIVE.
        /// </summary>
        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public GamerPrivileges Privileges { get; private set; }

        /// <summary>
        /// Gamertags of this gamer's friends (a LIVE friends list, so empty here). The friends
        /// filter of the high-score lists reads it.
        /// </summary>
        public ReadOnlyCollection<string> FriendGamertags { get; private set; }
    }

    /// <summary>
    /// What a gamer may do. A local profile may not use online sessions.
    /// </summary>
    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowOnlineSessions
        {
            get { return false; }
        }
    }

    /// <summary>
    /// The signed-in local gamers, by controller slot or by position.
    /// </summary>
    public sealed class SignedInGamerCollection
    {
        readonly List<SignedInGamer> gamers;

        internal SignedInGamerCollection(params SignedInGamer[] gamers)
        {
            this.gamers = new List<SignedInGamer>(gamers);
        }

        /// <summary>
        /// The gamer signed in on that controller, or null if none is.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in gamers)
                    if (gamer.PlayerIndex == index)
                        return gamer;
                return null;
            }
        }

        /// <summary>
        /// The gamer at a position from 0 to Count - 1.
        /// </summary>
        public SignedInGamer this[int index]
        {
            get { return gamers[index]; }
        }

        public int Count
        {
            get { return gamers.Count; }
        }
    }
}
