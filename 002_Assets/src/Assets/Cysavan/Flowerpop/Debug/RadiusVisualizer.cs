/*
 * Draws a wire sphere of the editable Radius around the object as an editor gizmo.
 */
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.Debug {
	public class RadiusVisualizer : SweetMonoBehaviour {
		
		public float Radius = 0.0f;

		public RadiusVisualizer() {}

		void OnDrawGizmos() {
			Gizmos.DrawWireSphere(transform.position, Radius);
		}

	}
}
