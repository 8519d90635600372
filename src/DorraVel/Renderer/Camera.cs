/*
 * Holds a projection matrix that each subclass builds, and combines it with a view taken from a
 * transform. The perspective and orthographic cameras store their parameters and rebuild the
 * projection in UpdateProjection, which their constructors call once. GetProjectionViewMatrix
 * recomputes projectionView on every call, so it always reflects the transform that is passed in.
 */
using System.Numerics;

namespace DorraVel.Renderer;

public abstract class Camera
{
    protected Matrix4x4 projection;
    protected Matrix4x4 projectionView;

    public abstract void UpdateProjection();

    /// <summary>
    /// Hides object.GetType with a different return type; calls made through a Camera reference
    /// return the camera kind.
    /// </summary>
    public abstract CameraType GetType();

    public Matrix4x4 GetProjectionMatrix()
    {
        return projection;
    }

    public Matrix4x4 GetProjectionViewMatrix(Transform transform)
    {
        RecalculateViewMatrix(transform);
        return projectionView;
    }

    private void RecalculateViewMatrix(Transform transform)
    {
        // System.Numerics uses row vectors, so the inverse transform (the view) goes first and the
        // projection is applied after it.
        projectionView = transform.Inverse().ToMatrix() * projection;
    }
}

public class PerspectiveCamera : Camera
{
    private float fov = 0;
    private float aspect = 0;
    private float zNear = 0;
    private float zFar = 0;

    public PerspectiveCamera(float fov, float aspect, float zNear, float zFar)
    {
        this.fov = fov;
        this.aspect = aspect;
        this.zNear = zNear;
        this.zFar = zFar;
        UpdateProjection();
    }

    public override CameraType GetType()
    {
        return CameraType.Perspective;
    }

    public override void UpdateProjection()
    {
        // CreatePerspectiveFieldOfView takes fov in radians and requires 0 < zNear < zFar.
        projection = Matrix4x4.CreatePerspectiveFieldOfView(fov, aspect, zNear, zFar);
    }
}

public class OrthographicCamera : Camera
{
    private float width;
    private float height;

    private float zNear;
    private float zFar;

    public OrthographicCamera(float width, float height, float zNear, float zFar)
    {
        this.width = width;
        this.height = height;
        this.zNear = zNear;
        this.zFar = zFar;
        UpdateProjection();
    }

    public override CameraType GetType()
    {
        return CameraType.Orthographic;
    }

    public override void UpdateProjection()
    {
        // The view volume is centred on the origin, width by height in view units.
        projection = Matrix4x4.CreateOrthographic(width, height, zNear, zFar);
    }
}
