/*
 * Defines an enemy that takes water, earth or fire at random and changes kind, fire to water to
 * earth to fire, whenever Move takes it to the beat one past the bar's beat count. HitBy decides
 * by currentType and the kind held before the last move. A right element removes it for points; a
 * wrong one either replaces it with three enemies of its current kind on neighbouring paths or
 * freezes it with damage and a score loss.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    class TriangleEnemy : Enemy
    {
        /// <summary>
        /// Kind the enemy counts as now; only WATER, EARTH or FIRE are ever stored here.
        /// </summary>
        public EnemyType currentType;
        /// <summary>
        /// Kind before the most recent Move; equals currentType except right after a changing move.
        /// </summary>
        public EnemyType lastType;

        public TriangleEnemy(EnemyManager manager, GameEngine engine, TimeSignature signature, Direction direction, Boolean isChild) : base(manager, engine, EnemyType.TRIANGLE, signature, isChild)
        {
            sprite = new Sprite(manager.getGraphic(thisType));
            // Next(3) returns 0, 1 or 2, so every case assigns currentType.
            switch (Global.gameProperties.random.Next(3))
            {
                case 0:
                    sprite.SetFrame("isWater", 0);
                    currentType = EnemyType.WATER;
                    break;
                case 1:
                    sprite.SetFrame("isEarth", 0);
                    currentType = EnemyType.EARTH;
                    break;
                case 2:
                    sprite.SetFrame("isFire", 0);
                    currentType = EnemyType.FIRE;
                    break;
            }
            lastType = currentType;

            colorblind = managerReference.getColorblindGraphic(currentType);
        }

        public override void Move(NoteSpot newLocation)
        {
            // Copied first on each move, so the previous kind is remembered for exactly one move.
            lastType = currentType;
            // Example: in 4/4 time the change happens on the move to totalBeat 5; every other beat
            // leaves the kind alone.
            if (newLocation.totalBeat == engineReference.rhythm.timeSignature.beats + 1)
            {
                switch (currentType)
                {
                    case EnemyType.FIRE:
                        currentType = EnemyType.WATER;
                        sprite.PlayAnimation("goWater");
                        break;
                    case EnemyType.WATER:
                        currentType = EnemyType.EARTH;
                        sprite.PlayAnimation("goEarth");
                        break;
                    case EnemyType.EARTH:
                        currentType = EnemyType.FIRE;
                        sprite.PlayAnimation("goFire");
                        break;
                }
                colorblind = managerReference.getColorblindGraphic(currentType);
            }
        }

        public override void HitBy(Element element)
        {

            Direction direction = engineReference.map.GetEnemyDirection(this);
            NoteSpot location = engineReference.map.GetEnemyLocation(this);
            bool hit = false;

            // Branch order picks a single accepted element when the two kinds differ: water wins
            // over fire and fire over earth. Example: just after WATER to EARTH only water hits,
            // and just after EARTH to FIRE only fire hits.
            if (currentType == EnemyType.WATER || lastType == EnemyType.WATER)
            {
                if (element == Element.WATER)
                {
                    hit = true;
                }
            }
            else if (currentType == EnemyType.FIRE || lastType == EnemyType.FIRE)
            {
                if (element == Element.FIRE)
                {
                    hit = true;
                }
            }
            else if (currentType == EnemyType.EARTH || lastType == EnemyType.EARTH)
            {
                if (element == Element.EARTH)
                {
                    hit = true;
                }
            }

            if (hit)
            {
                engineReference.ReportWin();
                managerReference.RemoveEnemy(direction, location.totalBeat);
                if (isChild)
                    engineReference.Score(10);
                else
                    engineReference.Score(50);
            }
            else
            {
                engineReference.ReportFail();
                mistake = true;
                // A frozen enemy, a child, or AllPathsAllowed being false falls to the penalty
                // branch instead of splitting.
                if (engineReference.AllPathsAllowed && !frozen && !isChild)
                {
                    managerReference.RemoveEnemy(direction, location.totalBeat);
                    // Two enum steps is a quarter turn, so the three new enemies sit on both
                    // perpendicular paths and the original one, all at the same beat.
                    managerReference.PutEnemy(currentType, Methods.IsDirection((int)direction + 2), location.totalBeat, true);
                    managerReference.PutEnemy(currentType, direction, location.totalBeat, true);
                    managerReference.PutEnemy(currentType, Methods.IsDirection((int)direction - 2), location.totalBeat, true);
                }
                else
                {
                    engineReference.MissDamage();
                    Freeze();
                    engineReference.Score(-25);
                }
            }
        }
    }
}
