using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace ValviVan.GameScreens
{
    /// <summary>
    /// Shows the four credit blocks in an order shuffled once, when the screen is constructed.
    /// </summary>
    class CreditsScreen : GameScreen
    {
        SpriteSheet menuSheet;
        Sprite menu;

        int brianPosition = 0;
        int justinPosition = 0;
        int bryanPosition = 0;
        int jacobPosition = 0; 
        int currentPostion;
        Random rand = Global.gameProperties.random;

        int startingPostion = 150;
        int spaceConnected = 75;
        int spaceNames = 125;
        static Vector2 offset = new Vector2(300,0);


        public CreditsScreen()
        {
            shuffleNames(); 
        }

        public override void LoadContent()
        {
            //Main menu background graphic.
            menuSheet = Global.gameProperties.content.Load<SpriteSheet>("Menu/menu_frames");
            menu = new Sprite(menuSheet);
            menu.PlayAnimation("play");
            menu.Loop();
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsMenuSelect(ControllingPlayer) || input.IsMenuCancel(ControllingPlayer))
            {
                ExitScreen();
            }
        }


        /// <summary>
        /// Assigns four distinct positions from 1 to 4 by rejection sampling, and the loop ends
        /// once the last one is placed. This relies on every field starting at 0, so calling it a
        /// second time returns at once.
        /// </summary>
        public void shuffleNames()
        {
            while (jacobPosition == 0)
            {
                int pick = rand.Next(4)+1;
                if (brianPosition == 0)
                {
                    brianPosition = pick;
                }
                else if (justinPosition == 0)
                {
                    if (pick != brianPosition)
                    {
                        justinPosition = pick;
                    }
                }
                else if (bryanPosition == 0)
                {
                    if (pick != brianPosition)
                    {
                        if (pick != justinPosition)
                        {
                            bryanPosition = pick;
                        }
                    }
                }
                else
                {
                    if (pick != brianPosition)
                    {
                        if (pick != justinPosition)
                        {
                            if (pick != bryanPosition)
                            {
                                jacobPosition = pick;
                            }
                        }
                    }

                }
            }
        }

        public bool positionNotUsed(int position)
        {
            if (position == brianPosition)
            {
                return false;
            }
            else if (position == justinPosition)
            {
                return false;
            }
            else if (position == bryanPosition)
            {
                return false;
            }
            else if (position == jacobPosition)
            {
                return false;
            }
            return true;
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            menu.Draw(batch, Color.White, 0.0f, Vector2.Zero, 1.0f);
            // Each block is 200 px tall (75 for the title to the name, plus 125 to the next
            // block). For example, position 3 puts the title at y = 550 and the name at y = 625,
            // before offset shifts x by 300.
            currentPostion = (spaceConnected + spaceNames)*(justinPosition-1) + startingPostion;
            Global.gameProperties.gameFont.DrawString(batch, "PRODUCTION", new Vector2(Global.gameProperties.virtualWidth / 2, currentPostion)+offset, 0.9f, BitmapFont.Justification.CENTER, Color.White);            
            currentPostion += spaceConnected;
			Global.gameProperties.gameFont.DrawString(batch, "ALEX REED", new Vector2(Global.gameProperties.virtualWidth / 2, currentPostion)+offset, 0.9f, BitmapFont.Justification.CENTER, Color.White);
            currentPostion = (spaceConnected + spaceNames) * (brianPosition-1)+startingPostion;
			Global.gameProperties.gameFont.DrawString(batch, "PROGRAMMING", new Vector2(Global.gameProperties.virtualWidth / 2, currentPostion)+offset, 0.9f, BitmapFont.Justification.CENTER, Color.White);
            currentPostion += spaceConnected;
			Global.gameProperties.gameFont.DrawString(batch, "SAM CARTER", new Vector2(Global.gameProperties.virtualWidth / 2, currentPostion)+offset, 0.9f, BitmapFont.Justification.CENTER, Color.White);
            currentPostion = (spaceConnected + spaceNames) * (jacobPosition-1)+startingPostion;
			Global.gameProperties.gameFont.DrawString(batch, "DESIGN / ART", new Vector2(Global.gameProperties.virtualWidth / 2, currentPostion)+offset, 0.9f, BitmapFont.Justification.CENTER, Color.White);
            currentPostion += spaceConnected;
            Global.gameProperties.gameFont.DrawString(batch, "CHRIS MORGAN", new Vector2(Global.gameProperties.virtualWidth / 2, currentPostion)+offset, 0.9f, BitmapFont.Justification.CENTER, Color.White);
            currentPostion = (spaceConnected + spaceNames) * (bryanPosition-1)+startingPostion;
            Global.gameProperties.gameFont.DrawString(batch, "SOUND", new Vector2(Global.gameProperties.virtualWidth / 2, currentPostion)+offset, 0.9f, BitmapFont.Justification.CENTER, Color.White);
            currentPostion += spaceConnected;
            Global.gameProperties.gameFont.DrawString(batch, "DANA PRICE", new Vector2(Global.gameProperties.virtualWidth / 2, currentPostion)+offset, 0.9f, BitmapFont.Justification.CENTER, Color.White);
            String BackControl = '`' + " BACK";
            Global.gameProperties.gameFont.DrawString(batch, BackControl, new Vector2(Global.gameProperties.virtualWidth - 90, Global.gameProperties.virtualHeight - 20 - Global.gameProperties.gameFont.Height), 0.8f, BitmapFont.Justification.RIGHT, Color.White);
            currentPostion = 0;
        }
    }
}
