/*
 * Shows up to three friends standing on a level. OpenLevel reads the friends grouped under the
 * level's key in FacebookWrapper.FriendsOnLevelPositions and fills the middle, top and bottom
 * slots in that order, setting each avatar, name and picture. The avatar, image and name fields
 * are looked up from a container's children when OpenLevel fills it. Update then plays a random
 * idle, excited or sad animation on an active slot every five seconds, each one started through
 * the short PlayDelayedAnimation coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendsOnLevel : SweetMonoBehaviour
{
    /// <summary>
    /// Assigned by OpenLevel when it fills the matching slot; null until then.
    /// </summary>
    private Avatar TopAvatar;
    private Avatar MiddleAvatar;
    private Avatar BottomAvatar;

    private TextMesh TopName;
    private TextMesh MiddleName;
    private TextMesh BottomName;

    private FriendImage TopImage;
    private FriendImage MiddleImage;
    private FriendImage BottomImage;

    /// <summary>
    /// Root objects of the three slots; OpenLevel hides all of them first and reactivates only the
    /// ones it fills.
    /// </summary>
    public GameObject TopContainer;
    public GameObject MiddleContainer;
    public GameObject BottomContainer;
    
    /// <summary>
    /// Slots fill from list positions 0, 1 and 2 into middle, top and bottom. Example: a level with
    /// two friends shows the first in the middle and the second on top with the bottom hidden;
    /// friends after the third are not shown, and a level with no entry leaves all three hidden.
    /// </summary>
    public void OpenLevel(int levelIndex)
    {
        TopContainer.SetActive(false);
        MiddleContainer.SetActive(false);
        BottomContainer.SetActive(false);

        List<UserDetails> friendOnLevelposition;

        if (FacebookWrapper.FriendsOnLevelPositions.TryGetValue(levelIndex, out friendOnLevelposition))
        {
            int friendIndex = 0;
            
            if (friendOnLevelposition.Count > 0 )
            {
                MiddleContainer.SetActive(true);
                // Components are looked up again on each call; the name is null-checked below, but
                // the avatar and image are used as found.
                MiddleAvatar = MiddleContainer.GetComponentInChildren<Avatar>();
                MiddleImage = MiddleContainer.GetComponentInChildren<FriendImage>();
                MiddleName = MiddleContainer.GetComponentInChildren<TextMesh>();
                MiddleAvatar.SetAvatar(
                    friendOnLevelposition[friendIndex].AvatarTexture,
                    friendOnLevelposition[friendIndex].AvatarHead,
                    friendOnLevelposition[friendIndex].AvatarBody,
                    friendOnLevelposition[friendIndex].AvatarExtra);

                if (MiddleName != null)
                    MiddleName.text = friendOnLevelposition[friendIndex].Name;


                MiddleImage.SetImage(friendOnLevelposition[friendIndex].FacebookId, false, null);
                StartCoroutine(PlayDelayedAnimation(MiddleAvatar,  "IdleLoop"));
            }

            friendIndex = 1;
            if (friendOnLevelposition.Count > friendIndex)
            {
                TopContainer.SetActive(true);
                TopAvatar = TopContainer.GetComponentInChildren<Avatar>();
                TopImage = TopContainer.GetComponentInChildren<FriendImage>();
                TopName = TopContainer.GetComponentInChildren<TextMesh>();
                TopAvatar.SetAvatar(
                    friendOnLevelposition[friendIndex].AvatarTexture,
                    friendOnLevelposition[friendIndex].AvatarHead,
                    friendOnLevelposition[friendIndex].AvatarBody,
                    friendOnLevelposition[friendIndex].AvatarExtra);

                if (TopName != null)
                    TopName.text = friendOnLevelposition[friendIndex].Name;


                TopImage.SetImage(friendOnLevelposition[friendIndex].FacebookId, false, null);
                StartCoroutine(PlayDelayedAnimation(TopAvatar,  "IdleLoop"));
            }

            friendIndex = 2;
            if (friendOnLevelposition.Count > friendIndex)
            {
                BottomContainer.SetActive(true);
                BottomAvatar = BottomContainer.GetComponentInChildren<Avatar>();
                BottomImage = BottomContainer.GetComponentInChildren<FriendImage>();
                BottomName = BottomContainer.GetComponentInChildren<TextMesh>();
                BottomAvatar.SetAvatar(
                    friendOnLevelposition[friendIndex].AvatarTexture,
                    friendOnLevelposition[friendIndex].AvatarHead,
                    friendOnLevelposition[friendIndex].AvatarBody,
                    friendOnLevelposition[friendIndex].AvatarExtra);

                if (BottomName != null)
                    BottomName.text = friendOnLevelposition[friendIndex].Name;


                BottomImage.SetImage(friendOnLevelposition[friendIndex].FacebookId, false, null);
                StartCoroutine(PlayDelayedAnimation(BottomAvatar,  "IdleLoop"));
            }
        }
    }

    /// <summary>
    /// Counts down in seconds; on reaching zero it resets to 5 and one random pick is made.
    /// </summary>
    float waveTimer = 5f;
    void Update()
    {
        
        waveTimer -= Time.deltaTime;
        if (waveTimer <= 0) {
            waveTimer = 5f;
            // Integer Random.Range excludes its upper bound, so the pick is 0 to 7: 0 does
            // nothing, 1 to 3 play Idle2 and 4 to 6 play Excited on the middle, top and bottom
            // slots in turn, and 7 plays Sad on the middle slot only. A pick that lands on an
            // inactive slot does nothing until the next round.
            switch (UnityEngine.Random.Range(0,8))
            {
                case 1:
                    if (MiddleContainer.activeSelf)
                       StartCoroutine(PlayDelayedAnimation(MiddleAvatar, "Idle2"));
                    break;
                case 2:
                    if (TopContainer.activeSelf)
                        StartCoroutine(PlayDelayedAnimation(TopAvatar, "Idle2"));
                    break;
                case 3:
                    if (BottomContainer.activeSelf)
                        StartCoroutine(PlayDelayedAnimation(BottomAvatar, "Idle2"));
                    break;
                case 4:
                    if (MiddleContainer.activeSelf)
                        StartCoroutine(PlayDelayedAnimation(MiddleAvatar, "Excited"));
                    break;
                case 5:
                    if (TopContainer.activeSelf)
                        StartCoroutine(PlayDelayedAnimation(TopAvatar, "Excited"));
                    break;
                case 6:
                    if (BottomContainer.activeSelf)
                        StartCoroutine(PlayDelayedAnimation(BottomAvatar, "Excited"));
                    break;
                case 7:
                    if (MiddleContainer.activeSelf)
                        StartCoroutine(PlayDelayedAnimation(MiddleAvatar, "Sad"));
                    break;
            }
        }
    }

    public IEnumerator PlayDelayedAnimation(Avatar avatarSystem, string animationName)
    {
        // needs a delay because you can't call SetupAnimators from Awake in Unity 4.
        yield return new WaitForSeconds(0.01f);
        // Animators are set up again before every animation, not only once.
        avatarSystem.SetupAnimators();
        avatarSystem.SetAnimation(animationName, false, true);
    }
}
