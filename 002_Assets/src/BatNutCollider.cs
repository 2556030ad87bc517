/*
 * A peg that cannot be displaced, always counts as a combo and ignores kill and remove calls.
 */
using UnityEngine;

public class BatNutCollider : NormalPeg
{	
    protected new void Awake()
    {
        allowDisplace = false;
        base.Awake();
    }

    public override bool IsCombo()
    {
        return true;
    }

    public override void KillPeg()
    {
    }

    public override void RemovePeg()
    {
    }
}
