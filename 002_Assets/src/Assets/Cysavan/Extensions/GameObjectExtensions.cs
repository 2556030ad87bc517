/*
 * Adds GameObject extension methods that search the transform hierarchy. One does a depth-first
 * name search through all descendants, and one walks up the parents looking for a component. Two
 * more find a component by interface type, on the object itself or on its direct children.
 */
using UnityEngine;
using System.Linq;

namespace Assets.Cysavan.Extensions
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Depth-first: each child is compared by name, then its whole subtree is searched before
        /// the next sibling, so the first match in that order wins; returns null if nothing
        /// matches.
        /// </summary>
        public static GameObject FindChildByName (this GameObject parent, string name)
        {
            foreach (Transform childTransform in parent.transform) {
                if (childTransform.name == name)
                {
                    return childTransform.gameObject;
                }

                var child = FindChildByName(childTransform.gameObject, name);
                if (child != null)
                {
                    return child;
                }

            }

            return null;
        }

        public static T GetComponentInParents<T>(this GameObject inObj) where T : Component
        {
            // Starts at the parent, so a component on inObj itself is never returned.
            for (Transform t = inObj.transform.parent; t != null; t = t.transform.parent)
            {
                if (t.GetComponent<T>() != null)
                    return t.GetComponent<T>();
            }
            return null;
        }

        public static T GetInterface<T>(this GameObject inObj) where T : class
        {
            if (!typeof(T).IsInterface)
            {
                Debug.LogError(typeof(T).ToString() + ": is not an actual interface!");
                return null;
            }
            return inObj.GetComponents<Component>().OfType<T>().FirstOrDefault();
        }
        /// <summary>
        /// Checks direct children only, not deeper descendants and not inObj itself.
        /// </summary>
        public static T GetInterfaceInChildren<T>(this GameObject inObj) where T : class
        {
            if (!typeof(T).IsInterface)
            {
                Debug.LogError(typeof(T).ToString() + ": is not an actual interface!");
                return null;
            }
            foreach (Transform child in inObj.transform)
            {
                if (child.gameObject.GetComponents<Component>().OfType<T>().FirstOrDefault() != null)
                    return child.gameObject.GetComponents<Component>().OfType<T>().FirstOrDefault();
            }
            return null;
        }
    }
}
