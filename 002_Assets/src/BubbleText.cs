/*
 * Reveals dialogue text in a TextMesh a few characters at a time, wrapping words by measured width
 * and handing off text that does not fit. SetText first waits for HideIterator to shrink the
 * bubble, moves it to the text box's upper left and restores its scale, then appends characters
 * with a short wait after each group of charsPerStep characters. A transparent helper TextMesh,
 * curLineText, builds up the current line word by word so NewLineCheck can test whether the next
 * word still fits the textBox width. When the rendered text grows taller than the box, the rest of
 * the string goes to the popup's YieldForMoreText and the reveal stops; holding Fire1 speeds up
 * the reveal.
 */
using System;
using System.Collections;
using UnityEngine;

public class BubbleText : SweetMonoBehaviour
{
    public TextMesh text;

    public float popupTime = 0.15f;
    
    public float textSpeed = 1f;
    
    /// <summary>
    /// Characters revealed between waits: 1 normally, 3 while Fire1 is held.
    /// </summary>
    private int charsPerStep = 1;

    public float margin = 4f;
    
    private TextMesh curLineText;
    
    /// <summary>
    /// Full uniform scale taken from the starting x scale; Show, ShowIterator and HideIterator all
    /// scale between zero and this value.
    /// </summary>
    private float size;
    
    private float characterSize = 4.9f;
    
    public BoxCollider textBox;
    
    public bool allowNewLines;
    
    public bool instantText;
    
    private float savedTextSpeed;
    
    private void Start()
    {
        if (this.text == null)
        {
            this.text = base.gameObject.GetComponent<TextMesh>();
        }
      
        this.text.characterSize = this.characterSize;
        this.text.text = string.Empty;
        this.size = base.transform.localScale.x;
        this.curLineText = new GameObject("curLineText").AddComponent<TextMesh>();
        this.curLineText.text = string.Empty;
        // Fully transparent, because the helper is used only to measure line width.
        this.curLineText.color = new Color(0f, 0f, 0f, 0f);
        this.SetTextMeshValues(this.curLineText);
    }
    
    private void Update()
    {
        if (Input.GetButtonDown("Fire1"))
        {
            // The speed is saved so release can restore it; the charsPerStep check on release
            // keeps a button-up with no matching press from writing back a stale saved speed.
            this.savedTextSpeed = this.textSpeed;
            this.textSpeed = 1f;
            this.charsPerStep = 3;
        }
        if (Input.GetButtonUp("Fire1") && this.charsPerStep != 1)
        {
            this.textSpeed = this.savedTextSpeed;
            this.charsPerStep = 1;
        }
    }
    
    public IEnumerator SetText(string t, float time, TutorialPopup popup)
    {
        // Waits for the shrink, which also clears the text, before writing new content.
        yield return base.StartCoroutine(this.HideIterator(time));
        this.text.text = string.Empty;
        TextMesh curLine = this.curLineText;
        curLine.text = string.Empty;
        this.UpdatePosition();
        this.Show();
        GameObject childObj = new GameObject();
        TextMesh newChar = childObj.AddComponent<TextMesh>();
        this.SetTextMeshValues(newChar);
        childObj.transform.position = Vector3.zero;
        // Seeds the measuring line with the first word so later width tests include the start of
        // the line.
        curLine.text = t.Split(new char[] {
            " "[0]
        })[0];
        int charsThisStep = 0;
        for (int i = 0; i < t.Length; i++)
        {
            // When newlines are not allowed, each '\n' in the input is dropped.
            if (!this.allowNewLines)
            {
                if (t[i].ToString() == "\n")
                {
                    continue;
                }
            }
            if (!this.instantText)
            {
                charsThisStep++;
                // With charsPerStep 1 the counter reaches 2 on every second character, so the wait
                // comes before characters 1, 3, 5 and so on; with 3 it comes before every fourth
                // character.
                if (charsThisStep > this.charsPerStep)
                {
                    // Waits one frame's duration divided by textSpeed: textSpeed 1 gives about one
                    // frame, 2 about half a frame.
                    yield return new WaitForSeconds(Time.deltaTime / this.textSpeed);
                    charsThisStep = 0;
                }
            }
            // Each space triggers the wrap test, and if the next word would overflow the width, a
            // newline goes right after the space.
            if (t[i].ToString() == " " && this.NewLineCheck(t))
            {
                this.text.text = this.text.text + t[i].ToString() + "\n";
            }
            else
            {
                this.text.text += t[i].ToString();

            }
            // Compares half-heights; once the text is taller than the box, the reveal hands off.
            if (this.text.renderer.bounds.extents.y > this.textBox.bounds.extents.y)
            {
                // Passes the text from index i on, including the character just appended, to the
                // popup and waits for it before ending this reveal.
                yield return base.StartCoroutine(popup.YieldForMoreText(t.Remove(0, i)));
                break;
            }
        }

        UnityEngine.Object.Destroy(childObj);

        yield break;
    }
    
    /// <summary>
    /// Finds the next unshown word by counting the space-separated pieces already displayed,
    /// appends it to the measuring line and checks the width. Returns false when no words remain or
    /// the word fits, adding a space to the line. On overflow the measuring line restarts with only
    /// that word and true tells SetText to break the line.
    /// </summary>
    private bool NewLineCheck(string t)
    {
        string[] words = t.Split(new char[]
		{
			" "[0]
		});
        string[] shownWords = this.text.text.Split(new char[]
		{
			" "[0]
		});
        // Equal counts mean the last word is already being written, so there is nothing left to
        // wrap.
        if (words.Length == shownWords.Length)
        {
            return false;
        }
        string str = words[shownWords.Length];
        this.curLineText.text += str;
        if (this.curLineText.renderer.bounds.size.x > this.textBox.bounds.size.x)
        {
            this.curLineText.text = str;
            return true;
        }
        this.curLineText.text += " ";
        return false;
    }
    
    /// <summary>
    /// Copies the main text's material, font, depth offset, rotation, layer and scale onto another
    /// TextMesh and places it at the origin of the same parent, so its measured size matches what
    /// the bubble draws; this object must have a parent.
    /// </summary>
    private void SetTextMeshValues(TextMesh t)
    {
        t.renderer.material = this.text.renderer.material;
        t.font = this.text.font;
        t.offsetZ = this.text.offsetZ;
        t.characterSize = this.characterSize;
        t.transform.rotation = this.text.transform.rotation;
        t.gameObject.layer = base.transform.parent.gameObject.layer;
        t.transform.parent = base.transform.parent;
        t.transform.localScale = base.transform.localScale;
        t.transform.localPosition = Vector3.zero;
    }
    
    public void Show()
    {
        base.transform.localScale = new Vector3(this.size, this.size, this.size);
    }
    
    /// <summary>
    /// Scales up from zero over time seconds; t can pass 1 on the last frame, but Vector3.Lerp
    /// clamps it.
    /// </summary>
    private IEnumerator ShowIterator(float time)
    {
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / time;
            base.transform.localScale= Vector3.Lerp(Vector3.zero, new Vector3(this.size, this.size, this.size), t);
            yield return null;
        }
        yield break;
    }
    
    public void Hide()
    {
        base.StartCoroutine(this.HideIterator(this.popupTime));
    }
    
    /// <summary>
    /// Shrinks over time seconds and moves the bubble to the box's upper left after each frame,
    /// then sets the scale to exactly zero and clears the text; at 60 fps a popupTime of 0.15 takes
    /// about 9 frames.
    /// </summary>
    private IEnumerator HideIterator(float time)
    {
        float t = 0f;
        while (t < 1f)
        {
            base.transform.localScale = (Vector3.Lerp(new Vector3(this.size, this.size, this.size), Vector3.zero, t));
            t += Time.deltaTime / time;
            yield return null;
            this.UpdatePosition();
        }
        base.transform.localScale =(Vector3.zero);
       
        this.text.text = string.Empty;
        yield break;
    }
    
    public void UpdatePosition()
    {
        base.transform.position = (this.GetUpperLeft());
    }
    
    public Vector3 GetUpperLeft()
    {
        // Starts from the box centre, moves left by the half-width and up by the half-height minus
        // margin along this object's own axes; with extents (10, 5) and margin 4 on unrotated axes
        // the offset is (-10, 1).
        Vector3 offset = base.transform.right * -this.textBox.bounds.extents.x + base.transform.up * (this.textBox.bounds.extents.y - this.margin);
        return this.textBox.bounds.center + offset;
    }
}
