using System;
using System.Numerics;

using static System.Math;

namespace DorraVel;

/// <summary>
/// Translation-rotation-scale transform. Points are scaled, then rotated, then translated.
/// </summary>
public struct Transform
{
    //position
    public Vector3 Position;
    //rotation
    public Quaternion Rotation;
    //scale
    public Vector3 Scale;

    private const float Epsilon = 1e-6f;

    public Transform()
    {
        Position = new Vector3(0f);
        Rotation = Quaternion.Identity;
        Scale = new Vector3(1f);
    }

    public Transform(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        Position = position;
        Rotation = rotation;
        Scale = scale;
    }


    /**
    * Combines this transform with another, applying their transformations sequentially.
    * If you have a transform for something, and you want to combine it with a transform
    * for one of its children, you can use this method. If you want to translate an item
    * by 2 units, and then wanted to rotate it around it's own origin, you could use this method.
    * If you want to create a transformation to place the hand bone of a human model in the hand of
    * another human model, you can create a transformation representing the origin of the hand
    * in model space of the first model, and then apply the transform representing its location in
    * the model space of the second model.
    * @param transform
    *   Transform describing the origin of the transformation in local space. The left hand side
    *   of the multiplication. For example, if you have a translation, and want to rotate around
    *   the origin of the translation, then that translation goes here (comes first).
    *   So hierarchical transform would mean that "transform" would correspond to the transform of
    *   the parent.
    * @return
    *   Transform combining this and the argument transform, the right hand side of the multiplication.
    *   So in the hierarchical transform case, that would be the child.
    */
    public Transform Apply(Transform transform)
    {
        Transform result = new Transform();

        // Scale is combined per component, so rotation together with non-uniform scale cannot be
        // represented exactly.
        result.Scale = transform.Scale * Scale;
        result.Rotation = Quaternion.Normalize(Quaternion.Multiply(transform.Rotation, Rotation));
        // This transform's position is placed inside the argument's space. With parent scale 2 and
        // no rotation, child position (1,0,0) plus parent position (5,0,0) gives (7,0,0).
        result.Position = Vector3.Transform(transform.Scale * Position, transform.Rotation);

        result.Position = transform.Position + result.Position;

        return result;
    }

    /**
     * Applies the scale and rotation of this transform to a direction vector, ignoring the position.
     * @param vector
     *   The direction to transform.
     * @return
     *   The scaled and rotated vector.
     */
    public Vector3 ApplyVector (Vector3 vector)
    {
        Vector3 result = Vector3.Transform(Scale * vector, Rotation);

        return result;
    }

    /**
     * Applies the scale, rotation and position of this transform to a point.
     * @param point
     *   The point to transform.
     * @return
     *   The transformed point.
     */
    public Vector3 ApplyPoint (Vector3 point)
    {
        Vector3 result = Vector3.Transform(Scale * point, Rotation);

        result += Position;

        return result;
    }

    /**
    * Takes another transform, and represents that transform as a change relative to this transform.
    * Use this method to take a transform in the same space as "transform", and represent it in the object
    * space represented by the first transform. This is the opposite of apply.
    * @param transform
    *   Transform whose relative representation to this transform we wish to solve for.
    * @return
    *   A transform representing a transformation in the space we describe with this transform.
    */
    public Transform RelativeTo(Transform parent)
    {
        Transform oneOver = parent.Inverse();

        Transform result = Apply(oneOver);

        return result;
    }

    /**
    * Takes a point that is in world coordinates, and returns the local coordinates the of a child held in this object.
    * @param worldPoint
    *   Vector4 point of the world coordinates to find the local coordinate for.
    * @return
    *   A vector in the coordinate space of this transform.
    */
    public Vector3 ToRelative(Vector3 worldPoint)
    {
        return Inverse().ApplyPoint(worldPoint);
    }

    /**
    * Returns a transformation that is the transformation that, when this transform is applied, the
    * argument transformation is applied, thus, the inverse of this transformation.
    * This is sometimes useful if you need to convert a point in world coordinates into the local
    * coordinates of another object, or if you need to remove the transformation held by this
    * transform.
    * @return
    *   The inverse of this transformation.
    */
    public Transform Inverse()
    {
        Transform result = new Transform();

        result.Rotation = Quaternion.Inverse(Rotation);
        // A scale near zero inverts to zero instead of infinity, which collapses that axis.
        result.Scale.X = Abs(Scale.X) < Epsilon ? 0f : 1 / Scale.X;
        result.Scale.Y = Abs(Scale.Y) < Epsilon ? 0f : 1 / Scale.Y;
        result.Scale.Z = Abs(Scale.Z) < Epsilon ? 0f : 1 / Scale.Z;
        // Order is inverse scale, then inverse rotation. This matches Apply for uniform scale
        // only.
        result.Position = Vector3.Transform (Vector3.Multiply(result.Scale, -Position), result.Rotation);

        return result;
    }

    /**
    * Build a transform that blends between this transform and another.
    * This can be used, for instance, for animation blending. A value of 1.0
    * would return the other transform, while a value of 0.0 would return
    * this transform. A value of 0.5 would produce a transform that contains
    * each transformation rotated, translated and scaled by half-way betweeen the values stored
    * in each of the given transforms.
    * It's important to make sure that the rotation components in both transforms are normalized
    * when doing this.
    * @param transform
    *   The transform to be blended with this one. Represents the "final" transform when t = 1.0.
    * @param t
    *   The "time" place of the blend, 0.0 is at this transform, 1.0 is at the given transform.
    * @return
    *   The blended transform.
    */

    public Transform Blend(Transform transform, float t)
    {
        Quaternion fDestinationQ = transform.Rotation;

        // If the local rotation of this object is the opposite orientation to that of
        // the base object, the interpolation will not take the shortest path unless
        // inverted.
        if (Quaternion.Dot(Rotation, fDestinationQ) < 0)
        {
            fDestinationQ = -fDestinationQ;
        }

        // Interpolate between this object's current rotation and that of the given object based
        // on the calculated blend weight
        return new Transform(
            Vector3.Lerp (Position, transform.Position, t),
            Quaternion.Normalize (Quaternion.Lerp(Rotation, fDestinationQ, t)),
            Vector3.Lerp (Scale, transform.Scale, t));
    }

    /// <summary>
    /// Row-vector layout as used by System.Numerics: rows are the scaled basis axes and the last
    /// row holds the translation.
    /// </summary>
    public Matrix4x4 ToMatrix ()
    {

        Vector3 x = Vector3.Transform(new Vector3(1.0f, 0.0f, 0.0f), Rotation);
        Vector3 y = Vector3.Transform(new Vector3(0.0f, 1.0f, 0.0f), Rotation);
        Vector3 z = Vector3.Transform(new Vector3(0.0f, 0.0f, 1.0f), Rotation);
        x *= Scale.X;
        y *= Scale.Y;
        z *= Scale.Z;

        

        return new Matrix4x4(
            x.X, x.Y, x.Z, 0.0f,
            y.X, y.Y, y.Z, 0.0f,
            z.X, z.Y, z.Z, 0.0f,
            Position.X, Position.Y, Position.Z, 1.0f);
    }

    /// <summary>
    /// Sets only Rotation, so that +Z points away from target. Position is left unchanged. A
    /// worldUp parallel to the view direction yields NaN.
    /// </summary>
    public void LookAt (Vector3 target, Vector3 worldUp)
    {
        Vector3 front = Vector3.Normalize(Position - target);
        Vector3 right = Vector3.Normalize(Vector3.Cross(worldUp, front));
        Vector3 realUp = Vector3.Cross(front, right);

        //rotate to align z-axis to front
        Quaternion q0 = QuaternionFromVectors(new Vector3 (0.0f, 0.0f, 1.0f), front);

        //get updated up direction
        Vector3 vAligned = Vector3.Transform(new Vector3(0.0f, 1.0f, 0.0f), q0);

        //rotate to align updated up direction to world up
        Quaternion q1 = QuaternionFromVectors(vAligned, realUp);

        Rotation = Quaternion.Normalize (Quaternion.Multiply(q1, q0));
    }

    private Quaternion QuaternionFromVectors (Vector3 from, Vector3 to)
    {
        Quaternion q = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
        Vector3 v0 = Vector3.Normalize(from);
        Vector3 v1 = Vector3.Normalize(to);
        
        // The comparison is exact. Nearly equal vectors fall through to the half-vector branch.
        if (v0 == v1) {
            //same
            q.X = 0.0f;
            q.Y = 0.0f;
            q.Z = 0.0f;
            q.W = 1.0f;
        } else if (v0 == -v1) {

            //exactly opposite
            Vector3 axis = new Vector3(1.0f, 0.0f, 0.0f);

            // The axis chosen is the one least aligned with v0, so the cross product cannot
            // degenerate.
            if (Abs (v0.Y) < Abs(v0.X))
                axis = new Vector3(0.0f, 1.0f, 0.0f);

            if (Abs(v0.Z) < Abs(v0.Y) && Abs(v0.Z) < Abs(v0.X))
                axis = new Vector3(0.0f, 0.0f, 1.0f);

            Vector3 tmp = Vector3.Normalize (Vector3.Cross(v0, axis));

            q.X = tmp.X;
            q.Y = tmp.Y;
            q.Z = tmp.Z;
            // A 180-degree turn gives w = 0 and a unit rotation axis.
            q.W = 0.0f;

        } else {
            // Rotating v0 onto the half vector gives half the angle. The quaternion's double cover
            // turns that into the full rotation, and the result is unit length for unit inputs.
            Vector3 half = Vector3.Normalize(v0 + v1);
            Vector3 cross = Vector3.Cross (v0, half);

            q.X = cross.X;
            q.Y = cross.Y;
            q.Z = cross.Z;
            q.W = Vector3.Dot(v0, half);
        }

        return q;
    }
}
