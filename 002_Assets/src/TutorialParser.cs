/*
 * Turns a tutorial script into an ordered list of TutorialAction items and hands them out one at a
 * time through a cursor. A script comes either as a ready list or from a text resource under
 * Tutorials/. In a resource, bracketed key=value markup becomes a typed action, and plain text
 * between tags becomes a TEXT action. TutorialPopup checks IsFinished before each GetNext and can
 * peek at the next action without consuming it.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * This class reads the tutorials to be shown from the text resources.
 * */
public class TutorialParser
{
    /// <summary>
    /// Index of the next action to hand out; it only grows.
    /// </summary>
    private int currentAction;
    private List<TutorialAction> actions;

    public TutorialParser(List<TutorialAction> actions)
    {
        // Keeps the caller's list itself, so later changes to that list show up here.
        this.actions = actions;
    }

    public TutorialParser(string name)
    {
        this.actions = new List<TutorialAction>();

        TextAsset textAsset = Resources.Load("Tutorials/" + name) as TextAsset;
        if (textAsset == null)
        {
            // A missing resource leaves the list empty, so IsFinished is true from the start.
            return;
        }

        this.parseFile(textAsset.text);
    }

    /// <summary>
    /// Example: "[msg=small]Hello[tap=1]" yields CHATBOX small, TEXT Hello and TAP 1. Characters
    /// are read one by one, and isMarkup tells whether they belong to a tag or to text.
    /// </summary>
    private void parseFile(string script)
    {
        char[] scriptChars = script.ToCharArray();
        bool isMarkup = false;
        string markup = string.Empty;
        string text = string.Empty;

        for (int i = 0; i < scriptChars.Length; ++i)
        {
            char c = scriptChars[i];
            switch (c)
            {
                // Check for markup
                case '[':
                    // Text gathered before the tag is flushed first, so the actions keep the
                    // script's order.
                    this.checkCreateTextAction(text);
                    text = string.Empty;
                    isMarkup = true;
                    markup = string.Empty;
                    break;
                case ']':
                    // Markup must contain '='. Without it, Split returns one part and action[1]
                    // throws. With more than one '=', only the second part is used as data.
                    string[] action = markup.Split('=');
                    string data = action[1];
                    // Keys not in the switch fall back to ANIMATION.
                    TutorialActionType type = TutorialActionType.ANIMATION;
                    switch (action[0])
                    {
                        case "avatar":
                            type = TutorialActionType.AVATAR;
                            break;
                        case "animation":
                            type = TutorialActionType.ANIMATION;
                            break;
                        case "msg":
                            type = TutorialActionType.CHATBOX;
                            break;
                        case "highlight":
                            type = TutorialActionType.HIGHLIGHT;
                            break;
                        case "swipe":
                            type = TutorialActionType.SWIPE;
                            break;
                        case "tap":
                            type = TutorialActionType.TAP;
                            break;
                        case "delay":
                            type = TutorialActionType.DELAY;
                            break;
                        case "target":
                            type = TutorialActionType.TARGET;
                            break;
                        case "pause":
                            type = TutorialActionType.PAUSE;
                            break;
                        case "pc":
                            type = TutorialActionType.PC;
                            break;
                        case "device":
                            type = TutorialActionType.DEVICE;
                            break;
                        case "runvisual":
                            type = TutorialActionType.RUNVISUAL;
                            break;
                        case "endvisual":
                            type = TutorialActionType.ENDVISUAL;
                            break;
                        case "pressnext":
                            type = TutorialActionType.PRESS_NEXT;
                            break;
                        case "objectivehelp":
                            type = TutorialActionType.SHOW_OBJECTIVE_HELP;
                            break;
                    }
                    TutorialAction newAction = new TutorialAction(type, data);
                    this.actions.Add(newAction);
                    isMarkup = false;                
                    break;
                // Otherwise, it's a regular bit of text
                default:
                    if (isMarkup)
                    {
                        markup += c;
                    }
                    else
                    {
                        text += c;
                    }
                    break;
            }
        }
        // put any remaining text in the actions list
        this.checkCreateTextAction(text);
    }

    private bool checkCreateTextAction(string text)
    {
        // Whitespace-only runs, such as line breaks between tags, produce no action.
        if (text.Trim().Length > 0)
        {
            if (text.Replace("\n", "").Trim().Length > 0)
            {
                // The text is kept untrimmed, and the two-character sequence backslash n becomes a
                // real newline. TutorialPopup uses TEXT data as a key for TextResource.GetString.
                TutorialAction ta = new TutorialAction(TutorialActionType.TEXT, text.Replace("\\n", "\n"));
                this.actions.Add(ta);
            }
            return true;
        }
        return false;
    }
    public bool IsFinished()
    {
        return currentAction >= actions.Count;
    }

    public TutorialAction GetNext()
    {
        // Returns the current action and then advances. Call IsFinished first, since past the end
        // the list index throws.
        return actions[currentAction++];
    }

    public TutorialAction GetNextDontAdvance()
    {
        // Peeks at the next action without advancing.
        return actions[currentAction];
    }
}
