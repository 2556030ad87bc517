/*
 * Rebuilds a level scene from its saved JSON. Load reads the level, hands the first array element
 * to the LevelData on the "Map" object, then walks the object tree in the second element as nested
 * coroutines. Each GameObject is created from a prefab or empty, then its transform and component
 * data are applied. Every created object is stored by saved id in objects, so AdjustReferences can
 * resolve spline and ghost-peg links and then reset the shared static dictionaries. TraverseObject
 * does the same walk synchronously without recording ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Cysavan.Helpers;
using LevelSerializer.CustomSerializers;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LevelSerializer {
    public class LevelLoader : SweetMonoBehaviour {
        public static float zPosition = 49f;
		public static int objectsPerFrame = 3;

        /// <summary>
        /// Maps saved id to created GameObject for the current load; it is built in Load, read by
        /// AdjustGhostPegReferences, then set to null.
        /// </summary>
        private Dictionary<int, GameObject> objects;

        /// <summary>
        /// Loads the level from Resources. 
        /// The resource should be stored in Resources/JSON/zip/level{levelindex}
        /// 
        /// abVariants could be: a,b or c -> most levels will not have this!
        /// </summary>
        public IEnumerator Load (int levelIndex, string abVariant = "") {
            // Any value other than a, b or c, null included, becomes empty, so Load(3, "x") reads
            // "level3".
            if( abVariant != "a" && abVariant != "b" && abVariant != "c")
            {
                abVariant = string.Empty;
            }
            var json = LevelIO.Read ("level" + levelIndex + abVariant);

            // in case there is no ab variation, return the default level
            if( json == null)
            {
                // With an empty variant this repeats the same read; if it still fails the
                // coroutine ends without building anything.
                json = LevelIO.Read("level" + levelIndex);
                if (json == null)
                {
                    yield break;
                }
            }

            objects = new Dictionary<int, GameObject> ();

            // Index 0 holds the map settings and index 1 the root object of the hierarchy.
            var rootArray = JArray.Parse(json);

            var mapSettings = rootArray[0];
			// Requires a scene object named Map carrying LevelData; otherwise Find returns null
			// and this line throws.
			GameObject.Find("Map").GetComponent<LevelData>().Deserialize((JObject)mapSettings);

            //traverse through child objects
            yield return StartCoroutine(DoTraverseObject((JObject)rootArray[1], null));



            // Runs only after the whole tree exists, because saved references can point to objects
            // created later in the JSON.
            AdjustReferences ();	
        }

		/// <summary>
		/// Each object waits for its whole subtree, then yields one more frame, so a level with
		/// many objects is spread over many frames.
		/// </summary>
		public IEnumerator DoTraverseObject(JObject jObject, GameObject parent) {
            GameObject go;
            // Prefab names resolve through GameLibrary.GetPeg; position is required on every
            // object, while eulerAngles, localScale and childs are optional.
            if (jObject.Property("Prefab") != null)
            {
                go = (GameObject)Instantiate(GameLibrary.GetPeg((string)jObject["Prefab"]));
            }
            else
            {
                go = new GameObject("instance");
            }

            // Add throws if two objects in the JSON share an id.
            objects.Add((int)jObject["id"], go);
            // Z always comes from zPosition, never from the JSON.
            go.transform.position = new Vector3(
                (float)jObject["position"][0],
                (float)jObject["position"][1],
                zPosition);

            if (parent != null)
            {
                // The world position is set before parenting, and assigning transform.parent keeps
                // that world position.
                go.transform.parent = parent.transform;
            }

            // Properties are applied in JSON order; any name that is not a transform key or one of
            // the skipped keys is treated as a component type name.
            foreach (JProperty prop in jObject.Properties())
            {
                if (prop.Name == "childs")
                {
                    yield return StartCoroutine(DoTraverseChildArray((JArray)prop.Value, go));
                }
                else if (prop.Name == "eulerAngles")
                {
                    var jEulerAngles = (JArray)prop.Value;
                    go.transform.eulerAngles = new Vector3((float)jEulerAngles[0], (float)jEulerAngles[1], (float)jEulerAngles[2]);
                }
                else if (prop.Name == "localScale")
                {
                    var jLocalScale = (JArray)prop.Value;
                    go.transform.localScale = new Vector3((float)jLocalScale[0], (float)jLocalScale[1], (float)jLocalScale[2]);
                }
                else if (prop.Name == "Prefab" || prop.Name == "position" || prop.Name == "id")
                {
                }
                else
                {
                    TraverseComponent(prop, go);
                }
            }

			yield return null;
        }

        /// <summary>
        /// A key prefixed with ADDED: adds that component, otherwise the existing one is fetched.
        /// Its data is then applied by a dedicated serializer, by the component's own
        /// SerializeManually code, or by reflection on public fields.
        /// </summary>
        private static void TraverseComponent(JProperty jComponent, GameObject go) {
            var componentName = jComponent.Name;
            Component component;
            if (jComponent.Name.Contains("ADDED:")) {
                // add component
                componentName = componentName.Replace("ADDED:", string.Empty);
                // Example: the key "ADDED:BoxCollider" adds a BoxCollider to the object.
                component = go.AddComponent(componentName);
            } else {
                // get existing component
                component = go.GetComponent(componentName);
            }
            
            var serializer = GetSerializer(component);
            if (serializer != null) {
                serializer.Deserialize((JObject)jComponent.Value);
            } else if (component is SerializeManually) {
                ((SerializeManually)component).Deserialize((JObject)jComponent.Value);
            } else {
                Type type = component.GetType();

                foreach (JProperty prop in ((JObject)jComponent.Value).Properties()) {
                    // Every JSON key must match a public field of the component; otherwise
                    // GetField returns null and the next line throws.
                    FieldInfo fieldInfo = type.GetField(prop.Name);
                    Type tProp = fieldInfo.FieldType;
                    string valueS = prop.Value.ToString();

                    int i = 0;
                    // Any value that parses as an int is set as an int, unless the field is a string,
                    // so a float field holding a whole number receives an int.
                    if (tProp != typeof(string) && int.TryParse(valueS, out i)) {
                        fieldInfo.SetValue(component, i);
                    } else {
                        // Non-integer text goes through Convert.ChangeType, so "1.5" fills a float
                        // field and "true" fills a bool field.
                        var value = Convert.ChangeType(valueS, tProp);
                        fieldInfo.SetValue(component, value);
                    }
                }
            }
        }

        /// <summary>
        /// Only Spline has a dedicated serializer; every other component gets null and falls
        /// through to the other branches.
        /// </summary>
        private static SerializeManually GetSerializer(Component component) {
            var spline = component as Spline;
            if (spline != null) {
                return new SplineSerializer(spline);
            }

            return null;
        }

		/// <summary>
		/// Children are built one after another, each finishing its subtree before the next one
		/// starts.
		/// </summary>
		private IEnumerator DoTraverseChildArray(JArray childs, GameObject parent) {
            foreach (var child in childs) {
                var jObject = (JObject)child;
				yield return StartCoroutine(DoTraverseObject(jObject, parent));
            }
        }



        /// <summary>
        /// Links are resolved before the static Splines and SplineMappings dictionaries are
        /// replaced with empty ones, and objects is dropped last.
        /// </summary>
        private void AdjustReferences () {
			AdjustSplineAnimatorReferences();
			AdjustGhostPegReferences();
            
			SplineSerializer.Splines = new Dictionary<int, Spline>();
			SplineAnimator.SplineMappings = new Dictionary<int, List<SplineAnimator>>();
			objects = null;
		}

        private static void AdjustSplineAnimatorReferences () {
            // SplineMappings maps a saved spline id to the animators that refer to it; each is
            // pointed at the spline loaded under that id.
            foreach (var mapping in SplineAnimator.SplineMappings) {
                foreach (var splineAnimator in mapping.Value) {
                    Spline spline;
                    if (!SplineSerializer.Splines.TryGetValue(mapping.Key, out spline)) {
                        Debug.LogError(string.Format("ERROR: JSON mismatch - no spline with id {0} in level", mapping.Key));
                        // A missing id logs an error and stops resolving all remaining mappings,
                        // not just this one.
                        return;
                    }
                    splineAnimator.spline = spline;
                }
            }
        }

        private void AdjustGhostPegReferences () {
            var ghostPegs = FindObjectsOfType <GhostPeg> ();
            foreach (var ghostPeg in ghostPegs) {
                // Turns each waypoint id into the transform of the object loaded with that id; an
                // id absent from objects throws KeyNotFoundException.
                ghostPeg.WayPoints = ghostPeg.WaypointIds.Select(id => objects[id].transform).ToArray();
                ghostPeg.WaypointIds = null;
                // InitialTeleport runs only after the waypoints are assigned and the ids cleared.
                ghostPeg.InitialTeleport();
            }
        }

        private static void TraverseChildArray (JArray childs, GameObject parent) {
            foreach (var child in childs) {
                var jObject = (JObject)child;
                TraverseObject(jObject, parent);
            }
        }

        /// <summary>
        /// Same construction as DoTraverseObject, but it finishes in one call, registers nothing in
        /// objects and returns the root object.
        /// </summary>
        public static GameObject TraverseObject(JObject jObject, GameObject parent) {
            GameObject go;
            if (jObject.Property("Prefab") != null) {
                go = (GameObject)Instantiate(GameLibrary.GetPeg((string)jObject["Prefab"]));
            } else {
                go = new GameObject("instance");
            }

            go.transform.position = new Vector3(
                    (float)jObject["position"][0],
                    (float)jObject["position"][1],
                    zPosition);

            if (parent != null) {
                go.transform.parent = parent.transform;
            }

            foreach (JProperty prop in jObject.Properties()) {
                if (prop.Name == "childs") {
                    TraverseChildArray((JArray)prop.Value, go);
                } else if (prop.Name == "eulerAngles") {
                    var jEulerAngles = (JArray)prop.Value;
                    go.transform.eulerAngles = new Vector3((float)jEulerAngles[0], (float)jEulerAngles[1], (float)jEulerAngles[2]);
                } else if (prop.Name == "localScale") {
                    var jLocalScale = (JArray)prop.Value;
                    go.transform.localScale = new Vector3((float)jLocalScale[0], (float)jLocalScale[1], (float)jLocalScale[2]);
                } else if (prop.Name == "Prefab" || prop.Name == "position" || prop.Name == "id") {
                } else {
                    TraverseComponent(prop, go);
                }
            }

            return go;
        }
    }
}
