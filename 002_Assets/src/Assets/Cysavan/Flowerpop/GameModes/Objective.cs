/*
 * Abstract base for level goals. Each subclass answers the win, progress, slow-motion and
 * flower-spawn questions and builds the texts shown in popups and on the HUD. Create is the
 * factory that turns a LevelGoals value into the matching subclass.
 */
using System;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GameModes {
    public abstract class Objective {
        public abstract EndBonus EndBonus { get; }

        public abstract IconType ObjectiveIcon { get; }

        public abstract bool IsObjectiveReached { get; }

		public abstract float PercentOfObjectiveReached { get; }

        public abstract bool CheckSlowmoConditions();

        public abstract bool ShouldRunSlowmo(Ball b, IPeg peg);

        public abstract bool CheckWinConditions();

        public abstract bool ShouldSpawnRandomFlowers();

        public abstract void PopulateGameModeUnlockedPopup(TextMesh info, TextMesh description1, TextMesh description2, UISprite icon);

        public abstract string OwlObjectiveText(MapSettings mapSettings);

        public abstract string ProgressCounterText(MapSettings mapSettings);

        public abstract ObjectiveViewSetup ObjectiveViewSetup(MapSettings mapSettings);

        public abstract ObjectiveProgress ObjectiveProgress(MapSettings mapSettings);

        protected Objective() {
        }

        /// <summary>
        /// Returns a new instance on each call. Any LevelGoals value not listed throws an
        /// ArgumentException that names the value.
        /// </summary>
        public static Objective Create(LevelGoals goal) {
            switch(goal) {
                case LevelGoals.ClearBluePegs:
                    return new ClearBluePegsObjective();
                case LevelGoals.CrushStars:
                    return new CrushStarsObjective();
                case LevelGoals.ClearAllPegs:
                    return new ClearAllPegsObjective();
                case LevelGoals.ReachScore:
                    return new ReachScoreObjective();
                case LevelGoals.CollectItems:
                    return new CollectItemObjective();
                default:
                    throw new ArgumentException("Non supported Level Goal:" + goal);
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to give the player hints while idle.
        /// </summary>
        public virtual void Idle(IngameTutorialHelper helper) {
		}

        /// <summary>
        /// Setup hook that does nothing by default.
        /// </summary>
        public virtual void Init() {
        }
    }

	/// <summary>
	/// Two status and text pairs for the level-complete screen. NotApplicable is the first enum
	/// member, so any status a subclass leaves unset defaults to it, as with ReachScoreObjective's
	/// second objective.
	/// </summary>
	public class ObjectiveProgress {
		
		public enum Status : int { NotApplicable, Incomplete, Complete }
		public Status ObjectiveOneStatus;
		public Status ObjectiveTwoStatus;
		public string ObjectiveOneText;
		public string ObjectiveTwoText;
	}
}
