/*
 * Wipes all PlayerPrefs data once a guest creates an account, but carries over several groups of
 * values: sound and music settings, the Facebook flag, invite, tutorial and gift state, and the
 * retention dates and counters used by MetricsManager. Each kept value is read before the wipe and
 * written back after it.
 */
using UnityEngine;

public class LocalStorageManager
{
    // method for clearing all local guest data(preset saved levels, lives etc) that should be cleared after account creation
    public static void ClearAllLocalData ()
    {
        string lastTimeInvitePrompt = UserPrefs.GetString ("LastTimeInvitePrompt", "first");
        int flowerDustTutorialPlayed = UserPrefs.GetInt ("FlowerDustTutorial", 0);
        string nextSquirrlyGiftTime = UserPrefs.GetString ("NextSquirrlyGiftTime", string.Empty);
        int musicOn = UserPrefs.GetInt ("MusicOn", 1);
        int soundOn = UserPrefs.GetInt ("SoundOn", 1);
        int fbConnected = UserPrefs.GetInt ("fbConnected", 0);

        //social data and retention data
        string firstDatePlayed = UserPrefs.GetString ("firstDatePlayed", string.Empty);
        // A key that is missing is written back with the default given here, so lastDatePlayed
        // becomes today's short date and daysPlayed becomes 1.
        string lastDatePlayed = UserPrefs.GetString ("lastDatePlayed", System.DateTime.Now.ToShortDateString ());
        int daysPlayed = UserPrefs.GetInt ("daysPlayed", 1);
        int weeksPlayed = UserPrefs.GetInt ("weeksPlayed", 1);

        // Every kept value has to be read before this call. The lives keys CurrentLives, MaxLives
        // and NextLifeAt are not among those restored.
        PlayerPrefs.DeleteAll (); // Delete all data

        // Set settings / state data
        UserPrefs.SetString ("firstDatePlayed", firstDatePlayed);
        UserPrefs.SetString ("lastDatePlayed", lastDatePlayed);
        UserPrefs.SetInt ("daysPlayed", daysPlayed);
        UserPrefs.SetInt ("weeksPlayed", weeksPlayed);
        UserPrefs.SetInt ("fbConnected", fbConnected);
        UserPrefs.SetInt ("MusicOn", musicOn);
        UserPrefs.SetInt ("SoundOn", soundOn);
        UserPrefs.SetString ("LastTimeInvitePrompt", lastTimeInvitePrompt);
        UserPrefs.SetInt ("FlowerDustTutorial", flowerDustTutorialPlayed);
        UserPrefs.SetString ("NextSquirrlyGiftTime", nextSquirrlyGiftTime);


    }
}
