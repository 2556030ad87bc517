/*
 * Shows the stock of three boosts on three buttons, and enables each button only while its boost
 * has stock. Start caches the UICheckbox of each assigned GameObject and then calls SetQuantity,
 * so SetQuantity and ShouldRefresh rely on Start having run. ShouldRefresh re-enables and checks
 * at most one newly stocked button per call.
 */
using UnityEngine;
using Assets.Cysavan.Flowerpop.Enums.Extensions;

public class BoostButtons : SweetMonoBehaviour
{
    public GameObject ExtraBalls;

    public GameObject ExtraGuide;

    public GameObject GiantBucket;

    private UICheckbox extraButton;

    private UICheckbox guideButton;

    private UICheckbox bucketButton;

    private void Start()
    {
        extraButton = this.ExtraBalls.GetComponent<UICheckbox>();
        guideButton = this.ExtraGuide.GetComponent<UICheckbox>();
        bucketButton = this.GiantBucket.GetComponent<UICheckbox>();

        SetQuantity();
    }

    public void SetQuantity()
    {
        // Each label shows the boost's count, or "+" when there is none (see boostText).
        ExtraBalls.GetComponentInChildren<TextMesh>().text = this.boostText(GameBoost.EXTRA_MOVES);
        ExtraGuide.GetComponentInChildren<TextMesh>().text = this.boostText(GameBoost.EXTENDED_GUIDE);
        GiantBucket.GetComponentInChildren<TextMesh>().text = this.boostText(GameBoost.LARGE_BUCKET);

        extraButton.enabled = BoostManager.BoostCount(GameBoost.EXTRA_MOVES) > 0;
        guideButton.enabled = BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) > 0;
        bucketButton.enabled = BoostManager.BoostCount(GameBoost.LARGE_BUCKET) > 0;
    }

    public bool ShouldRefresh()
    {
        // Returns after the first disabled button that now has stock. If two boosts were
        // restocked, it takes two calls to turn both on, and the third call returns false.
        if (!extraButton.enabled && BoostManager.BoostCount(GameBoost.EXTRA_MOVES) > 0)
        {
            extraButton.enabled = true;
            extraButton.isChecked = true;
            return true;
        }

        if (!guideButton.enabled && BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) > 0)
        {
            guideButton.enabled = true;
            guideButton.isChecked = true;
            return true;
        }

        if (!bucketButton.enabled && BoostManager.BoostCount(GameBoost.LARGE_BUCKET) > 0)
        {
            bucketButton.enabled = true;
            bucketButton.isChecked = true;
            return true;
        }

        return false;
    }

    private string boostText(GameBoost boost)
    {
        int amount = BoostManager.BoostCount(boost);
        // A count of 3 gives "3"; a count of 0 or below gives "+".
        return (amount <= 0) ? "+" : amount.ToString();
    }
}
