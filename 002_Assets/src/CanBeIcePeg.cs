/*
 * Wraps this object's child peg in a newly spawned ice block and then removes this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanBeIcePeg : SweetMonoBehaviour
{

    public bool ForceIcePeg;
    private static readonly HashSet<PegType> invalidPegs = new HashSet<PegType>() {
        PegType.ICECRYSTAL,
        PegType.SNOWCLOUD,
        PegType.BATNUT,
    };
    /// <summary>
    /// True unless the peg's type is ice crystal, snow cloud or bat nut.
    /// </summary>
    public static bool TypeCanBeIced(IPeg peg) {
		return !invalidPegs.Contains(peg.GetPegType());
	}

	public void InstantiateIceBlock()
	{
		GameObject iceCube = GameLibrary.GetObject("PegIceBlock");
        IPeg childPeg = (IPeg)GetComponentInChildren(typeof(IPeg));

        PegBase childPegBase = childPeg as PegBase;
        PegType pegType = PegType.NORMAL;
        // A live PegBase child is locked, marked frozen and hands its real type to the ice block;
        // otherwise the block receives NORMAL.
        if (childPegBase != null && !childPeg.ScheduledForKill())
        {
            childPegBase.canBeChanged = false;
            pegType = childPegBase.pegType;
            childPegBase.pegType = PegType.FROZENPEG;
            Destroy(collider);
        }
		GameObject iceCubeInstance = (GameObject)Instantiate(iceCube, gameObject.transform.position, Quaternion.identity);
        iceCubeInstance.GetComponent<PegIceBlock>().AttachChildPeg(childPeg, gameObject, pegType);
		Destroy(this);
	}
}
