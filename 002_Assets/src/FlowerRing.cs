/*
 * Edit-mode component holding the settings for a ring of flowers; it opts out of level
 * serialization through the LevelSerializer interface, whose method is empty here.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FlowerRing : SweetMonoBehaviour, LevelSerializer.IgnoreSerializationOfComponent {

	public GameObject FlowerType;
	public float Radius = 5;
	public int NumberOfFlowers = 12;

	private GameObject prevFlower;
	private List<GameObject> flowers;

	private float tau = 2.0f * Mathf.PI;

    public void SetGameObjectsToIgnore() {
    }
}
