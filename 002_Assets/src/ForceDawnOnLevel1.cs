/*
 * Component whose Start method has an empty body.
 */
using UnityEngine;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.AdventureFramework;
public class ForceDawnOnLevel1 : SweetMonoBehaviour{
	
	void Start()
	{
	}
}
