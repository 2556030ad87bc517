/*
 * Declares a SweetMonoBehaviour subclass that adds no members of its own.
 */
using UnityEngine;
using Assets.Cysavan.AdventureFramework.i18n;
using Newtonsoft.Json;

public class DebugWindow : SweetMonoBehaviour
{
}
