using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using System.Globalization;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Support
{
    
    public Support()
    {
    }

    /// <summary>
    /// Returns a string with the full name eg. name1/name2/name3
    /// for the specified transform based on its transform hierarchy.
    /// </summary>
    public static string BuildFullName(Transform transform, string separator)
    {
        StringBuilder sb = new StringBuilder();

        while (transform.parent != null)
        {
            sb.Insert(0, transform.name);
            sb.Insert(0, separator);
            transform = transform.parent;
        }

        sb.Insert(0, transform.name);

        return sb.ToString();
    }

    public static Bounds CalculateBounds(GameObject go)
    {
        Renderer[] renders = go.GetComponentsInChildren<Renderer>();
        Bounds resultBounds = new Bounds();
        for (int goIndex = 0; goIndex < renders.Length; goIndex++)
        {
            if (goIndex == 0)
            {
                resultBounds = renders[goIndex].bounds;
            }
            else
            {
                resultBounds.Encapsulate(renders[goIndex].bounds);
            }
        }

        return resultBounds;
    }

    /// <summary>
    /// Calculates the bounds recursively from the specified transforms.
    /// </summary>
    public static Bounds CalculateBounds(Transform[] __transforms)
    {
        Bounds resultBounds = new Bounds();
        bool first = true;

        for (int i = 0; i < __transforms.Length; i++)
        {
            Renderer[] renders = __transforms[i].GetComponentsInChildren<Renderer>();
            for (int goIndex = 0; goIndex < renders.Length; goIndex++)
            {
                if (first)
                {
                    first = false;
                    resultBounds = renders[goIndex].bounds;
                }
                else
                {
                    resultBounds.Encapsulate(renders[goIndex].bounds);
                }
            }
        }

        return resultBounds;
    }

    public static Bounds CalculateBounds(GameObject[] __gos)
    {
        Bounds resultBounds = new Bounds();
        bool first = true;
        for (int i = 0; i < __gos.Length; i++)
        {
            Renderer[] renders = __gos[i].GetComponentsInChildren<Renderer>();
            for (int goIndex = 0; goIndex < renders.Length; goIndex++)
            {

                if (first)
                {
                    resultBounds = renders[goIndex].bounds;
                    first = false;
                }
                else
                {
                    resultBounds.Encapsulate(renders[goIndex].bounds);
                }
            }
        }

        return resultBounds;
    }

    /// <summary>
    /// Clamps each component of __source to __min and __max.
    /// </summary>
    public static Vector3 ClampVector (Vector3 __source, Vector3 __min, Vector3 __max)
    {
        Vector3 result = Vector3.zero;

        result.x = Mathf.Clamp(__source.x, __min.x, __max.x);
        result.y = Mathf.Clamp(__source.y, __min.y, __max.y);
        result.z = Mathf.Clamp(__source.z, __min.z, __max.z);

        return result;
    }

    public static Vector3 DirectionXZ(Vector3 __from, Vector3 __to)
    {
        Vector3 direction = __to - __from;
        direction.y = 0;
        return direction;
    }


    public static void NormalMapToInternal(Color[] pixels)
    {
        for (int i = 0; i < pixels.Length; i++)
        {
            Color sourcePixel = pixels[i];
            Vector3 n = Vector3.zero;

            n.x = (sourcePixel.a * 2) - 1;
            n.y = (sourcePixel.g * 2) - 1;
            n.z = Mathf.Sqrt(1 - (n.x * n.x) - (n.y * n.y));

            pixels[i] = new Color(n.x * 0.5f + 0.5f, n.y * 0.5f + 0.5f, n.z * 0.5f + 0.5f, 1.0f);
        }
    }


    /// <summary>
    /// Converts a string of the format "x y z w" to a Quaternion.
    /// </summary>
    public static Quaternion StringToQuaternion(string __quaternionString)
    {
        Quaternion q = new Quaternion();
        string[] quaternionTokens = __quaternionString.Trim().Split();

        if (quaternionTokens.Length > 0)
            float.TryParse(quaternionTokens[0].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out q.x);

        if (quaternionTokens.Length > 1)
            float.TryParse(quaternionTokens[1].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out q.y);

        if (quaternionTokens.Length > 2)
            float.TryParse(quaternionTokens[2].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out q.z);

        if (quaternionTokens.Length > 3)
            float.TryParse(quaternionTokens[3].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out q.w);

        return q;
    }

    public static void NormalMapFromInternal(Color[] pixels)
    {
        for (int i = 0; i < pixels.Length; i++)
        {
            Color sourcePixel = pixels[i];

            Color newPixel = new Color();
            newPixel.r = sourcePixel.g;
            newPixel.g = sourcePixel.g;
            newPixel.b = sourcePixel.g;
            newPixel.a = sourcePixel.r;
            pixels[i] = newPixel;
        }
    }


    /// <summary>
    /// Creates a new object with the specified Component type.
    /// </summary>
    public static T CreateObject<T>() where T : Component
    {
        GameObject go = new GameObject(typeof(T).ToString());
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Creates a new object with the specified type and name.
    /// </summary>
    public static T CreateObject<T>(string __name) where T : Component
    {
        GameObject go = new GameObject(typeof(T).ToString());
        go.name = __name;
        return go.AddComponent<T>();
    }

    public static T[] FindObjectsOfType<T>() where T : Component
    {
        Object[] foundObjects = Object.FindObjectsOfType(typeof(T));
        return System.Array.ConvertAll<Object, T>(foundObjects, CastObject<T>);
    }

    public static T FindObjectOfType<T>() where T : Component
    {
        return Object.FindObjectOfType(typeof(T)) as T;
    }

    public static T FindObjectOfType<T>(string name) where T : Component
    {
        Object[] all = Object.FindObjectsOfType(typeof(T));
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i].name == name)
            {
                return all[i] as T;
            }
        }
        return null;
    }

    /// <summary>
    /// Ignores the layer collision.
    /// </summary>
    public static void IgnoreLayerCollision(string layer1, string layer2)
    {
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer(layer1), LayerMask.NameToLayer(layer2));
    }

    /// <summary>
    /// Determines whether a point is inside the specified box.
    /// </summary>
    public static bool InsideBox(Vector3 __min, Vector3 __max, Vector3 __point)
    {
        if (__point.x > __min.x && __point.x < __max.x &&
            __point.y > __min.y && __point.y < __max.y &&
            __point.z > __min.z && __point.z < __max.z)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Converts a point in GUI coordinates to screen coordinates.
    /// </summary>
    public static Vector3 GUIToScreenPoint(Vector3 __guiPoint)
    {
        Vector3 point = __guiPoint;
        point.y = Screen.height - point.y;
        return point;
    }

    /// <summary>
    /// Converts a string of the format "x y" to a Vector2.
    /// </summary>
    public static Vector2 StringToVector2 (string __vectorString)
    {
        Vector2 v = Vector2.zero;
        string[] vectorTokens = __vectorString.Trim().Split();

        if (vectorTokens.Length > 0)
            float.TryParse(vectorTokens[0].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out v.x);

        if (vectorTokens.Length > 1)
            float.TryParse(vectorTokens[1].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out v.y);
        
        return v;
    }

    /// <remarks>
    /// Use CultureInfo.InvariantCulture to format floating point numbers consistently.
    /// </remarks>
    public static string QuaternionToString (Quaternion __quaternion)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", __quaternion.x, __quaternion.y, __quaternion.z, __quaternion.w);
    }

    public static string QuaternionToString (Quaternion __quaternion, int __decimals)
    {
        return __quaternion.x.ToString("F" + __decimals, CultureInfo.InvariantCulture) + " " +
                __quaternion.y.ToString("F" + __decimals, CultureInfo.InvariantCulture) + " " +
                __quaternion.z.ToString("F" + __decimals, CultureInfo.InvariantCulture) + " " +
                __quaternion.w.ToString("F" + __decimals, CultureInfo.InvariantCulture);
    }

    public static string Vector2ToString (Vector2 __vector)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", __vector.x, __vector.y);
    }

    public static string Vector2ToString (Vector2 __vector, int __decimals)
    {
        return __vector.x.ToString("F" + __decimals, CultureInfo.InvariantCulture) + " " +
                __vector.y.ToString("F" + __decimals, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts a string of the format "x y z" to a Vector3.
    /// </summary>
    public static Vector3 StringToVector3(string __vectorString)
    {
        Vector3 v = Vector3.zero;
        string[] vectorTokens = __vectorString.Trim().Split();

        if (vectorTokens.Length > 0)
            float.TryParse(vectorTokens[0].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out v.x);

        if (vectorTokens.Length > 1)
            float.TryParse(vectorTokens[1].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out v.y);

        if (vectorTokens.Length > 2)
            float.TryParse(vectorTokens[2].Trim(),
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo,
                out v.z);

        return v;
    }

    /// <summary>
    /// Formats the time.
    /// </summary>
    public static string FormatTime(float __time)
    {
        int minutes = Mathf.FloorToInt(__time / 60F);
        int seconds = Mathf.FloorToInt(__time - minutes * 60);
        int milliseconds = Mathf.FloorToInt((__time - (seconds + minutes * 60)) * 100);
        string result = string.Format("{0:D2}:{1:D2}:{2:D2}", minutes, seconds, milliseconds);
        return result;
    }

    /// <summary>
    /// Returns the value of dateTime in string representation.
    /// </summary>
    public static string DateTimeToString(System.DateTime dateTime)
    {
        return dateTime.Ticks.ToString();
    }

    /// <summary>
    /// Converts a string representation to a DateTime.
    /// </summary>
    public static DateTime StringToDateTime(string source)
    {
        return new DateTime(long.Parse(source));
    }

    /// <summary>
    /// Converts a Vector3 to a string representing this vector.
    /// </summary>
    /// <remarks>
    /// Use CultureInfo.InvariantCulture to format floating point numbers consistently.
    /// </remarks>
    public static string Vector3ToString(Vector3 __vector)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", __vector.x, __vector.y, __vector.z);
    }

    /// <summary>
    /// Converts a Vector3 to a string representing this vector,
    /// allowing to specify a precision number of decimals.
    /// </summary>
    public static string Vector3ToString(Vector3 __vector, int __decimals)
    {
        return __vector.x.ToString("F" + __decimals, CultureInfo.InvariantCulture) + " " +
            __vector.y.ToString("F" + __decimals, CultureInfo.InvariantCulture) + " " +
            __vector.z.ToString("F" + __decimals, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Relaxing given transforms in the xz-plane until they all have __minDistance distance.
    /// __iterations controls the number of relaxing iterations.
    /// </summary>
    public static void Relax(Transform[] __transforms, float __minDistance, int __iterations)
    {
        for (int iterations = 0; iterations < __iterations; iterations++)
        {
            for (int i = 0; i < __transforms.Length; i++)
            {
                for (int j = i + 1; j < __transforms.Length; j++)
                {
                    Transform t1 = __transforms[i];
                    Transform t2 = __transforms[j];

                    Vector3 diff = t2.position - t1.position;
                    diff.y = 0;
                    if (diff.sqrMagnitude < __minDistance * __minDistance)
                    {

                        float diffMag = diff.magnitude;
                        float moveDist = (__minDistance - diffMag) / 2f;

                        // Choose random direction in xz plane
                        Vector3 dir = Random.insideUnitCircle;
                        dir.z = dir.y;
                        dir.y = 0;
                        if (diffMag > 0)
                        {
                            // Normalize vector
                            dir = diff / diffMag;
                        }

                        t1.position -= dir * moveDist;
                        t2.position += dir * moveDist;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Relaxing given transforms in 2D space until they all have __minDistance distance.
    /// __iterations controls the number of relaxing iterations.
    /// </summary>
    public static void RelaxXZ(Transform[] __transforms, float __minDistance, int __iterations)
    {
        for (int iterations = 0; iterations < __iterations; iterations++)
        {
            for (int i = 0; i < __transforms.Length; i++)
            {
                for (int j = i + 1; j < __transforms.Length; j++)
                {
                    Transform t1 = __transforms[i];
                    Transform t2 = __transforms[j];

                    Vector3 diff = t2.position - t1.position;
                    diff.y = 0;
                    if (diff.sqrMagnitude < __minDistance * __minDistance)
                    {

                        float diffMag = diff.magnitude;
                        float moveDist = (__minDistance - diffMag) / 2f;

                        // Choose random direction in xz plane
                        Vector3 dir = Random.insideUnitCircle;
                        dir.z = dir.y;
                        dir.y = 0;
                        if (diffMag > 0)
                        {
                            // Normalize vector
                            dir = diff / diffMag;
                        }

                        t1.position -= dir * moveDist;
                        t2.position += dir * moveDist;
                    }
                }

                Vector3 position = __transforms[i].position + Vector3.up;
                Ray ray = new Ray(position, Vector3.down);
                RaycastHit hit;
                position.y = Physics.Raycast(ray, out hit, 300.0f) ? hit.point.y : __transforms[i].position.y;
                __transforms[i].position = position;
            }
        }
    }

    /// <summary>
    /// Aligns (spreads) given transforms in __direction by casting rays in the said direction.
    /// __offset controls the starting position of the rays.
    /// </summary>
    public static void Ground(Transform[] __transforms, Vector3 __direction, float __offset)
    {
        __direction.Normalize();
        for (int i = 0; i < __transforms.Length; i++)
        {
            Transform t = __transforms[i];
            Ray ray = new Ray(t.position + __direction * __offset, __direction);
            RaycastHit hit;
            if (Physics.Raycast(ray,out hit))
            {
                t.position = hit.point;
            }
        }
    }

    /// <summary>
    /// Gets all components where their GameObject have the specified name.
    /// </summary>
    public static T[] GetChildrenWithName<T>(GameObject __go, string __name) where T : Component
    {
        List<T> ts = new List<T>();
        T[] all = __go.GetComponentsInChildren<T>();
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i].name == __name)
            {
                ts.Add(all[i]);
            }
        }
        return ts.ToArray();
    }


    /// <summary>
    /// Returns all components of Type T in the GameObject and
    /// each of its child GameObjects.
    /// </summary>
    public static T[] GetComponentsInChildren<T>(GameObject __go) where T : Component
    {
        Component[] cc = __go.GetComponentsInChildren(typeof(T));
        T[] result = System.Array.ConvertAll<Component, T>(cc, CastComponent<T>);
        return result;
    }

    /// <summary>
    /// Returns Component T in any of the parent GameObjects.
    /// </summary>
    public static T GetComponentInParents<T>(GameObject __go) where T : Component
    {
        for (Transform t = __go.transform.parent; t != null; t = t.parent)
        {
            T o = t.GetComponent<T>();
            if (o != null)
            {
                return o;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the Bezier points from the control points.
    /// __controlPoints controls the actual Bezier curve and is usually < Numer of points
    /// </summary>
    public static Vector3[] BuildBezier(Vector3[] __controlPoints)
    {
        if (__controlPoints.Length < 4)
        {
            return new Vector3[0];
        }

        List<Vector3> ps = new List<Vector3>();
        for (int i = 0; i <= __controlPoints.Length - 4; i += 3)
        {
            Vector3 p1 = __controlPoints[i];
            Vector3 p2 = __controlPoints[i + 1];
            Vector3 p3 = __controlPoints[i + 2];
            Vector3 p4 = __controlPoints[i + 3];

            for (float t = 0; t <= 1.01f; t += 0.02f)
            {
                Vector3 point = (1 - t) * (1 - t) * (1 - t) * p1;
                point += 3 * (1 - t) * (1 - t) * t * p2;
                point += 3 * (1 - t) * t * t * p3;
                point += t * t * t * p4;

                ps.Add(point);
            }
        }
        return ps.ToArray();
    }

    
    /// <summary>
    /// Builds Bezier points from the path points.
    /// __startTangent and __endTangent control the directions at the path ends.
    /// __smoothness scales the tangents between path points.
    /// </summary>
    public static Vector3[] BuildBezierFromPath (Vector3[] __pathPoints, Vector3 __startTangent, Vector3 __endTangent, float __smoothness)
    {
        if (__pathPoints.Length < 2)
        {
            return new Vector3[0];
        }

        List<Vector3> result = new List<Vector3>();

        Vector3 leftTangent = __startTangent;
        for (int i = 0; i < __pathPoints.Length - 1; i++)
        {
            Vector3 p1 = __pathPoints[i];
            Vector3 p2 = __pathPoints[i + 1];

            Vector3 tangent = p2 - p1;
            float d = tangent.magnitude * __smoothness;

            // Path start and end direction correction.
            if (leftTangent.sqrMagnitude > 0.0001f)
            {
                leftTangent = leftTangent.normalized * d;
            }

            Vector3 cp1 = p1 + leftTangent;

            // We need to look at next two sibling points in the path.
            Vector3 rightTangent = __endTangent;

            if (i + 2 < __pathPoints.Length)
            {
                rightTangent = __pathPoints[i + 2] - p2;
                // We use the average of the tangents direction
                // as the control point.
                rightTangent = ((rightTangent.normalized + tangent.normalized) / 2.0f).normalized * d;
            }

            Vector3 cp2 = p2 - rightTangent;

            const float step = 0.02f;

            // Update the start left tangent for the next iteration

            leftTangent = rightTangent;

            for (float t = 0; t <= 1.01f; t += step)
            {
                // sampling points on Bezier curve:
                // B(t) = (1-t)3 * P0 + 3 * (1-t)2 * t * P1 + 3(1-t) * t2 * P2 + t3 * P3, 0 < t < 1  
                Vector3 point  = (1 - t) * (1 - t) * (1 - t) * p1;
                point += 3 * (1 - t) * (1 - t) * t * cp1;
                point += 3 * (1 - t) * t * t * cp2;
                point += t * t * t * p2;

                result.Add(point);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Builds a mesh that consists of multiple meshes
    /// by merging them into a single mesh. This merging
    /// is based on the fact that the same vertex positions
    /// will share the same vertices.
    /// </summary>
    public static void BuildMergedMeshData(Mesh __mesh, out Vector3[] __vertices, out int[] __triangles)
    {
        Vector3[] srcVertices = __mesh.vertices;
        int[] srcTriangles = __mesh.triangles;

        // We need to work with strings for the vertex index map because
        // Vector3 instances will not equal due to rounding errors.
        const int c_decimals = 5;
        Dictionary<string, int> vertexIndexMap = new Dictionary<string, int>();

        // Use a list for collecting all shared vertices
        List<Vector3> mergedVertices = new List<Vector3>();

        for (int i = 0; i < srcVertices.Length; i++)
        {
            string key = Vector3ToString(srcVertices[i], c_decimals);
            if (!vertexIndexMap.ContainsKey(key))
            {
                // New shared position, add as new vertex
                vertexIndexMap.Add(key, mergedVertices.Count);
                mergedVertices.Add(srcVertices[i]);
            }
        }

        int[] remappedTriangleIndices = new int[srcTriangles.Length];
        for (int i = 0; i < srcTriangles.Length; i++)
        {
            // Get the position of the triangle vertex in old mesh
            string key = Vector3ToString(srcVertices[srcTriangles[i]], c_decimals);

            // Get the new index for the triangle vertex that will share the same position in new mesh
            int newIndex = vertexIndexMap[key];

            remappedTriangleIndices[i] = newIndex;
        }

        __vertices = mergedVertices.ToArray();
        __triangles = remappedTriangleIndices;
    }

    /// <summary>
    /// Builds a mesh that consists of multiple transforms and
    /// their respective mesh filters by merging them into a
    /// single mesh. This merging is based on the fact that
    /// the same vertex positions will share the same vertices.
    /// </summary>
    public static int BuildMergedMeshData(Transform[] __transforms, out Vector3[] __vertices, out int[] __triangles)
    {
        int count = 0;

        // We need to work with strings for the vertex index map because
        // Vector3 instances will not equal due to rounding errors.
        const int c_decimals = 5;
        Dictionary<string, int> vertexIndexMap = new Dictionary<string, int>();

        // Use a list for collecting all shared vertices
        List<Vector3> mergedVertices = new List<Vector3>();
        List<int> remappedTriangleIndices = new List<int>();

        for (int i = 0; i < __transforms.Length; i++)
        {
            // Get the merged mesh data from a mesh filter source
            MeshFilter[] mfs = __transforms[i].GetComponentsInChildren<MeshFilter>();
            for (int mfIndex = 0; mfIndex < mfs.Length; mfIndex++)
            {
                if (mfs[mfIndex].sharedMesh != null)
                { 
                    AppendMesh(mfs[mfIndex].sharedMesh, mfs[mfIndex].transform,
                        vertexIndexMap, mergedVertices, remappedTriangleIndices, c_decimals);
                    count++;
                }
            }

            // Get the merged mesh data from a skinned mesh renderer source
            SkinnedMeshRenderer[] smrs = __transforms[i].GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int smrIndex = 0; smrIndex < smrs.Length; smrIndex++)
            {
                if (smrs[smrIndex].sharedMesh != null)
                {
                    AppendMesh(smrs[smrIndex].sharedMesh, smrs[smrIndex].transform,
                        vertexIndexMap, mergedVertices, remappedTriangleIndices, c_decimals);
                    count++;
                }
            }
        }

        __vertices = mergedVertices.ToArray();
        __triangles = remappedTriangleIndices.ToArray();

        return count;
    }

    /// <summary>
    /// Appends the mesh data in terms of vertices and triangle indices into the existing
    /// vertex and triangle lists with accompanying index maps.
    /// </summary>
    /// <param name="__mesh">Source mesh to append to existing mesh being created</param>
    /// <param name="__transform">Source transform</param>
    /// <param name="__vertexIndexMap">The vertex index map that map unique vertex keys to indices. Each unique vertex can only be in the map one time.</param>
    /// <param name="__mergedVertices">The current merged vertices</param>
    /// <param name="__remappedTriangleIndices">The current merged triangle indices</param>
    /// <param name="__decimals">The precision in terms of decimals that is used when forming keys for vertices</param>
    public static void AppendMesh(Mesh __mesh, Transform __transform, Dictionary<string, int> __vertexIndexMap,
        List<Vector3> __mergedVertices, List<int> __remappedTriangleIndices, int __decimals)
    {
        Vector3 [] srcVertices = __mesh.vertices;
        int[] srcTriangles = __mesh.triangles;

        // Merge the vertices first
        for (int i = 0; i < srcVertices.Length; i++)
        {
            Vector3 worldVertex = __transform.TransformPoint(srcVertices[i]);

            // We need to work with strings for the vertex index map because
            // Vector3 instances will not equal due to rounding errors.
            string key = Vector3ToString(worldVertex, __decimals);

            if (!__vertexIndexMap.ContainsKey(key))
            {
                // New shared position, add as new vertex
                __vertexIndexMap.Add(key, __mergedVertices.Count);
                __mergedVertices.Add(worldVertex);
            }
        }

        for (int i = 0; i < srcTriangles.Length; i++)
        {
            // Get the position of the triangle vertex in old mesh
            Vector3 worldVertex = __transform.TransformPoint(srcVertices[srcTriangles[i]]);

            string key = Vector3ToString(worldVertex, __decimals);

            // Get the new index for the triangle vertex that will share the same position in new mesh
            int newIndex = __vertexIndexMap[key];

            __remappedTriangleIndices.Add(newIndex);
        }
    }

    /// <summary>
    /// Gets a mesh from the transform and its sub-graph.
    /// </summary>
    public static Mesh FindSharedMesh(Transform __transform)
    {
        Transform owner;
        return FindSharedMesh(__transform, out owner);
    }

    /// <summary>
    /// Gets a mesh from the transform and its sub-graph, together with
    /// its owner transform.
    /// </summary>
    public static Mesh FindSharedMesh(Transform __transform, out Transform __owner)
    {
        __owner = null;

        if (__transform == null)
        {
            return null;
        }

        MeshFilter mf = __transform.GetComponentInChildren<MeshFilter>();
        if (mf && mf.sharedMesh != null)
        {
            __owner = mf.transform;
            return mf.sharedMesh;
        }

        SkinnedMeshRenderer smr = __transform.GetComponentInChildren<SkinnedMeshRenderer>();
        if (smr && smr.sharedMesh != null)
        {
            __owner = smr.transform;
            return smr.sharedMesh;
        }

        return null;
    }

    /// <summary>
    /// Finds all shared meshes for all __transforms and their sub-graphs.
    /// </summary>
    public static Mesh[] FindSharedMeshes (Transform[] __transforms)
    {
        List<Mesh> meshes = new List<Mesh>();

        if (__transforms == null)
        {
            return meshes.ToArray();
        }

        for (int i = 0; i < __transforms.Length; i++)
        {
            MeshFilter[] mfs = __transforms[i].GetComponentsInChildren<MeshFilter>();
            
            for (int j = 0; j < mfs.Length; j++)
            {
                if (mfs[j].sharedMesh != null)
                {
                    meshes.Add(mfs[j].sharedMesh);
                }
            }

            SkinnedMeshRenderer[] smrs = __transforms[i].GetComponentsInChildren<SkinnedMeshRenderer>();

            for (int j = 0; j < smrs.Length; j++)
            {
                if (smrs[j].sharedMesh != null)
                {
                    meshes.Add(smrs[j].sharedMesh);
                }
            }
        }

        return meshes.ToArray();
    } 


    /// <summary>
    /// Calculates the distance between the positions of the two components.
    /// </summary>
    public static float Distance(Component __c1, Component __c2)
    {
        return Vector3.Distance(__c1.transform.position, __c2.transform.position);
    }

    /// <summary>
    /// Rotates with a constant speed towards the specified angle.
    /// </summary>
    public static Vector3 ConstantSlerp(Vector3 __from, Vector3 to, float angle)
    {
        float value = Mathf.Min(1, angle / Vector3.Angle(__from, to));
        return Vector3.Slerp(__from, to, value);
    }

    /// <summary>
    /// Project the vector using the specified plane normal.
    /// </summary>
    public static Vector3 ProjectOntoPlane(Vector3 v, Vector3 normal)
    {
        return v - Vector3.Project(v, normal);
    }

    /// <summary>
    /// Calculates the 2D line intersection of two line segments.
    /// </summary>
    public static bool LineIntersection(Vector2 __p1_start, Vector2 __p1_end, Vector2 __p2_start, Vector2 __p2_end)
    {
        Vector2 point;
        return LineIntersection(__p1_start, __p1_end, __p2_start, __p2_end, out point);
    }

    /// <summary>
    /// Calculates the 2D line intersection of two line segments.
    /// </summary>
    public static bool LineIntersection (Vector2 __p1_start, Vector2 __p1_end, Vector2 __p2_start, Vector2 __p2_end, out Vector2 __point)
    {
        Vector2 p = __p1_end - __p1_start;
        Vector2 q = __p2_end - __p2_start;

        Vector2 ps = __p1_start;
        Vector2 qs = __p2_start;

        if (p.sqrMagnitude < Epsilon || q.sqrMagnitude < Epsilon)
        {
            __point = Vector2.zero;
            return false;
        }

        float s = -1;
        float t = -1;
        __point = Vector2.zero;

        if (Mathf.Abs(p.x) > Epsilon)
        {
            s = ((qs.y - ps.y) * p.x - (qs.x * p.y - ps.x * p.y)) / (q.x * p.y - q.y * p.x);
            t = (qs.x + s * q.x - ps.x) / p.x;
            __point = ps + p * t;
        }
        else if (Mathf.Abs(p.y) > Epsilon)
        {
            s = ((qs.x - ps.x) * p.y - (qs.y * p.x - ps.y * p.x)) / (q.y * p.x - q.x * p.y);
            t = (qs.y + s * q.y - ps.y) / p.y;
            __point = ps + p * t;
        }

        if (t < 0 || t > 1)
        {
            return false;
        }
        if (s < 0 || s > 1 || float.IsNaN(s))
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Epsilon tolerance when dealing with floating point numbers and
    /// determines when an operation with floating numbers is close to zero.
    /// </summary>
    public static float Epsilon
    {
        get
        {
            return 0.00001f;
        }
    }

    /// <summary>
    /// Projects the point in the xz-plane. The returned x coordinate is point.x
    /// and the y coordinate is point.z.
    /// </summary>
    public static Vector2 ProjectXZ(Vector3 __point)
    {
        return new Vector2(__point.x, __point.z);
    }

    /// <summary>
    /// Parses the parameter string.
    /// </summary>
    public static Dictionary<string, string> BuildNameValuePairs(string __parameterString, char __parameterBeginToken, char __parameterSeparator)
    {
        Dictionary<string, string> tuples = new Dictionary<string, string>();

        int i = __parameterString.IndexOf(__parameterBeginToken) + 1;

        if (i >= (__parameterString.Length))
        {
            return tuples;
        }

        string parameters = __parameterString.Substring(i);

        char[] split = new char[] { __parameterSeparator };
        string[] tokens = parameters.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
        for (int tokenIndex = 0; tokenIndex < tokens.Length; tokenIndex++)
        {
            string[] nameValuePair = tokens[tokenIndex].Split(new char[] { '=' });
            if (nameValuePair.Length > 0)
            {
                string name = nameValuePair[0].Trim();
                if (name.Length == 0)
                {
                    continue;
                }

                string value = string.Empty;
                if (nameValuePair.Length > 1)
                {
                    value = nameValuePair[1].Trim();
                }

                if (tuples.ContainsKey(name))
                {
                    tuples[name] = value.ToLower();
                }
                else
                {
                    tuples.Add(name, value.ToLower());
                }

            }
        }

        return tuples;
    }

    /// <summary>
    /// Meant to increase the numeric part of the specified source,
    /// for example "AP67" to "AP68". It only logs warnings and returns null.
    /// </summary>
    public static string IncreaseNumber(string __source)
    {
        Debug.LogWarning("TODO: Support.IncreaseNumber not implemented!");

        // Check how many numbers there is in the source

        char[] chars = __source.ToCharArray();

        int lastNum = - 1;
        int firstNum = int.MaxValue;
        for (int i = chars.Length - 1; i >= 0; i--)
        {
            if (Char.IsNumber(chars[i]))
            {
                if (lastNum < i)
                {
                    lastNum = i;
                }
                if (firstNum > i)
                {
                    firstNum = i;
                }
            }
        }

        string s = __source;

        Debug.LogWarning(s);

        return null;
    }

    /// <summary>
    /// Snaps the transform's position to the specified grid.
    /// A grid size of less than 0.0001 leaves the position unchanged.
    /// </summary>
    public static void Snap(Transform __transform, float __gridSize)
    {
        if (__gridSize < 0.0001f)
        {
            return;
        }

        Vector3 pos = __transform.position;
        pos.x = Mathf.Floor(pos.x / __gridSize) * __gridSize;
        pos.y = Mathf.Floor(pos.y / __gridSize) * __gridSize;
        pos.z = Mathf.Floor(pos.z / __gridSize) * __gridSize;
        __transform.position = pos;
    }

    /// <summary>
    /// Snaps the specified value to the specified grid size.
    /// A grid size of 0.0001 or less leaves the value unchanged.
    /// </summary>
    public static float Snap(float __toSnap, float __gridSize)
    {
        if (__gridSize > 0.0001f)
        {
            __toSnap = Mathf.Floor(__toSnap / __gridSize) * __gridSize;

        }
        return __toSnap;
    }
    
    /// <summary>
    /// Snaps the specified vector3 with per axis grids.
    /// </summary>
    public static void Snap (ref Vector3 __toSnap, float __gridX, float __gridY, float __gridZ)
    {
        if (__gridX > 0.0001f)
        {
            __toSnap.x = Mathf.Floor(__toSnap.x / __gridX) * __gridX;

        }
        if (__gridY > 0.0001f)
        {
            __toSnap.y = Mathf.Floor(__toSnap.y / __gridY) * __gridY;

        }
        if (__gridZ > 0.0001f)
        {
            __toSnap.z = Mathf.Floor(__toSnap.z / __gridZ) * __gridZ;
        }
    }

    /// <summary>
    /// Snaps the specified vector3 with per axis grids.
    /// </summary>
    public static Vector3 Snap (Vector3 __toSnap, float __gridX, float __gridY, float __gridZ)
    {
        if (__gridX > 0.0001f)
        {
            __toSnap.x = Mathf.Floor(__toSnap.x / __gridX) * __gridX;

        }
        if (__gridY > 0.0001f)
        {
            __toSnap.y = Mathf.Floor(__toSnap.y / __gridY) * __gridY;

        }
        if (__gridZ > 0.0001f)
        {
            __toSnap.z = Mathf.Floor(__toSnap.z / __gridZ) * __gridZ;
        }
        return __toSnap;
    }
    
    /// <summary>
    /// Snaps the specified vector3 with per axis grids.
    /// </summary>
    public static Vector3 SnapRound(Vector3 __toSnap, float __gridX, float __gridY, float __gridZ)
    {
        if (__gridX > 0.0001f)
        {
            __toSnap.x = Mathf.Round(__toSnap.x / __gridX) * __gridX;

        }
        if (__gridY > 0.0001f)
        {
            __toSnap.y = Mathf.Round(__toSnap.y / __gridY) * __gridY;

        }
        if (__gridZ > 0.0001f)
        {
            __toSnap.z = Mathf.Round(__toSnap.z / __gridZ) * __gridZ;
        }
        return __toSnap;
    }

    /// <summary>
    /// Snaps the specified vector2 with per axis grids.
    /// </summary>
    public static void Snap(ref Vector2 __toSnap, float __gridX, float __gridY)
    {
        if (__gridX > 0.0001f)
        {
            __toSnap.x = Mathf.Floor(__toSnap.x / __gridX) * __gridX;

        }
        if (__gridY > 0.0001f)
        {
            __toSnap.y = Mathf.Floor(__toSnap.y / __gridY) * __gridY;

        }
    }

    /// <summary>
    /// Snaps the specified vector2 with per axis grids.
    /// </summary>
    public static Vector2 Snap(Vector2 __toSnap, float __gridX, float __gridY)
    {
        if (__gridX > 0.0001f)
        {
            __toSnap.x = Mathf.Floor(__toSnap.x / __gridX) * __gridX;

        }
        if (__gridY > 0.0001f)
        {
            __toSnap.y = Mathf.Floor(__toSnap.y / __gridY) * __gridY;

        }

        return __toSnap;
    }

    /// <summary>
    /// Returns the max component distance between __v1 and __v2.
    /// </summary>
    public static float MaxComponentDistance(Vector2 __vec1, Vector2 __vec2)
    {
        float d = 0;
        d = Mathf.Max(Mathf.Abs(__vec1.x - __vec2.x), d);
        d = Mathf.Max(Mathf.Abs(__vec1.y - __vec2.y), d);

        return d;
    }

    /// <summary>
    /// Returns the max component distance between __v1 and __v2.
    /// </summary>
    public static float MaxComponentDistance(Vector3 __vec1, Vector3 __vec2)
    {
        float d = 0;
        d = Mathf.Max(Mathf.Abs(__vec1.x - __vec2.x), d);
        d = Mathf.Max(Mathf.Abs(__vec1.y - __vec2.y), d);
        d = Mathf.Max(Mathf.Abs(__vec1.z - __vec2.z), d);

        return d;
    }

    /// <summary>
    /// Sets the __layer recursively using the specified __transform 
    /// as the top transform.
    /// </summary>
    public static void SetLayerRecursively(Transform __transform, int __layer)
    {
        __transform.gameObject.layer = __layer;
        foreach (Transform t in __transform)
        {
            SetLayerRecursively(t, __layer);
        }
    }

    /// <summary>
    /// Sets the HideFlags recursively using the specified __transform
    /// as the top transform.
    /// </summary>
    public static void SetHideFlagsRecursively(Transform __transform, HideFlags __flags)
    {
        __transform.gameObject.hideFlags = __flags;
        __transform.hideFlags = __flags;
        foreach (Transform t in __transform)
        {
            SetHideFlagsRecursively(t, __flags);
        }
    }


    /// <summary>
    /// Separates the path and file name. This method acts
    /// rather like a Path.SplitPath.
    /// </summary>
    public static void SeparatePathAndFileName(string __source, out string __path, out string __file)
    {
        int lastSlash = __source.LastIndexOf('/');

        if (lastSlash < 0)
        {
            // No path, interpret the string as a file name
            __path = string.Empty;
            __file = __source;
        }
        else if (lastSlash + 1 < __source.Length) // normal case like "folder/file"
        {
            __path = __source.Substring(0, lastSlash + 1);
            __file = __source.Substring(lastSlash + 1);
        }
        else // last char is / perhaps linux, mac OS
        {
            // Interpret as path only.
            __path = __source;
            __file = string.Empty;
        }
    }

    /// <summary>
    /// Separates the file name and its extension.
    /// </summary>
    public static void SeparateFileNameAndExtension(string __source, out string __filename, out string __extension)
    {
        int lastDot = __source.LastIndexOf('.');
        if (lastDot < 0)
        {
            // No extension, interpret the string as a file name
            __filename = __source;
            __extension = string.Empty;
            return;
        }
        __filename = __source.Substring(0, lastDot);
        __extension = __source.Substring(lastDot + 1);
    }

    /// <summary>
    /// Splits the full path of a file into path, name and extension.
    /// </summary>
    public static void SplitPath(string __source, out string __folder, out string __filename, out string __extension)
    {
        string file;
        SeparatePathAndFileName(__source, out __folder, out file);
        SeparateFileNameAndExtension(file, out __filename, out __extension);
    }

    /// <summary>
    /// Tries to find a camera component. This method looks for a camera component
    /// in the transform parents of the specified __transform. If there is no camera
    /// found, the __default value is returned.
    /// </summary>
    public static Camera FindCameraInParents(Transform __transform, Camera __default)
    {
        for (Transform t = __transform.parent; t != null; t = t.parent)
        {
            if (t.camera != null)
            {
                return t.camera;
            }
        }
        return __default;
    }


    /// <summary>
    /// Reads the pixels of the specified render texture.
    /// </summary>
    public static Color[] ReadPixels (RenderTexture __renderTexture)
    {
        Texture2D texture = new Texture2D(__renderTexture.width, __renderTexture.height);
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = __renderTexture;
        texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        texture.Apply(false);
        RenderTexture.active = prevActive;
        Color[] pixels = texture.GetPixels();
        Object.DestroyImmediate(texture);
        return pixels;
    }

    /// <summary>
    /// Creates a texture with the specified render texture.
    /// </summary>
    public static Texture2D CreateTextureFromRenderTexture(RenderTexture __renderTexture)
    {
        Texture2D texture = new Texture2D(__renderTexture.width, __renderTexture.height);
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = __renderTexture;
        texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        texture.Apply(false);
        RenderTexture.active = prevActive;

        return texture;
    }

    /// <summary>
    /// Creates a texture with the specified render texture, format and mip mapping.
    /// </summary>
    public static Texture2D CreateTextureFromRenderTexture(RenderTexture __renderTexture, TextureFormat __format, bool __mipMap)
    {
        Texture2D texture = new Texture2D(__renderTexture.width, __renderTexture.height, __format, __mipMap);
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = __renderTexture;
        texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        texture.Apply(__mipMap);
        RenderTexture.active = prevActive;

        return texture;
    }
    /// <summary>
    /// Creates a texture of __width x __height from the specified render texture starting from __offsetX and __offsetY.
    /// </summary>
    public static Texture2D CreateTextureFromRenderTexture(int __offsetX, int __offsetY, int __width, int __height, RenderTexture __renderTexture)
    {
        Texture2D texture = new Texture2D(__width, __height);

        // Set render texture as target
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = __renderTexture;
       
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.XBOX360)
        {
            __offsetY = __renderTexture.height - texture.height - __offsetY;
        }

        // Read the pixels to the texture
        texture.ReadPixels(new Rect(__offsetX, __offsetY, texture.width, texture.height), 0, 0);
        texture.Apply(false);
        RenderTexture.active = prevActive;

        return texture;
    }

    /// <summary>
    /// Returns how far the current update frame if between two fixed frames.
    /// Useful for smoothly interpolating values outside fixed update.
    /// </summary>
    public static float FixedTimeLerp()
    {
        float t = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
        return t;
    }

    /// <summary>
    /// Calculates the MD5 sum of the strToEncrypt string.
    /// </summary>
    public static string MD5Sum(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hashed bytes to a string (base 16)
        string hashString = string.Empty;

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }

    /// <summary>
    /// Sets the PlayerPrefs string in the format Value1:Value2:Value3 where
    /// the values are separated by the colon character.
    /// </summary>
    public static void SetPersistentStringList(string __name, List<string> __source)
    {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < __source.Count; i++)
        {
            if (i > 0)
            {
                sb.Append(':');
            }
            sb.Append(__source[i]);
        }

        PlayerPrefs.SetString(__name, sb.ToString());
    }

    /// <summary>
    /// Gets the PlayerPrefs string representation of a list storage. The string
    /// is in the format Value1:Value2:Value3 where the values are separated by
    /// the colon character.
    /// </summary>
    public static List<string> GetPersistentStringList(string __name)
    {
        string source = PlayerPrefs.GetString(__name, string.Empty);

        List<string> list = new List<string>();
        if (string.IsNullOrEmpty(source))
        {
            return list;
        }

        string[] tokens = source.Split(':');
        for (int i = 0; i < tokens.Length; i++)
        {
            list.Add(tokens[i]);
        }
        return list;
    }

    /// <summary>
    /// Assigns x.
    /// </summary>
    public static Vector3 Vec3X(Vector3 __vec, float __val)
    {
        Vector3 vec = __vec;
        vec.x = __val;
        return vec;
    }

    /// <summary>
    /// Assigns y.
    /// </summary>
    public static Vector3 Vec3Y(Vector3 __vec, float __val)
    {
        Vector3 vec = __vec;
        vec.y = __val;
        return vec;
    }

    /// <summary>
    /// Assigns z.
    /// </summary>
    public static Vector3 Vec3Z(Vector3 __vec, float __val)
    {
        Vector3 vec = __vec;
        vec.z = __val;
        return vec;
    }

    /// <summary>
    /// Converts a six character hex string to a Color.
    /// </summary>
    public static Color HexToColor(string __hex)
    {
        string hexR = __hex.Substring(0, 2);
        string hexG = __hex.Substring(2, 2);
        string hexB = __hex.Substring(4, 2);

        int intR = int.Parse(hexR, NumberStyles.HexNumber);
        int intG = int.Parse(hexG, NumberStyles.HexNumber);
        int intB = int.Parse(hexB, NumberStyles.HexNumber);

        float r = Mathf.InverseLerp(0, 255, intR);
        float g = Mathf.InverseLerp(0, 255, intG);
        float b = Mathf.InverseLerp(0, 255, intB);

        return new Color(r, g, b, 1);
    }

    
    /// <summary>
    /// Rotates a vector along the specified angle.
    /// </summary>
    public static Vector2 RotateVector2(Vector2 vector, float angle)
    {
        angle *= Mathf.Deg2Rad;
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);

        float qx = vector.x * cos - vector.y * sin;
        float qy = vector.x * sin + vector.y * cos;
        return new Vector2(qx, qy);
    }

    /// <summary>
    /// Shuffles the specified list.
    /// </summary>
    public static List<T> ShuffleList<T>(List<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
        return list;
    }

    /// <summary>
    /// Returns the closest point on the line segment.
    /// </summary>
    public static Vector2 GetClosestPointOnLine(Vector2 lineStart, Vector2 lineEnd, Vector2 point, bool segmentClamp)
    {
        Vector2 toPoint = point - lineStart;
        Vector2 direction = lineEnd - lineStart;
        float directionMag2 = direction.x * direction.x + direction.y * direction.y;
        float dot = toPoint.x * direction.x + toPoint.y * direction.y;
        float parameter = dot / directionMag2;
        if (segmentClamp)
        {
            if (parameter < 0f)
            {
                parameter = 0f;
            }
            else if (parameter > 1f)
            {
                parameter = 1f;
            }
        }
        return lineStart + direction * parameter;
    }

    /// <summary>
    /// Calculates the closest point on a line segment
    /// defined using the two segment end points and an arbitrary
    /// point. 
    /// </summary>
    public static Vector3 GetClosestPointOnLineSegment(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
    {
        Vector3 toTargetVector = point - lineStart;
        Vector3 direction = lineEnd - lineStart;
        float directionMag2 = direction.sqrMagnitude;

        // Project the point onto the vector
        float parameter = Vector3.Dot(toTargetVector, direction) / directionMag2;

        // Check if the found point is outside the line segment.
        if (parameter < 0.0f)
        {
            return lineStart;
        }
        else if (parameter > 1.0f)
        {
            return lineEnd;
        }
        else
        {
            Vector3 closestPoint = lineStart + parameter * direction;
            return closestPoint;
        }
    }

    /// <summary>
    /// Clamps a Euler angle from the range [0, 360].
    /// </summary>
    public static float ClampEulerAngle(float angle, float min, float max)
    {
        angle = Mathf.Repeat(angle, 360);
        min = Mathf.Repeat(min, 360);
        max = Mathf.Repeat(max, 360);

        if (angle < 90 || angle > 270)
        {       // if angle in the critic region...
            if (angle > 180) angle -= 360;        // convert all angles to -180..180
            if (max > 180) max -= 360;
            if (min > 180) min -= 360;
        }
        angle = Mathf.Clamp(angle, min, max);

        if (angle < 0) angle += 360;
        return angle;
    }

    /// <summary>
    /// Finds children objects with the specified layer.
    /// </summary>
    public static GameObject[] FindChildrenWithLayer(GameObject __go, int __layer)
    {
        List<GameObject> gos = new List<GameObject>();
        AddObjectsWithLayer(__go, __layer, gos);
        return gos.ToArray();
    }

    private static void AddObjectsWithLayer(GameObject __go, int __layer, List<GameObject> __gos)
    {
        if (__go.layer == __layer)
        {
            __gos.Add(__go);
        }

        // Add child objects recursively
        foreach (Transform t in __go.transform)
        {
            AddObjectsWithLayer(t.gameObject, __layer, __gos);
        }
    }

    /// <summary>
    /// Copies the specified mesh.
    /// </summary>
    public static Mesh CopyMesh (Mesh __source)
    {
        return new Mesh()
        {
            vertices = __source.vertices,
            normals = __source.normals,
            tangents = __source.tangents,
            uv = __source.uv,
            uv2 = __source.uv2,
            colors = __source.colors,
            boneWeights = __source.boneWeights,
            bindposes = __source.bindposes,
            triangles = __source.triangles,
            name = __source.name
        };
    }

    /// <summary>
    /// Gets or sets the time scale.
    /// </summary>
    public static float timeScale
    {
        set
        {
            Debug.Log("Changing timescale from " + Time.timeScale + " to " + value);
            Time.timeScale = value;
        }
        get
        {
            return Time.timeScale;
        }
    }

    static T CastObject<T>(Object o) where T: Component
    {
        return o as T;
    }

    static T CastComponent<T>(Component o) where T : Component
    {
        return o as T;
    }



}
