/*
 * Drives one booster slot: a UICheckbox whose checked state activates or deactivates a boost
 * through BoostHandler, plus a quantity label. OnEnable finds the child TextMesh and UICheckbox
 * and subscribes Toggle to state changes, so Update, Refresh and SetBoostType depend on OnEnable
 * having run first. SetBoostType rebuilds the slot's icons and backgrounds for empty, locked or
 * unlocked boosts. Update auto-checks a disabled slot when its stock goes from 0 to 1.
 */
using UnityEngine;

using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.AdventureFramework.TooltipPopup;
using Assets.Cysavan.Flowerpop.Enums.Extensions;

public class BoostCheckbox : SweetMonoBehaviour
{
    public GameBoost BoostType;

    UICheckbox _checkbox;

    // Used to determine which amount came from, did it increase or lower
    int _previousCount;

    TextMesh _quantity;

    public void Update()
    {
        // Update acts only while the checkbox is disabled and the boost has stock. After that,
        // Refresh re-enables the checkbox.
        int amount = BoostManager.BoostCount(BoostType);

        // abort if the checkbox is already enabled or there is nothing to use
        if (_checkbox.enabled || amount <= 0)
        {
            return;
        }

        // _previousCount holds the count from the last Refresh. For example, Refresh ran with 0 in
        // stock and one is then bought: 0 to 1 checks the slot and activates the boost. A previous
        // count of -1 (no Refresh has counted yet) does not auto-check.
        if (_previousCount == 0 && amount == 1)
        {
            _checkbox.isChecked = true;
            Toggle(true);
        }

        Refresh();
    }

    public void OnEnable()
    {
        this._quantity = base.GetComponentInChildren<TextMesh>();
        _checkbox = base.GetComponentInChildren<UICheckbox>();
        _checkbox.onStateChange += this.Toggle;

        // Set to negative one so the first time the boost count is brought up, the amount is refreshed
        _previousCount = -1;
        Refresh();
    }

    public void OnClick()
    {
        // show a tooltip when the booster is still locked
        if (!BoostManager.IsUnlocked(BoostType) && BoostType != GameBoost.NONE)
        {
            TooltipPopup.Show(
                TextResource.GetString("levelPopup.levelGoal.boosterLockedTooltip.title"),
                TextResource.GetStringFormat("levelPopup.levelGoal.boosterLockedTooltip.text",
                BoostManager.GetUnlockLevel(BoostType)));
        }
    }

    public void Refresh()
    {
        // For empty or locked slots, this returns before _previousCount, the enabled state or the
        // label are touched.
        if (BoostType == GameBoost.NONE ||
            !BoostManager.IsUnlocked(BoostType)) return;

        int amount = BoostManager.BoostCount(BoostType);
        _previousCount = amount;

        // With zero stock the checkbox stays enabled only until its mStarted flag is set.
        _checkbox.enabled = (amount > 0 || !_checkbox.mStarted);

        string text = "+";
        // A checked slot shows the stock left after this use. For example, 3 in stock and checked
        // gives "2", 1 in stock and checked gives "0", and 0 unchecked gives "+".
        if (_checkbox.isChecked)
        {
            // we have already used one
            amount -= 1;
            text = "0";
        }

        string verboseAmount = (amount <= 0) ? text : amount.ToString();
        _quantity.text = verboseAmount;
    }

    // Invokes activation and Deactivation of bosters
    public void Toggle(bool isChecked)
    {
        // Without a BoostHandler instance a toggle does nothing, not even a Refresh of the label.
        if (BoostHandler.Instance == null) return;

        if (isChecked)
        {
            BoostHandler.Instance.ActivateBoost(BoostType);
            AudioManager.Instance.PlaySound("SelectBooster");
        }
        else
        {
            BoostHandler.Instance.DeactivateBoost(BoostType);
        }

        Refresh();
    }

    public void SetBoostType(GameBoost gameBoost)
    {
        // Removes the Icon and LockIcon spawned by an earlier call so that icons do not stack.
        // Unity's Destroy takes effect at the end of the frame.
        Transform foundIcon = transform.Find("Icon");
        if (foundIcon) Destroy(foundIcon.gameObject);

        Transform foundLockIcon = transform.Find("Lock").Find("LockIcon");
        if (foundLockIcon) Destroy(foundLockIcon.gameObject);

        BoostType = gameBoost;
        // For NONE or locked boosts this Refresh returns early, and the branches below set the
        // label themselves.
        Refresh();
        if (BoostType == GameBoost.NONE)
        {
            // disable checkbox
            _checkbox.enabled = false;
            _quantity.text = string.Empty;
            transform.Find("Lock").gameObject.SetActive(false);

            transform.Find("BoosterBG").gameObject.SetActive(false);
            transform.Find("BoosterBG_Locked").gameObject.SetActive(true);
        }
        else if (!BoostManager.IsUnlocked(BoostType))
        {
            // disable checkbox
            _checkbox.enabled = false;
            _quantity.text = string.Empty;

            string resource = "LockIcon";
            // The lock icon is loaded from the "LockIcon" resource, placed under the Lock child at
            // its origin, and scaled to 0.6.
            GameObject newIcon = (GameObject)Instantiate(Resources.Load(resource));
            newIcon.name = "LockIcon";
            newIcon.transform.parent = transform.Find("Lock");
            newIcon.transform.localPosition = Vector3.zero;
            newIcon.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);

            resource = BoostType.ToResourceName();
            Object loaded = Resources.Load(resource);
            // If the boost's icon resource is missing, the method returns before the Lock child
            // and the backgrounds are switched.
            if (loaded == null) return;

            GameObject neicon = (GameObject)Instantiate(loaded);
            neicon.name = "Icon";
            neicon.transform.parent = transform;
            neicon.transform.localPosition = new Vector3(0, 75, -8);
            UISprite sprite = neicon.GetComponentInChildren<UISprite>();
            // A dark grey tint marks the boost icon as locked.
            sprite.color = new Color(0.25f, 0.25f, 0.25f);

            transform.Find("Lock").gameObject.SetActive(true);

            transform.Find("BoosterBG").gameObject.SetActive(false);
            transform.Find("BoosterBG_Locked").gameObject.SetActive(true);
        }
        else
        {
            string resource = BoostType.ToResourceName();
            Object loaded = Resources.Load(resource);

            // For an unlocked boost the icon is optional. The lock is hidden and the backgrounds
            // are switched whether or not it loaded.
            if (loaded != null)
            {
                GameObject newIcon = (GameObject)Instantiate(loaded);
                newIcon.name = "Icon";
                newIcon.transform.parent = transform;
                newIcon.transform.localPosition = new Vector3(0, 75, -8);
            }
            transform.Find("Lock").gameObject.SetActive(false);
            transform.Find("FlatBG_GUI").gameObject.SetActive(true);

            transform.Find("BoosterBG").gameObject.SetActive(true);
            transform.Find("BoosterBG_Locked").gameObject.SetActive(false);
        }
    }
}
