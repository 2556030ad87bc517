/*
 * Neon line built along a spline, with a visible mesh and a collider mesh on the same curve, that
 * saves and restores its shape as JSON through the manual serializer interface. UpdateCollider
 * flattens the nodes onto this object's z plane and rebuilds both meshes. Deserialize rebuilds the
 * nodes and scale curve from the JSON that Serialize writes, then calls UpdateCollider.
 */
using System.Linq;
using Vectrosity;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class NeonLine : SweetMonoBehaviour, LevelSerializer.SerializeManually
{
	public Spline spline;
	public SplineMesh splineMesh;
	public SplineMesh ColliderSplineMesh;
	
	public void UpdateCollider()
    {
		// Nodes are pinned to this object's z and turned so their up vector faces -forward,
		// keeping the line in the flat play plane.
		foreach(SplineNode node in spline.SplineNodes) {
			node.transform.position = new Vector3(node.transform.position.x, node.transform.position.y, transform.position.z);
			node.transform.up = -Vector3.forward;
		}
		
		spline.transform.localPosition = Vector3.zero;
		ColliderSplineMesh.transform.localPosition = Vector3.zero;
		
		// The collider mesh copies the visual mesh's scale curve, so its thickness follows what is
		// drawn.
		ColliderSplineMesh.GetComponent<SplineCurveScaleModifier>().scaleCurve
			= splineMesh.GetComponent<SplineCurveScaleModifier>().scaleCurve;
		
		// The spline is refreshed first so both meshes are built from the updated node positions.
		spline.UpdateSpline();
		splineMesh.UpdateMesh();
		ColliderSplineMesh.UpdateMesh(); 
    }

	public JObject Serialize()
    {
		JObject parent = new JObject();
		
		JObject curveObject = new JObject();
		// Output shape: {"spline": {MeshSegments, ColliderSegments, MeshModifierCurve:
		// [keyframes], position: [x, y], interpolationMode, rotationMode, SplineNodes: [{position,
		// eulerAngles}]}}.
		curveObject.Add(new JProperty("MeshSegments", splineMesh.segmentCount));
		curveObject.Add(new JProperty("ColliderSegments", ColliderSplineMesh.segmentCount));
		
		JArray splineCurveArray = new JArray();
		// The curve is read from the spline's own SplineCurveScaleModifier; on load, the same
		// curve is written to every modifier under this object.
		foreach(Keyframe keyframe in spline.GetComponent<SplineCurveScaleModifier>().scaleCurve.keys) {
			JObject keyframeObj = new JObject {
				new JProperty("inTangent", keyframe.inTangent),
				new JProperty("outTangent", keyframe.outTangent),
				new JProperty("tangentMode", keyframe.tangentMode),
				new JProperty("time", keyframe.time),
				new JProperty("value", keyframe.value),
			};
			splineCurveArray.Add(keyframeObj);
		}
		curveObject.Add(new JProperty("MeshModifierCurve", splineCurveArray));
		
		// Coordinates are rounded to two decimals, so 3.14159 becomes 3.14. Only x and y are
		// stored, because z comes from this object on load.
		curveObject.Add(new JProperty("position", new object[] {
			Mathf.Round(spline.transform.position.x * 100) / 100,
			Mathf.Round(spline.transform.position.y * 100) / 100
		}));
		curveObject.Add(new JProperty("interpolationMode", spline.interpolationMode));
		curveObject.Add(new JProperty("rotationMode", spline.rotationMode));
		
		JArray splineNodesArray = new JArray();
		foreach(SplineNode node in spline.SplineNodes) {
			JObject nodeObj = new JObject();
			
			nodeObj.Add(new JProperty("position", new object[] {
				Mathf.Round(node.transform.position.x * 100) / 100,
				Mathf.Round(node.transform.position.y * 100) / 100,
				Mathf.Round(node.transform.position.z * 100) / 100
			}));
			// Node positions are saved in world space but rotations as local Euler angles, which
			// is how Deserialize applies them.
			nodeObj.Add(new JProperty("eulerAngles", new object[] {
				Mathf.Round(node.transform.localEulerAngles.x * 100) / 100,
				Mathf.Round(node.transform.localEulerAngles.y * 100) / 100,
				Mathf.Round(node.transform.localEulerAngles.z * 100) / 100
			}));
			
			splineNodesArray.Add(nodeObj);
		}
		curveObject.Add(new JProperty("SplineNodes", splineNodesArray));
		
		parent.Add(new JProperty("spline", curveObject));
		return parent;
    }

	public void Deserialize(JObject j)
	{
		JObject curveObject = (JObject)j["spline"];
		
		// This array first holds the spline origin [x, y] and is then reused for the node list.
		JArray splineNodesArray = (JArray)curveObject["position"];
		spline.transform.position = new Vector3(
			(float)splineNodesArray[0],
			(float)splineNodesArray[1],
			transform.position.z);
		// Serialize writes these enums as integers, so they are cast back through int.
		spline.interpolationMode = (Spline.InterpolationMode)(int)curveObject["interpolationMode"];
		spline.rotationMode = (Spline.RotationMode)(int)curveObject["rotationMode"];
		
		// Mesh Curve
		splineNodesArray = (JArray)curveObject["SplineNodes"];
		AnimationCurve ac = new AnimationCurve();
		{
			Keyframe[] keyframes = ((JArray)curveObject["MeshModifierCurve"]).Select(
				jobj => {
					// tangentMode is not a constructor argument, so it is set on the keyframe
					// separately.
					Keyframe kf = new Keyframe((float)jobj["time"], (float)jobj["value"], (float)jobj["inTangent"], (float)jobj["outTangent"]);
					kf.tangentMode = (int)jobj["tangentMode"];
					return kf;
				}
				).ToArray();
			ac.keys = keyframes;
		}
		// A single AnimationCurve instance is shared by every scale modifier among the children.
		foreach(SplineCurveScaleModifier scm in GetComponentsInChildren<SplineCurveScaleModifier>()) {
			scm.scaleCurve = ac;
		}
		
		// Removes the current nodes before the saved ones are added.
		foreach(SplineNode node in spline.SplineNodes) {
			spline.RemoveSplineNode( node );
		}
		
		for(int i = 0; i < splineNodesArray.Count; i++) {
			JArray posArray = (JArray)((JObject)splineNodesArray[i])["position"];
			var pos = new Vector3(
				(float)posArray[0],
				(float)posArray[1],
				(float)posArray[2]);
			JArray eulerArray = (JArray)((JObject)splineNodesArray[i])["eulerAngles"];
			var eulerAngles = new Vector3(
				(float)eulerArray[0],
				(float)eulerArray[1],
				(float)eulerArray[2]);
			// Each new node is parented to the spline, then given its saved world position and
			// local rotation.
			GameObject newNode = spline.AddSplineNode();
			newNode.transform.parent = spline.transform;
			newNode.transform.position = pos;
			newNode.transform.localEulerAngles = eulerAngles;
		}
		
		// Segment counts are restored last, just before UpdateCollider rebuilds both meshes with
		// them.
		splineMesh.segmentCount = (int)curveObject["MeshSegments"];
		ColliderSplineMesh.segmentCount = (int)curveObject["ColliderSegments"];
		
		UpdateCollider();
	}
}
