/*
 * Checks that switching music and sound off in the world map's settings menu stops the music loop
 * and mutes audio. After a restart from the same data path, both buttons are checked and the
 * stored settings apply; turning music back on resumes the loop.
 */
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class SettingsTests
    {
        [Fact]
        public void MusicAndSoundSwitchedOffStayOffAfterARestart()
        {
            GameHost.SignIn();
            WorldScene.Load();
            SettingsMenu settings = Object.FindObjectOfType<SettingsMenu>();
            Assert.True(MusicManager.Instance.worldMusicLoop.isPlaying);
            // A checked button means off: this one is unchecked while music plays and checked
            // after the restart while muted.
            Assert.False(settings.musicButton.isChecked);

            settings.musicButton.gameObject.SendMessage("OnClick");
            settings.soundButton.gameObject.SendMessage("OnClick");

            Assert.False(MusicManager.Instance.worldMusicLoop.isPlaying);
            Assert.True(MusicManager.Instance.music.mute);
            Assert.True(AudioManager.IsMuted);
            Assert.True(settings.musicButton.transform.Find("OffIcon_GUI").gameObject.activeSelf);

            // AudioManager.IsMuted is static, so the finally clears it whatever the outcome,
            // leaving later tests unmuted.
            try
            {
                // A new process starts unmuted; what it applies comes from the stored settings.
                AudioManager.IsMuted = false;
                AdventureFrameworkGrandWizard wizard = GameHost.Start(Application.persistentDataPath);
                Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && !LevelService.Loading));
                WorldScene.Load();
                settings = Object.FindObjectOfType<SettingsMenu>();

                Assert.True(settings.musicButton.isChecked);
                Assert.True(settings.soundButton.isChecked);
                Assert.False(MusicManager.Instance.worldMusicLoop.isPlaying);
                // After the restart the loop itself is stopped and muted; the next click must
                // unmute it and start it again.
                Assert.True(MusicManager.Instance.worldMusicLoop.mute);
                Assert.True(AudioManager.IsMuted);

                settings.musicButton.gameObject.SendMessage("OnClick");
                Assert.True(MusicManager.Instance.worldMusicLoop.isPlaying);
                Assert.False(MusicManager.Instance.worldMusicLoop.mute);
            }
            finally
            {
                AudioManager.IsMuted = false;
            }
        }
    }
}
