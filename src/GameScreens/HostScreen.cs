using Microsoft.Xna.Framework.Net;
using Game = Microsoft.Xna.Framework.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace ValviVan.GameScreens
{
    class HostScreen : GameScreen
    {

        NetworkSession session;

        public HostScreen()
        {
            RestartSession();
        }
        public void RestartSession()
        {
            // Allows 1 local gamer and up to 31 total. Host migration is off, so the session ends
            // if this host leaves.
            session = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 31);
            session.AllowHostMigration = false;
            session.AllowJoinInProgress = true;


        }
        public void RecieveTransmission(LocalNetworkGamer gamer)
        {
            if (gamer.IsDataAvailable)
            {

            }

        }
        public override void HandleInput(InputState input)
        {
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Pumped every frame, so joins and the gamer list stay current.
            session.Update();
        }
        /// <summary>
        /// Lists every gamer in the session at 20-pixel steps, starting at y = 120.
        /// </summary>
        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            batch.DrawString(Global.gameProperties.debugFont, "Music Island Highscores Host", new Vector2(100, 100), Color.White);
            int i = 120;
            foreach (NetworkGamer gamer in session.AllGamers)
            { 
                batch.DrawString(Global.gameProperties.debugFont, gamer.Gamertag, new Vector2(150, i), Color.White);
                i+=20;
            }
        }
    }
}
