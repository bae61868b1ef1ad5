/*
 * Power-up rings placed at a note spot on a path. Each subclass fixes its ring type, marks itself
 * non-enemy and defines Activate to apply its effect through the game engine. Draw fetches the
 * texture for the ring's type from the manager.
 */
using System;
using ValviVan.GameScreens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace ValviVan.Engine
{
	abstract class PowerRing
	{
		public PowerRingType thisType;
        public bool isEnemy { get; private set; }
		public NoteSpot location;
		public Direction path;
		public abstract void Activate();
        public PowerRingManager managerReference;
        public GameEngine engineReference;

        public PowerRing(PowerRingManager manager, GameEngine engine, PowerRingType type, bool isEnemy) {
            this.isEnemy = isEnemy;
            thisType = type;
            managerReference = manager;
            engineReference = engine;
        }

        /// <summary>
        /// The origin is half the texture's width and height, using integer division, so position
        /// marks the ring's centre; layer depth is 1.
        /// </summary>
        public virtual void Draw(SpriteBatch batch, Vector2 position) {
            batch.Draw(managerReference.GetGraphic(thisType), position, null, Color.White, 0, new Vector2(managerReference.GetGraphic(thisType).Width / 2, managerReference.GetGraphic(thisType).Height / 2), 1f, SpriteEffects.None, 1);
        }
	}
	class PointBonusRing : PowerRing 
	{
        public PointBonusRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.POINTBONUS, false)
        {
            
        }

		public override void Activate()
		{
			// Adds 5 through Score before the bonus call, the same base amount MultiplierRing
			// gives.
			engineReference.Score(5);
            engineReference.Score(PowerRingManager.POINTBONUS);
		}
	}
	class MultiplierRing : PowerRing 
	{
        public MultiplierRing(PowerRingManager manager, GameEngine engine)
            : base(manager, engine, PowerRingType.MULTIPLIER, false)
        {
		}

		override public void Activate()
		{
			engineReference.Score(5);
            // This TimeSpan constructor takes the persistence constant as milliseconds.
            engineReference.Multiplier(PowerRingManager.MULTIPLIER, new TimeSpan(0, 0, 0, 0, PowerRingManager.MULTIPLIER_PERSISTENCE));
		}
	}
}
