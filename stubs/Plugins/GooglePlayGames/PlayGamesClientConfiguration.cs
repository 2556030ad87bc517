// Replaces Google Play Games' PlayGamesClientConfiguration and its Builder.
namespace GooglePlayGames.BasicApi
{
    /// <summary>The client settings; the stand-in has none.</summary>
    public class PlayGamesClientConfiguration
    {
        /// <summary>Builds the settings.</summary>
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
