/*
 * Static helpers for Unity: layer and renderer changes across hierarchies, a tablet check, Unix
 * timestamps shifted by a shared server offset, NavMesh distances and path resampling, "(x, y, z)"
 * vector parsing, point tests against polygons, triangles and meshes, coroutines, hashing,
 * nested-dictionary merging and printing, colour rich-text tags and XML child lookups. The shared
 * state is m_timestampOffset, read by both timestamp methods, and one NavMeshPath reused by
 * NavMeshDistance. The Try vector parsers go through IsBracketed and CheckVectorString, and the
 * triangle tests are built on SameSide.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Globalization;

namespace EVDENIX.Unity
{
	public static class Utils
    {
        /// <summary>
        /// Unix epoch in UTC. Timestamps are whole or fractional seconds since this instant.
        /// </summary>
        private static DateTime _epochStart = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
        /// <summary>
        /// Created on the first NavMeshDistance call and reused afterwards, so each call overwrites
        /// the previous path.
        /// </summary>
        private static NavMeshPath _path;

        /// <summary>
        /// Seconds per day (86400). HOUR is seconds per hour (3600).
        /// </summary>
        public static readonly int DAY = 24 * 60 * 60;
        public static readonly int HOUR = 60 * 60;

        public static void Log(string p_log)
        {
            Debug.Log(p_log);
        }

        public static void SetLayerRecursively(GameObject p_GameObj, int p_NewLayer)
        {
            if (null == p_GameObj)
            {
                return;
            }

            p_GameObj.layer = p_NewLayer;

            // Enumerating a Transform yields only its direct children. The recursive call covers
            // deeper levels, so the whole hierarchy gets the layer.
            foreach (Transform child in p_GameObj.transform)
            {
                if (null == child)
                {
                    continue;
                }
                SetLayerRecursively(child.gameObject, p_NewLayer);
            }
        }

        /// <summary>
        /// Determines whether this device is tablet or smartphone.
        /// </summary>
        /// <returns><c>true</c> if this device is tablet; otherwise, <c>false</c>.</returns>
        public static bool IsTablet()
        {
            // Only Android and iPhone builds are measured. Every other platform counts as a
            // tablet.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Pixels divided by dots per inch give inches. For example, 1080x1920 at 400 dpi
                // gives 2.7 x 4.8 in, a diagonal of about 5.5 in, so the result is false. If
                // Screen.dpi is 0, the division gives infinity and the result is true.
                float l_phyWidth = Screen.width / Screen.dpi;
                float l_phyHeight = Screen.height / Screen.dpi;
                double l_physSize = Mathf.Sqrt(Mathf.Pow(l_phyWidth, 2) + Mathf.Pow(l_phyHeight, 2));
                if (l_physSize >= 6.0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Groups the number separated.
        /// </summary>
        /// <returns>The number separated.</returns>
        /// <param name="p_value">Value.</param>
        public static string GroupNumberSeparated(this int p_value)
        {
            string l_return = "0";

            // Zero is handled on its own because the "#,#" format writes 0 as an empty string.
            if (p_value != 0)
            {
                var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                format.NumberGroupSeparator = " ";
                // Groups thousands with a space in the invariant culture, so 1234567 becomes "1
                // 234 567" and -1234 becomes "-1 234".
                l_return = p_value.ToString("#,#", format);
            }
            return l_return;
        }
        public static float iOSVersion
        {
            get
            {
                float l_version = -1f;
                // For example, "iPhone OS 9.3.2" becomes "9.3.2", and its first part gives 9.
                string l_systemVersion = UnityEngine.SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
                // Only the major version, the part before the first dot, is parsed. If parsing
                // fails, TryParse sets the result to 0, not -1.
                float.TryParse(l_systemVersion.Split('.')[0], out l_version);
                return l_version;
            }
        }

        /// <summary>
        /// Returns the timestamp.
        /// </summary>
        /// <param name="p_useOffset">If set to <c>true</c> returns server timed timestamp, else phone timestamp.</param>
        public static int Timestamp(bool p_useOffset = true)
        {
            // Fractional seconds are dropped by the int cast before the offset is subtracted.
            double l_now =  (DateTime.UtcNow - _epochStart).TotalSeconds;
            
            if (p_useOffset)
            {
                return (int)l_now - m_timestampOffset;
            }
            else
            {
                return (int)l_now;
            }
        }

        public static double TimestampDouble(bool p_useOffset = true)
        {
            // Same as Timestamp, but it keeps fractional seconds and never truncates.
            double l_now = (DateTime.UtcNow - _epochStart).TotalSeconds;

            if (p_useOffset)
            {
                return l_now - m_timestampOffset;
            }
            return l_now;
        }
        /// <summary>
        ///     Offset (in sec) to get the server time from the device time: server_time = device_time - m_timestampOffset
        /// </summary>
        public static int m_timestampOffset = 0;

		/// <summary>
		/// Fisher–Yates shuffle done in place: n walks down from Count-1 to 1, and each element n
		/// is swapped with a random index from 0 to n. Lists with fewer than two items are left
		/// unchanged. This uses System.Random, so SetRandomSeed has no effect on it.
		/// </summary>
		public static void Shuffle<T>(IList<T> list)
		{
			var rng = new System.Random();

			int n = list.Count;
			while (n > 1)
			{
				n--;
				int k = rng.Next(n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}

		public static string FormatException(Exception p_ex)
		{
			return p_ex.ToString();
		}

        public static float NavMeshDistance(Vector3 p_positionA, Vector3 p_positionB)
        {
            if (_path == null)
                _path = new NavMeshPath();

            // Overwrites the shared _path. The distance sums the straight segments from
            // p_positionA to the first corner and then from corner to corner. When no corners are
            // found, the result is 0.
            NavMesh.CalculatePath(p_positionA, p_positionB, NavMesh.AllAreas, _path);

            float l_distance = 0;
            Vector3[] l_corners = _path.corners;
            if (l_corners.Length > 0)
            {
                l_distance += Vector3.Distance(p_positionA, l_corners[0]);
                for (int i = 1; i < l_corners.Length; ++i)
                {
                    l_distance += Vector3.Distance(l_corners[i - 1], l_corners[i]);
                }
            }

            return l_distance;
        }

        public static Vector3 ParseVector3(string p_vector3Str)
        {
            //Eat the "( )"
            string[] l_vectorStrArray = p_vector3Str.Substring(1, p_vector3Str.Length - 2).Split(',');

            // The first and last characters are removed without checking, so "(1, 2, 3)" splits
            // into "1", " 2", " 3". Any other part count gives Vector3.zero, and a part that is
            // not a number makes float.Parse throw.
            if (l_vectorStrArray.Length == 3)
            {
                float x = float.Parse(l_vectorStrArray[0]);
                float y = float.Parse(l_vectorStrArray[1]);
                float z = float.Parse(l_vectorStrArray[2]);

                Vector3 vector = new Vector3(x, y, z);

                return vector;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Returns false when the part count differs from p_order, with p_components set to null.
        /// When the count matches, a failed part still returns false, but the loop finishes and
        /// leaves 0 in that component.
        /// </summary>
        static bool CheckVectorString(string p_vectorStr, int p_order, out float[] p_components)
        {
            bool l_checkString = true;

            //Eat the "( )"
            string[] l_vectorStrArray = p_vectorStr.Substring(1, p_vectorStr.Length - 2).Split(',');

            if (l_vectorStrArray.Length == p_order)
            {
                p_components = new float[p_order];
                for (int i = 0; i < p_order; ++i)
                {
                    if (!float.TryParse(l_vectorStrArray[i], out p_components[i]))
                        l_checkString = false;
                }
            }
            else
            {
                l_checkString = false;
                p_components = null;
            }

            return l_checkString;
        }

        /// <summary>
        /// Reads a Vector2 written as "(x, y)" (Vector2.ToString); false for any other text.
        /// </summary>
        public static bool TryParseVector2(string p_vector2Str, out Vector2 p_vector)
        {
            float[] l_components;
            p_vector = Vector2.zero;
            // IsBracketed runs first, so CheckVectorString never sees text shorter than two
            // characters or text without enclosing brackets.
            if (IsBracketed(p_vector2Str) && CheckVectorString(p_vector2Str, 2, out l_components))
            {
                p_vector = new Vector2(l_components[0], l_components[1]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a Vector3 written as "(x, y, z)" (Vector3.ToString); false for any other text.
        /// </summary>
        public static bool TryParseVector3(string p_vector3Str, out Vector3 p_vector)
        {
            float[] l_components;
            p_vector = Vector3.zero;
            if (IsBracketed(p_vector3Str) && CheckVectorString(p_vector3Str, 3, out l_components))
            {
                p_vector = new Vector3(l_components[0], l_components[1], l_components[2]);
                return true;
            }
            return false;
        }

        // CheckVectorString eats the "( )", so shorter or other text is not a vector.
        static bool IsBracketed(string p_str)
        {
            return p_str != null && p_str.Length >= 2 && p_str[0] == '(' && p_str[p_str.Length - 1] == ')';
        }

        /// <summary>
        /// Resamples a path so that consecutive points are at most about p_distanceMaxBetweenPoint
        /// apart and snapped to the NavMesh. Inputs with fewer than two points leave p_result
        /// empty. Every point except the copied last one is raised 0.05 on y.
        /// </summary>
        public static void NormalizePath(Vector3[] p_position, ref List<Vector3> p_result, int p_maxPoint = 50, float p_distanceMaxBetweenPoint = 2.0f)
        {
            p_result.Clear();
            if (p_position.Length > 1)
            {
                Vector3 l_offset = new Vector3(0, 0.05f, 0);

                //Pushing the starting point
                p_result.Add(p_position[0] + l_offset);

                float l_step = 0.01f;
                int listCount = 0;
                // At most 100 samples are taken at t steps of 0.01. Sampling stops once p_maxPoint
                // points are stored, and the end point is then added, so the result can hold
                // p_maxPoint + 1 points.
                for (float t = 0.0f; t < 1.0f && p_result.Count < p_maxPoint; t += l_step)
                {
                    // listCount always indexes the last point added, so a sample is added only
                    // once it lies farther than the limit from that point.
                    if (Vector3.Distance(p_result[listCount], iTween.PointOnPath(p_position, t)) > p_distanceMaxBetweenPoint)
                    {
                        NavMeshHit l_hit;
                        // The sample is snapped to the nearest NavMesh position within 4 units. If
                        // none is found the sample is dropped, and later samples are still
                        // measured from the same last point.
                        if (NavMesh.SamplePosition(iTween.PointOnPath(p_position, t), out l_hit, 4, NavMesh.AllAreas))
                        {
                            p_result.Add(l_hit.position + l_offset);
                            listCount++;
                        }
                    }
                }

                //Pushing the ending point
                p_result.Add(p_position[p_position.Length - 1]);
            }
        }

        /// <summary>
        /// Points the in polygon.
        /// </summary>
        /// <returns><c>true</c>, if in polygon was pointed, <c>false</c> otherwise.</returns>
        /// <param name="p_point">P_point.</param>
        /// <param name="p_polygon">P_polygon.</param>
        public static bool PointInPolygon(Vector3 p_point, Vector3[] p_polygon)
        {
            // Even-odd ray test in the XZ plane; y is ignored. j trails i, starting at the last
            // vertex, so the closing edge is included. Each edge crossing the point's z to the
            // left of it flips inside. For the square (0,0),(2,0),(2,2),(0,2) and point (1,1),
            // only the x=0 edge counts, so the point is inside. An empty array gives false.
            int j = p_polygon.Length - 1;
            bool inside = false;
            for (int i = 0; i < p_polygon.Length; j = i++)
            {
                if (((p_polygon[i].z < p_point.z && p_polygon[j].z >= p_point.z) || (p_polygon[j].z < p_point.z && p_polygon[i].z >= p_point.z)) &&
                    (p_polygon[i].x + (p_point.z - p_polygon[i].z) / (p_polygon[j].z - p_polygon[i].z) * (p_polygon[j].x - p_polygon[i].x) < p_point.x))
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Points the inside mesh.
        /// </summary>
        /// <returns><c>true</c>, if inside mesh was pointed, <c>false</c> otherwise.</returns>
        /// <param name="p_point">P_point.</param>
        /// <param name="p_mesh">P_mesh.</param>
        public static bool PointInsideMesh(Vector3 p_point, Mesh p_mesh)
        {
            // Returns true at the first triangle that PointInTriangle accepts. A mesh with no
            // triangles gives false.
            int l_nbTriangles = p_mesh.triangles.Length;
            for (int l_index = 0; l_index < l_nbTriangles; l_index += 3)
            {
                Vector3 l_pointTriangle1 = p_mesh.vertices[p_mesh.triangles[l_index]];
                Vector3 l_pointTriangle2= p_mesh.vertices[p_mesh.triangles[l_index + 1]];
                Vector3 l_pointTriangle3 = p_mesh.vertices[p_mesh.triangles[l_index + 2]];

                if (PointInTriangle(p_point, l_pointTriangle1, l_pointTriangle2, l_pointTriangle3))
                {
                    return true; 
                }
            }
            return false;
        }


        /// <summary>
        /// The point is compared with raw vertex positions, so it must be in the mesh's local
        /// space. It counts as inside only if it is not on the positive side of any triangle's
        /// plane, where the plane's direction follows the triangle's vertex order. A mesh with no
        /// triangles gives true.
        /// </summary>
        public static bool IsPointInside(Vector3 aLocalPoint, Mesh aMesh)
        {
            var verts = aMesh.vertices;
            var tris = aMesh.triangles;
            var tCount = tris.Length / 3;
            for (int i = 0; i < tCount; i++)
            {
                var v0 = verts[tris[i * 3 + 0]];
                var v1 = verts[tris[i * 3 + 1]];
                var v2 = verts[tris[i * 3 + 2]];
                var pl = new Plane(v0, v1, v2);
                if (pl.GetSide(aLocalPoint))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Points the in triangle.
        /// </summary>
        /// <returns><c>true</c>, if in triangle was pointed, <c>false</c> otherwise.</returns>
        public static bool PointInTriangle(Vector3 p_point, Vector3 p_A, Vector3 p_B, Vector3 p_C)
        {
            // The point is inside when it lies on the same side of each edge as the opposite
            // vertex. A point exactly on an edge counts as inside.
            if ((SameSide(p_point, p_A, p_B, p_C) && SameSide(p_point, p_B, p_A, p_C) && SameSide(p_point, p_C, p_A, p_B)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// p1 and p2 are on the same side of line ab when their cross products with ab point the
        /// same way (dot &gt;= 0). A point on the line counts as the same side.
        /// </summary>
        private static bool SameSide(Vector3 p1, Vector3 p2, Vector3 a, Vector3 b)
        {
            var cp1 = Vector3.Cross(b - a, p1 - a);
            var cp2 = Vector3.Cross(b - a, p2 - a);
            if (Vector3.Dot(cp1, cp2) >= 0)
                return true;
            else 
                return false;
        }
            
        /// <summary>
        /// A coroutine, so it does nothing until it is passed to StartCoroutine. The change happens
        /// after the current frame has rendered.
        /// </summary>
        public static System.Collections.IEnumerator SetActiveAtEndOfFrame(GameObject go, bool activate)
        {
            yield return new WaitForEndOfFrame();
            go.SetActive(activate);
        }


        public static System.Collections.IEnumerator DestroyAfterAnimationEnd(Animation anim)
        {
            if (anim != null)
            {
                // Waits at least one frame even when the animation is already stopped, then checks
                // isPlaying once per frame. It destroys the whole GameObject, not only the
                // Animation component.
                do
                {
                    yield return null;
                }
                while (anim.isPlaying);

                GameObject.Destroy(anim.gameObject);
            }
        }

        /// <summary>
        /// Hash
        /// </summary>
        private const int START_HASH = 17;
        private const int HASH_MODIFIER = 23;


		public static int Hash(params object[] args)
		{
			int hash = START_HASH;

			for (int i = 0; i < args.Length; i++)
			{
				var arg = args[i];
				if (arg != null)
				{
					// Null arguments are skipped, so Hash(a, null) equals Hash(a). Overflow wraps
					// silently in the default unchecked context. For example, Hash(1, 2) =
					// 23*(23*17+1)+2 = 9018.
					hash = HASH_MODIFIER * hash + arg.GetHashCode();
				}
			}
			return hash;
		}

		public static void SetRandomSeed(int seed)
		{
			// Seeds only Unity's global random generator. Shuffle uses System.Random and is not
			// affected.
			UnityEngine.Random.seed = seed;
		}

        /// <summary>
        /// Gets the resursively merge I dictionary.
        /// </summary>
        /// <returns>The resursively merge I dictionary.</returns>
        /// <param name="source">Source dictionnary that will be updated.</param>
        /// <param name="update">Update dictionnary.</param>
        public static System.Collections.IDictionary ResursivelyMergeIDictionary(System.Collections.IDictionary source, System.Collections.IDictionary update)
        {
            // Modifies source in place and returns it. When source is null, update itself is
            // returned. Every key in update must be a string, or the foreach cast throws. For
            // example, {a:{x:1,y:2}, b:3} merged with {a:{y:5}, c:4} gives {a:{x:1,y:5}, b:3,
            // c:4}.
            if (source != null)
            {
                System.Collections.IDictionary l_updated = source;
                foreach (string l_key in update.Keys)
                {
                    if (l_updated.Contains(l_key))
                    {
                        // Recursion happens only when both sides hold a dictionary. Otherwise the
                        // update value replaces the old one, even when that replaces a dictionary.
                        if (l_updated[l_key] is System.Collections.IDictionary && update[l_key] is System.Collections.IDictionary)
                        {
                            l_updated[l_key] = ResursivelyMergeIDictionary((System.Collections.IDictionary)l_updated[l_key], (System.Collections.IDictionary)update[l_key]);
                        }
                        else
                        {
                            l_updated[l_key] = update[l_key];
                        }
                    }
                    else
                    {
                        l_updated.Add(l_key, update[l_key]);
                    }
                }
                return l_updated;
            }

            return update;
        }

        /// <summary>
        /// Logs only leaf values, without their keys, in the dictionary's enumeration order. Nested
        /// dictionaries are flattened into the same log sequence.
        /// </summary>
        public static void DisplayRecursively(System.Collections.IDictionary dicToDisplay)
        {
            if (dicToDisplay != null)
            {
                foreach (string l_key in dicToDisplay.Keys)
                {
                    if (dicToDisplay[l_key] is System.Collections.IDictionary)
                    {
                        DisplayRecursively((System.Collections.IDictionary)dicToDisplay[l_key]);
                    }
                    else
                    {
                        Debug.Log(dicToDisplay[l_key]);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to s rather than replacing it, without indentation. For example, {a:1, b:{c:2}}
        /// adds "a : 1\nb : {\nc : 2\n}\n".
        /// </summary>
        public static void DisplayDictionaryString(ref string s, System.Collections.IDictionary dicToDisplay)
        {
            if (dicToDisplay != null)
            {
                foreach (string l_key in dicToDisplay.Keys)
                {
                    if (dicToDisplay[l_key] is System.Collections.IDictionary)
                    {
                        s += l_key + " : {\n";
                        DisplayDictionaryString(ref s, (System.Collections.IDictionary)dicToDisplay[l_key]);
                        s += "}\n";
                    }
                    else
                    {
                        s += l_key + " : " + dicToDisplay[l_key] + "\n";
                    }
                }
            }
        }

        /// <summary>
        /// Recursively search inside child for the transform
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Transform FindTransform(Transform parent, string name)
        {
            // Depth-first search that checks the node itself before its children. It returns the
            // first match in child order, compares names exactly and case-sensitively, and returns
            // null when nothing matches.
            if (parent.name.Equals(name))
            {
                return parent;
            }

            for (int i = 0; i < parent.childCount; ++i)
            {
                var l_childTransform = parent.GetChild(i);
                var l_foundTransform = FindTransform(l_childTransform, name);
                if (l_foundTransform != null)
                {
                    return l_foundTransform;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the children renderers state.
        /// </summary>
        /// <param name="p_parent">P_parent.</param>
        /// <param name="p_state">If set to <c>true</c> p_state.</param>
        public static void ToggleRenderersOfChildren(GameObject p_parent, bool p_state)
        {
            // By default GetComponentsInChildren includes p_parent itself and skips inactive
            // objects, so renderers under inactive children keep their state.
            Renderer[] l_parentRenderers = p_parent.GetComponentsInChildren<Renderer>();
            foreach (Renderer l_renderer in l_parentRenderers)
            {
                l_renderer.enabled = p_state;
            }
        }
        /// <summary>
        /// Converts an int to a DateTime (seconds).
        /// </summary>
        /// <returns>The epoch to date time.</returns>
        /// <param name="p_unixTime">Unix time.</param>
        public static DateTime LinuxEpochToDateTime(int p_unixTime)
        {
            // Reverses DateTimeToTimestamp for whole seconds: 0 gives 1970-01-01 00:00:00 UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(p_unixTime);
        }

        public static long DateTimeToTimestamp(System.DateTime p_input)
        {
            // DateTime subtraction ignores Kind, so a local time is measured as if it were UTC.
            // The long cast drops fractional seconds.
            return (long)(p_input - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static void OpenURL(string p_url)
        {
            Application.OpenURL(p_url);
        }

        public static string GetEnumDescription(Enum p_value)
        {
            // Looks up the enum field whose name is the value's ToString. It returns the first
            // DescriptionAttribute text, or the plain name when there is none.
            FieldInfo fi = p_value.GetType().GetField(p_value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return p_value.ToString();
            }
        }
        public static string GetHexStringFromColor(Color p_color)
        {
            // Alpha is dropped, and each channel is scaled to 0–255 with truncation, so Color(1,
            // 0.5, 0) becomes "#FF7F00".
            string l_output = String.Format("#{0:X2}{1:X2}{2:X2}", (int)(p_color.r * 255), (int)(p_color.g * 255), (int)(p_color.b * 255));

            return l_output;
        }

        public static string GetColorString(Color p_color, string p_text)
        {
            // Wraps the text in a Unity rich-text colour tag, for example
            // "<color=#FF0000>text</color>" for red.
            string l_output = "<color=" + GetHexStringFromColor(p_color) + ">" + p_text + "</color>";

            return l_output;
        }
        public static XmlNode FindChildNode(XmlNode p_parent, string p_name)
        {
            // Checks only direct children and returns the first whose qualified Name matches, or
            // null.
            for (XmlNode l_child = p_parent.FirstChild; l_child != null; l_child = l_child.NextSibling)
            {
                if (l_child.Name.Equals(p_name))
                {
                    return l_child;
                }
            }
            return null;
        }

        public static XmlElement FindMainActivityNode(XmlNode p_parent)
        {
            for (XmlNode l_child = p_parent.FirstChild; l_child != null; l_child = l_child.NextSibling)
            {
                // Only each activity's first child is checked. An activity whose intent-filter is
                // not its first child is skipped.
                if (l_child.Name.Equals("activity") && l_child.FirstChild != null && l_child.FirstChild.Name.Equals("intent-filter"))
                {
                    return l_child as XmlElement;
                }
            }
            return null;
        }

        public static XmlElement FindElementWithAndroidName(string p_name, string p_androidName, string p_ns, string p_value, XmlNode p_parent)
        {
            for (XmlNode l_child = p_parent.FirstChild; l_child != null; l_child = l_child.NextSibling)
            {
                // Matches on both the node name and the attribute's value in namespace p_ns. It
                // searches only direct children and returns the first match, or null.
                if (l_child.Name.Equals(p_name) && l_child is XmlElement && (l_child as XmlElement).GetAttribute(p_androidName, p_ns) == p_value)
                {
                    return l_child as XmlElement;
                }
            }
            return null;
        }
    }
}
