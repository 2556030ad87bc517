/*
 * Decides whether a level score overtook another player on that level's highscore list and holds
 * both ranks for display. Create returns an empty Nemesis, with DidBeatFriend false, when no one
 * was overtaken.
 */
namespace Assets.Cysavan.AdventureFramework
{
    public class Nemesis
    {
        public Nemesis(){}

        public Nemesis(int yourRank, int yourScore, int theirRank, UserLevelScore theirScore, int level)
        {
            this.YourRank = yourRank;
            this.YourScore = yourScore;
            this.TheirRank = theirRank;
            this.TheirScore = theirScore;
            this.Level = level;
        }

        public int YourRank { get; private set; }

        public int YourScore { get; private set; }

        public int TheirRank { get; private set; }

        public UserLevelScore TheirScore { get; private set; }

        public int Level { get; private set; }

        public bool DidBeatFriend { get; private set; }

        /// <summary>
        /// Equal score and highscore still pass the first check. Scores is walked in list order and
        /// the walk stops at the current user's entry, so the first earlier entry below score wins.
        /// Example: entries 500, 300, then you, with score 400, give YourRank 2 and TheirRank 3.
        /// </summary>
        public static Nemesis Create(int score, int highscore, LevelHighscores levelHighscores)
        {
            if (levelHighscores == null || score < highscore)
                return new Nemesis();

            for (int i = 0; i < levelHighscores.Scores.Length; i++)
            {
                if (levelHighscores.Scores[i].FacebookId == AdventureFrameworkGrandWizard.Instance.user.FacebookId)
                    break;

                if (levelHighscores.Scores[i].Score < score)
                    return new Nemesis(i + 1, score, i + 2, levelHighscores.Scores[i], levelHighscores.LevelNumber) { DidBeatFriend = true };
            }

            return new Nemesis();
        }
    }
}
