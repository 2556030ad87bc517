/*
 * Four IWinnableItem classes, one for each reward kind, each pairing a resource name with fixed
 * display settings: a position offset, a scale, whether it spins, and a starting rotation.
 * Booster, outfit and head take their resource path in the constructor and keep it read-only,
 * while dust returns a constant name.
 */
using Assets.Cysavan.AdventureFramework.Slot;
using Assets.Cysavan.Flowerpop.Enums.Extensions;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.Flowerdust
{
    internal class WinnableBooster : IWinnableItem
    {
        public WinnableBooster(string resourcePath)
        {
            ResourcePath = resourcePath;
        }

        public string ResourcePath { get; private set; }

        public Vector3 Offset { get { return new Vector3(0,0.075f, 0); } }

        public Vector3 Scale { get { return new Vector3(1, 1, 1); } }

        public bool Rotate { get { return false; } }

        /// <summary>
        /// Booster is the only kind that does not spin, so this fixed 330-degree yaw is the angle
        /// it is always shown at.
        /// </summary>
        public Quaternion Rotation { get { return Quaternion.Euler(0,330,0);  } }
    }

    internal class WinnableDress : IWinnableItem
    {
        public WinnableDress(string resourcePath)
        {
            ResourcePath = resourcePath;
        }

        public string ResourcePath { get; private set; }

        public Vector3 Offset { get { return new Vector3(0, -0.24f, 0); } }

        /// <summary>
        /// A uniform -0.1 scale shrinks the model to one tenth and flips the sign of every axis;
        /// the head class uses the same value with a lower offset.
        /// </summary>
        public Vector3 Scale { get { return new Vector3(-0.1f,-0.1f,-0.1f); } }

        public bool Rotate { get { return true; } }

        public Quaternion Rotation { get { return Quaternion.identity; } }
    }

    internal class WinnableDust : IWinnableItem
    {
        public string ResourcePath{get { return "Flower_Dust_Icon"; }}

        public Vector3 Offset { get { return new Vector3(0, 0.2f, 0); } }

        public Vector3 Scale { get { return new Vector3(2,2, 2); } }

        public bool Rotate { get { return true; } }

        public Quaternion Rotation { get { return Quaternion.Euler(270,0,0); } }
    }

    internal class WinnableHead : IWinnableItem
    {
        public WinnableHead(string resourcePath)
        {
            ResourcePath = resourcePath;
        }

        public string ResourcePath { get; private set; }

        public Vector3 Offset { get { return new Vector3(0, -0.65f, 0); } }

        public Vector3 Scale { get { return new Vector3(-0.1f, -0.1f, -0.1f); } }

        public bool Rotate { get { return true; } }

        public Quaternion Rotation { get { return Quaternion.identity; } }
    }
}
