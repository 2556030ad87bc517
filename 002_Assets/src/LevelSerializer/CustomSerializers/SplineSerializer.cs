/*
 * Converts a Spline component to and from a JSON object. The object holds the spline's instance
 * id, its x and y position, its interpolation and rotation modes and the positions of its nodes.
 * Deserialize also records the spline in the static Splines dictionary under the saved id, so
 * objects that referred to that id can be linked once loading is done. Z is not saved and is set
 * to 49 on load.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LevelSerializer.CustomSerializers {
    public class SplineSerializer : SerializeManually {
        /// <summary>
        /// Keyed by the id read from the JSON, not by the new instance id; Add throws if the same
        /// id arrives twice before the dictionary is replaced.
        /// </summary>
        public static Dictionary<int, Spline> Splines = new Dictionary<int, Spline>();

        private readonly Spline spline;
        public SplineSerializer (Spline spline) {
            this.spline = spline;
        }

        public JObject Serialize () {
            var jSpline = new JObject();

            jSpline.Add(new JProperty("id", spline.GetInstanceID ()));
            // Only x and y are written, rounded to hundredths, so 1.2345 is stored as 1.23.
            jSpline.Add(new JProperty("position", new object[]
                {
                    Mathf.Round(spline.transform.position.x * 100f) / 100f, 
                    Mathf.Round(spline.transform.position.y * 100f) / 100f 
                }));
            jSpline.Add(new JProperty("interpolationMode", spline.interpolationMode));
            jSpline.Add(new JProperty("rotationMode", spline.rotationMode));

            var jChilds = new JArray();
            foreach (var childSpline in spline.SplineNodes) {
                var jChild = new JObject();
                jChild.Add(new JProperty("position", new object[]
                    {
                        Mathf.Round(childSpline.transform.position.x * 100f) / 100f, 
                        Mathf.Round(childSpline.transform.position.y * 100f) / 100f
                    }));
                jChilds.Add(jChild);
            }

            jSpline.Add(new JProperty("SplineNodes", jChilds));
            return jSpline;
        }

        public void Deserialize (JObject jSpline) {
            var id = (int)jSpline["id"];
            Splines.Add(id, spline);

            var jPosition = (JArray)jSpline["position"];
            spline.transform.position = new Vector3((float)jPosition[0], (float)jPosition[1], 49f);
            spline.interpolationMode = (Spline.InterpolationMode)(int)jSpline["interpolationMode"];
            spline.rotationMode = (Spline.RotationMode)(int)jSpline["rotationMode"];

            var jSplineNodes = (JArray)jSpline["SplineNodes"];
            foreach (var jChildSpline in jSplineNodes) {
                var jPosition2 = (JArray)((JObject)jChildSpline)["position"];
                var position = new Vector3((float)jPosition2[0], (float)jPosition2[1], 49f);
                // Nodes are created in JSON order, then placed and parented under the spline
                // before the spline is updated.
                var node = spline.AddSplineNode();
                node.transform.position = position;
                node.transform.parent = spline.transform;
            }

            spline.UpdateSpline();
        }
    }
}
