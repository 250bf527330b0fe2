using UnityEngine;

public static class MelremexMathUtilities
{
    /// <summary>
    /// Signed distance of the point from the plane through planePoint, positive on the normal's side.
    /// The normal is a unit vector.
    /// </summary>
    public static float SignedDistancePlanePoint(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
    {
        return Vector3.Dot(planeNormal, point - planePoint);
    }

    /// <summary>
    /// The point dropped onto the plane through planePoint along the unit normal.
    /// </summary>
    public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
    {
        return point - SignedDistancePlanePoint(planeNormal, planePoint, point) * planeNormal;
    }
}
