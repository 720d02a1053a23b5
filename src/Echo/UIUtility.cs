using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    /// <summary>
    /// Overlap tests between world-space UI rectangles and spheres, plus shared feedback colours.
    /// </summary>
    public static class UIUtility
        {
            /// <summary>
            /// Checks whether a Unity UI Button's RectTransform (in world space) is overlapping a SphereCollider.
            /// This implementation uses robust distance/intersection checks in 3D world space.
            /// </summary>
            /// <param name="button">The UI Button to test.</param>
            /// <param name="sphere">The SphereCollider to test against.</param>
            /// <returns>True if the button’s rectangle is overlapping or intersecting the sphere.</returns>
            public static bool IsButtonOverlappingCollider(Button button, SphereCollider sphere)
            {
                // 1. Get the button's RectTransform and compute its world-space corners.
                //    corners[0] = bottom-left, corners[1] = top-left,
                //    corners[2] = top-right,   corners[3] = bottom-right
                RectTransform rectTransform = (RectTransform)button.transform;
                Vector3[] corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);

                // 2. Determine sphere center in world space and effective radius.
                //    For a uniformly scaled transform, lossyScale.x is often used as the overall scale.
                Vector3 sphereCenter = sphere.transform.TransformPoint(sphere.center);
                // Non-uniform scale is ignored; only the x axis of lossyScale sizes the radius.
                float sphereScaledRadius = sphere.radius * sphere.transform.lossyScale.x;

                // 3. Calculate the rectangle’s normal (assuming it lies in a plane).
                //    Then compute the signed distance from the sphere center to that plane.
                Vector3 a = corners[0];
                Vector3 b = corners[1];
                // Corner 2 is not needed for the normal, since two edges from corner 0 span the
                // plane.
                Vector3 d = corners[3];

                // Normal = cross product of edges (b - a) and (d - a)
                Vector3 rectNormal = Vector3.Cross(b - a, d - a).normalized;

                // Distance from the center to the plane = dot(normal, (sphereCenter - a))
                float signedDistanceToPlane = Vector3.Dot(rectNormal, sphereCenter - a);

                // 4. Project the sphere center onto the plane.
                Vector3 projectedCenter = sphereCenter - rectNormal * signedDistanceToPlane;

                // 5. Check if the projected point is inside the rectangle area.
                bool centerInRect = PointInQuad(projectedCenter, corners[0], corners[1], corners[2], corners[3]);

                // Inside the rectangle's footprint, the plane distance alone decides overlap.
                if (centerInRect)
                {
                    //    If the sphere center is projected inside the rectangle,
                    //    then the sphere intersects the plane if |signedDistance| <= radius.
                    return Mathf.Abs(signedDistanceToPlane) <= sphereScaledRadius;
                }
                else
                {
                    // 6. If the projected center isn't within the rectangle,
                    //    compute the distance from the sphere center to each edge of the rectangle in 3D.
                    float d0 = SqrDistancePointToSegment(sphereCenter, corners[0], corners[1]);
                    // Outside the footprint, the closest point lies on an edge, so the nearest of
                    // the four edges decides.
                    float d1 = SqrDistancePointToSegment(sphereCenter, corners[1], corners[2]);
                    float d2 = SqrDistancePointToSegment(sphereCenter, corners[2], corners[3]);
                    float d3 = SqrDistancePointToSegment(sphereCenter, corners[3], corners[0]);

                    // Take the minimum distance from the sphere center to the rectangle edges.
                    // Use squared distance comparisons to avoid square roots where possible.
                    float minSqrDistance = Mathf.Min(d0, d1, d2, d3);

                    // 7. Compare to the sphere's radius squared.
                    return minSqrDistance <= (sphereScaledRadius * sphereScaledRadius);
                }
            }


            /// <summary>
            /// Checks if a 3D point (already projected onto the rectangle's plane) lies inside a 3D quad.
            /// We do this by splitting the rectangle into two triangles.
            /// </summary>
            private static bool PointInQuad(Vector3 point, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                // Splits along diagonal a-c; this covers the quad only when corners are given in
                // winding order, as GetWorldCorners provides.
                return PointInTriangle(point, a, b, c) || PointInTriangle(point, a, c, d);
            }

            /// <summary>
            /// Returns the squared distance between a point in 3D space and a segment (in 3D) defined by points a, b.
            /// </summary>
            private static float SqrDistancePointToSegment(Vector3 point, Vector3 a, Vector3 b)
            {
                Vector3 ab = b - a;
                // t is clamped to 0..1 so the closest point stays on the segment. A zero-length
                // segment divides by zero here.
                float t = Mathf.Clamp01(Vector3.Dot(point - a, ab) / Vector3.Dot(ab, ab));
                Vector3 projection = a + t * ab;
                return (point - projection).sqrMagnitude;
            }

            /// <summary>
            /// Checks if a point is inside a triangle in 3D space (treating all points as coplanar).
            /// </summary>
            private static bool PointInTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
            {
                // Compute vectors
                Vector3 v0 = c - a;
                // Barycentric test: p = a + u*(c-a) + v*(b-a), inside when u, v >= 0 and u + v <=
                // 1.
                Vector3 v1 = b - a;
                Vector3 v2 = p - a;

                // Compute dot products
                float dot00 = Vector3.Dot(v0, v0);
                float dot01 = Vector3.Dot(v0, v1);
                float dot02 = Vector3.Dot(v0, v2);
                float dot11 = Vector3.Dot(v1, v1);
                float dot12 = Vector3.Dot(v1, v2);

                // Compute barycentric coordinates
                float invDenom = dot00 * dot11 - dot01 * dot01;

                // If invDenom is near zero, the triangle is degenerate (points are collinear).
                if (Mathf.Approximately(invDenom, 0f))
                {
                    // A degenerate triangle won't contain the point in a stable way.
                    return false; 
                }
                
                // For example, p at the midpoint of a-c gives u = 0.5, v = 0, which is inside.
                float u = (dot11 * dot02 - dot01 * dot12) / invDenom;
                float v = (dot00 * dot12 - dot01 * dot02) / invDenom;

                // Check if point is inside triangle based on barycentric coords
                return (u >= 0) && (v >= 0) && (u + v <= 1);
            }
            
            /// <summary>
            /// Channels are written in 0..255 and divided to get Unity's 0..1 range; the last two
            /// colours are fully opaque.
            /// </summary>
            public static readonly Color enterColor = new Color(183 / 255f, 183 / 255f, 183 / 255f, 128 / 255f);
            public static readonly Color acceptedColor = new Color(0 / 255f, 195 / 255f, 40 / 255f);
            public static readonly Color declinedColor = new Color(226 / 255f, 22 / 255f, 22 / 255f);
        }
}
