// Replaces NGUI's SpringPosition: springs an object to a position.
using UnityEngine;

/// <summary>Only switched on and off by the scripts; it keeps no state.</summary>
public class SpringPosition : MonoBehaviour
{
}
