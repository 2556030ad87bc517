/*
 * Shows the confirmation after coins are bought. Enable puts the amount into its text and plays a
 * sound, and Remove fades it out and destroys it one second later.
 */
using System.Collections;
using UnityEngine;

public class BoughtCoinsAnimation : SweetMonoBehaviour
{
    public TextMesh textMesh;
    public Animator animator;

    public void Enable(int coins)
    {
        // The text needs at least one '%'. With 500 coins, "Got % coins" becomes "Got 500 coins".
        var split = textMesh.text.Split('%');
        textMesh.text = split[0]+coins+split[1];
        AudioManager.Instance.PlaySound("Stop spinner");
    }

    public void Remove()
    {
        animator.SetTrigger("FadeOut");
        // Colliders are switched off so the fading object can't be tapped again during the
        // one-second wait.
        foreach(var col in GetComponentsInChildren<Collider>()) {
            col.enabled = false;
        }
        StartCoroutine(RemoveDelayed());
    }

    IEnumerator RemoveDelayed() 
    {
        yield return new WaitForSeconds(1);
        if(gameObject) Destroy(gameObject);
    }
}
