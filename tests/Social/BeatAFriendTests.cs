/*
 * Checks that a new best score passes a friend and that the result is shown. Two players post
 * scores on level 1, Bea 800 and Al 300, and Bea is added to Al's friend list before the level's
 * friend highscores load. Nemesis.Create is tried with several new scores, and the one that passes
 * Bea is handed to a FriendBeatenPopup built by SocialScene. The test waits for the server log to
 * record the BeatAFriend call, then reads the popup's texts and avatar.
 */
using System.Collections.Generic;
using System.IO;
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.AdventureFramework.Social;
using Assets.Cysavan.Flowerpop.GUI.IngamePopups;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Social
{
    public class BeatAFriendTests
    {
        [Fact]
        public void TheFriendBelowANewBestScoreOnTheLevelsHighscoresIsBeatenAndShownInThePopup()
        {
            // Both players' Facebook names and ids reach the server as a Facebook login sends them.
            AdventureFrameworkGrandWizard friend = SocialScene.NewPlayer();
            long friendId = friend.user.UserId;
            FacebookWrapper.SetFacebookInfo("fb-bea", "Bea");
            // Bea's 800 on level 1; the wait lets the upload finish before the next player signs
            // in.
            LevelService.UpdateLevel(1, 3, 800);
            Assert.True(GameHost.RunUntil(() => !LevelService.IsUploadingLevelScore, 2));
            AdventureFrameworkGrandWizard player = SocialScene.NewPlayer();
            FacebookWrapper.SetFacebookInfo("fb-al", "Al");
            player.user.FacebookId = "fb-al";
            player.user.Name = "Al";
            LevelService.UpdateLevel(1, 1, 300);
            Assert.True(GameHost.RunUntil(() => !LevelService.IsUploadingLevelScore, 2));
            // Bea enters Al's friend list with the pirate body, which the popup's right avatar
            // must show at the end.
            player.Friends.Add(new UserDetails { UserId = friendId, FacebookId = "fb-bea", Name = "Bea", AvatarBody = (int)AvatarOutfit.PIRATE });

            FacebookWrapper.LoadFriendsLevelStats(1);
            Assert.True(GameHost.RunUntil(() => LevelService.GetHighscoresByLevel(1) != null, 2));
            LevelHighscores highscores = LevelService.GetHighscoresByLevel(1);
            // Under the own best, or not past the friend above (the own entry ends the search): nobody.
            Assert.False(Nemesis.Create(250, LevelService.Highscore(1), highscores).DidBeatFriend);
            // With Al's best at 300 and Bea's at 800, 250 stays under 300 and 500 stays under 800,
            // so neither beats her.
            Assert.False(Nemesis.Create(500, LevelService.Highscore(1), highscores).DidBeatFriend);
            // 900 passes Bea's 800, so Al takes rank 1 and Bea drops to 2.
            Nemesis nemesis = Nemesis.Create(900, LevelService.Highscore(1), highscores);
            Assert.True(nemesis.DidBeatFriend);
            Assert.Equal("Bea", nemesis.TheirScore.Username);
            Assert.Equal(800, nemesis.TheirScore.Score);
            Assert.Equal(1, nemesis.YourRank);
            Assert.Equal(2, nemesis.TheirRank);

            // Both players' pictures are on this device already, where the loader keeps them, so none is fetched.
            string pictures = Application.persistentDataPath + FacebookProfileImageLoader.imageFileLocation;
            Directory.CreateDirectory(pictures);
            File.WriteAllBytes(Path.Combine(pictures, "fb-bea"), new byte[0]);
            File.WriteAllBytes(Path.Combine(pictures, "fb-al"), new byte[0]);

            // As the level complete popup hands it on when it closes.
            FriendBeatenPopup popup = SocialScene.FriendBeatenPopup();
            NGUITools.SetActive(popup.gameObject, true);
            List<string> served = new List<string>();
            // The callback and the polling predicate both touch the list, so each access takes its
            // lock.
            GameHost.Server.Log = line => { lock (served) { served.Add(line); } };
            try
            {
                popup.Open(nemesis);
                // The popup is done once the server logs a 200 reply to the BeatAFriend call for
                // this player's id.
                Assert.True(GameHost.RunUntil(() => { lock (served) { return served.Contains("social/BeatAFriend 200 user " + player.user.UserId); } }, 2));
            }
            finally
            {
                // Cleared in finally so the log stops writing to this list even when the wait
                // fails.
                GameHost.Server.Log = null;
            }
            Assert.Equal("You beat Bea on level 1", popup.transform.Find("InfoText").GetComponent<TextMesh>().text);
            // The loser frame shows Bea's rank 2, and the winner frame shows Al's name and new
            // score.
            Assert.Equal("2", popup.transform.Find("LoserFrame/Rank").GetComponent<TextMesh>().text);
            Assert.Equal("Al", popup.transform.Find("WinnerFrame/Name").GetComponent<TextMesh>().text);
            Assert.Equal("900", popup.transform.Find("WinnerFrame/Score").GetComponent<TextMesh>().text);
            Assert.Equal((int)AvatarOutfit.PIRATE, popup.transform.Find("Avatar_Right/AvatarSystem").GetComponent<Avatar>().SelectedBody);
        }
    }
}
