using System;
using ValviVan.GameScreens;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace ValviVan.Engine
{
    /// <summary>
    /// The root enemy type. Subtypes: FireEnemy, WaterEnemy, EarthEnemy.
    /// </summary>
    abstract class Enemy
    {
        public EnemyType thisType;                      //Every subclass saved as type
        public EnemyManager managerReference;           //Will be needed sometimes
        public GameEngine engineReference;              //For normal gameplay events
        public Sprite sprite;                           //Sprite
        public Texture2D colorblind;                    //Overlay shown in colorblind mode
        public bool isChild;                            //For healing purposes and spell casting
        public bool kill;                               //Dead or no consequence? (Child types)
        public bool moved;                              //The enemy moved or not?
        protected bool mistake = false;                 //If the enemy created a child
        public bool frozen { get; private set;}         //Stop producing children
        public void Freeze()
        {
            frozen = true;
        }
        public void Unfreeze()
        {
            frozen = false;
        }
        public float scale = 1f;                        //Scale of graphic
        public int noteValue;                           //Note (4th, 8th) of this enemy
        public Vector2 offset;                          //offset drawn graphic

        public Enemy(EnemyManager manager, GameEngine engine, EnemyType type, TimeSignature signature, bool isChild)
        {
            this.managerReference = manager;
            this.engineReference = engine;
            this.thisType = type;
            this.isChild = isChild;
            // Children start marked as a mistake and frozen, so they can never produce further
            // children.
            this.mistake = isChild;
            this.frozen = isChild;
            this.noteValue = signature.noteValue;
        }

        public abstract void HitBy(Element element);

        public virtual void Move(NoteSpot newLocation)
        {
            // Moving clears the mistake marker, so it shows only until the next step.
            mistake = false;
        }

        public virtual void Kill()
        {
        }

        public void Draw(SpriteBatch batch, Vector2 position, Direction direction)
        {
            float rotation = 0f;
            SpriteEffects spriteEffects = SpriteEffects.None;
            Vector2 origin = new Vector2(sprite.Width / 2, sprite.Height / 2);
            //Rotate earth enemies along their path
            if (this is EarthEnemy)
                rotation = (int)direction * (float)Math.PI / 4 + (float)Math.PI;
            // Directions 4 and above are flipped vertically so the sprite is not drawn upside
            // down.
            if (this is WaterEnemy && (int)direction >= 4)
                spriteEffects = SpriteEffects.FlipVertically;

            sprite.Draw(batch, position + offset, Color.White, rotation, origin, scale, spriteEffects);
            if (Config.colorBlind && colorblind != null)
            {
                batch.Draw(colorblind, position + offset, null, Color.White, 0f,
                    new Vector2(colorblind.Width / 2, colorblind.Height / 2),
                    .8f, SpriteEffects.None, 0f);
            }
            // The marker is drawn last so it lies over both the sprite and the colorblind overlay.
            if (mistake)
            {
                batch.Draw(EnemyManager.messUp, position + offset, null, Color.White, 0f,
                    new Vector2(EnemyManager.messUp.Width / 2, EnemyManager.messUp.Height / 2), 
                    .8f, SpriteEffects.None, 0f);
            }
        }
    }
}
