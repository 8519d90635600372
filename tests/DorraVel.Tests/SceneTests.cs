/*
 * Check the scene graph that Scene builds on Arch entities, and the Transform and camera maths
 * behind it. Entities are tied to parents through ParentOf and ChildOf relationship pairs, with
 * the scene's Root as the default parent. The tests read those pairs back after creating,
 * appending and reparenting entities, and check that visibility and name searches follow them down
 * a subtree. Test parallelization is switched off for the whole assembly, so no two test
 * collections run at once.
 */
using System.Numerics;
using Arch.Core.Extensions;
using Arch.Relationships;
using DorraVel;
using DorraVel.Components;
using DorraVel.Renderer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorraVel.Tests;

public class SceneTests
{
    [Fact]
    public void CreateEntityHangsItUnderTheRoot()
    {
        var scene = new Scene();

        var tractor = scene.CreateEntity("Tractor");

        Assert.Equal("Tractor", tractor.Get<TagComponent>().Name);
        Assert.Contains(scene.Root.GetRelationships<ParentOf>(), pair => pair.Key == tractor);
        Assert.Equal(scene.Root, Assert.Single(tractor.GetRelationships<ChildOf>()).Key);
    }

    [Fact]
    public void AppendBuildsTheNodeTreeWithItsWorldTransforms()
    {
        var scene = new Scene();
        var model = new NodeData("Model") { Transform = new Transform(new(1, 0, 0), Quaternion.Identity, new(2)) };
        var wheel = new NodeData("Wheel") { Transform = new Transform(new(0, 1, 0), Quaternion.Identity, new(1)), Parent = model };
        model.Childern.Add(wheel);

        var modelEntity = scene.Append(model);

        var wheelEntity = Assert.Single(modelEntity.GetRelationships<ParentOf>()).Key;
        Assert.Equal("Wheel", wheelEntity.Get<TagComponent>().Name);
        Assert.Equal(modelEntity, Assert.Single(wheelEntity.GetRelationships<ChildOf>()).Key);
        Assert.Equal(scene.Root, Assert.Single(modelEntity.GetRelationships<ChildOf>()).Key);
        // The wheel hangs only under the model; Append does not also tie it to the root.
        Assert.DoesNotContain(scene.Root.GetRelationships<ParentOf>(), pair => pair.Key == wheelEntity);
        Assert.Equal(new Vector3(1, 0, 0), modelEntity.Get<TransformComponent>().worldTransform.Position);
        // The model's scale 2 doubles the wheel's local offset (0, 1, 0) to (0, 2, 0), and the
        // model's position (1, 0, 0) is added, giving (1, 2, 0). Scales multiply, 2 · 1 = 2.
        Assert.Equal(new Vector3(1, 2, 0), wheelEntity.Get<TransformComponent>().worldTransform.Position);
        Assert.Equal(new Vector3(2), wheelEntity.Get<TransformComponent>().worldTransform.Scale);
    }

    [Fact]
    public void MakeParentLeavesOneParent()
    {
        var scene = new Scene();
        var first = scene.CreateEntity("First");
        var second = scene.CreateEntity("Second");
        var child = scene.CreateEntity("Child");

        scene.MakeParent(first, child);
        scene.MakeParent(second, child);

        // Reparenting removes the old pair on both sides. The child keeps one ChildOf, the first
        // parent is left with no ParentOf, and the root no longer lists the child.
        Assert.Equal(second, Assert.Single(child.GetRelationships<ChildOf>()).Key);
        Assert.False(first.HasRelationship<ParentOf>());
        Assert.DoesNotContain(scene.Root.GetRelationships<ParentOf>(), pair => pair.Key == child);
    }

    [Fact]
    public void SetVisibleWalksDownTheSubtreeOnly()
    {
        var scene = new Scene();
        var group = scene.CreateEntity("Group");
        var inner = scene.CreateEntity("Inner");
        var mesh = scene.CreateEntity("Mesh");
        var other = scene.CreateEntity("Other");
        mesh.Add(new MeshComponent { Visible = true });
        other.Add(new MeshComponent { Visible = true });
        scene.MakeParent(group, inner);
        scene.MakeParent(inner, mesh);

        // Visibility passes through Inner, which has no MeshComponent, down to Mesh two levels
        // below the group. Other, a sibling under the root, is untouched.
        scene.SetVisible(group, false);

        Assert.False(mesh.Get<MeshComponent>().Visible);
        Assert.True(other.Get<MeshComponent>().Visible);
    }

    [Fact]
    public void FindEntitiesStartsWithSearchesTheSubtree()
    {
        var scene = new Scene();
        var tractor = scene.CreateEntity("Wheels");
        var front = scene.CreateEntity("Wheel front");
        var rear = scene.CreateEntity("Wheel rear");
        scene.CreateEntity("Cab");
        scene.MakeParent(tractor, rear);

        var found = scene.FindEntitiesStartsWith(scene.Root, "Wheel");

        // The search includes its start entity and goes depth first in creation order. Wheels
        // matches the prefix and is visited before its child Wheel rear, then the root's next
        // child, Wheel front; Cab fails the prefix.
        Assert.Equal([tractor, rear, front], found);
        Assert.Equal([rear], scene.FindEntitiesStartsWith(rear, "Wheel"));
    }
}

public class TransformTests
{
    private static readonly Quaternion QuarterTurnY = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathF.PI / 2);

    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");

    [Fact]
    public void ApplyPlacesAChildInItsParentsSpace()
    {
        var parent = new Transform(new(5, 0, 0), QuarterTurnY, new(2));
        var child = new Transform(new(1, 0, 0), Quaternion.Identity, new(1));

        var world = child.Apply(parent);

        // A quarter turn about Y takes +X to -Z. The child's (1, 0, 0) is scaled by 2 to (2, 0,
        // 0), turned to (0, 0, -2) and moved by (5, 0, 0) to (5, 0, -2).
        Near(new(5, 0, -2), world.Position);
        Near(new(2), world.Scale);
        Near(world.ApplyPoint(Vector3.UnitX), parent.ApplyPoint(child.ApplyPoint(Vector3.UnitX)));
    }

    [Fact]
    public void InverseUndoesTheTransform()
    {
        var transform = new Transform(new(3, -1, 2), QuarterTurnY, new(0.5f));
        var point = new Vector3(1, 2, 3);

        Near(point, transform.Inverse().ApplyPoint(transform.ApplyPoint(point)));
        // ToRelative must agree with Inverse: it takes the transformed point straight back to the
        // one it started from.
        Near(point, transform.ToRelative(transform.ApplyPoint(point)));
    }

    [Fact]
    public void LookAtTurnsZAwayFromTheTargetKeepingUpUp()
    {
        var transform = new Transform { Position = new(5, 5, 5) };

        transform.LookAt(new(1, 0, 0), Vector3.UnitY);

        // LookAt turns local +Z to point from the target to the position: (5, 5, 5) - (1, 0, 0) =
        // (4, 5, 5). Local X stays level (Y of 0) and local Y keeps a positive Y, so there is no
        // roll.
        Near(Vector3.Normalize(new(4, 5, 5)), Vector3.Transform(Vector3.UnitZ, transform.Rotation));
        var right = Vector3.Transform(Vector3.UnitX, transform.Rotation);
        Assert.Equal(0, right.Y, 4);
        Assert.True(Vector3.Transform(Vector3.UnitY, transform.Rotation).Y > 0);

        // With UnitZ as the up vector, local Y must lean toward +Z instead, while +Z still points
        // away from the target.
        transform.LookAt(new(1, 0, 0), Vector3.UnitZ);

        Near(Vector3.Normalize(new(4, 5, 5)), Vector3.Transform(Vector3.UnitZ, transform.Rotation));
        Assert.True(Vector3.Transform(Vector3.UnitY, transform.Rotation).Z > 0);
    }

    [Fact]
    public void PerspectiveCameraProjectsWhatItLooksAtToTheCentre()
    {
        var transform = new Transform { Position = new(0, 2, 5) };
        transform.LookAt(Vector3.Zero, Vector3.UnitY);
        var camera = new PerspectiveCamera(MathF.PI / 4, 1.5f, 0.1f, 1000);

        var projectionView = camera.GetProjectionViewMatrix(transform);
        var centre = Vector4.Transform(new Vector4(0, 0, 0, 1), projectionView);
        var right = Vector4.Transform(new Vector4(1, 0, 0, 1), projectionView);

        Assert.True(centre.W > 0);
        // After division by W, the looked-at origin lands at the centre of clip space, and a
        // positive W puts it in front of the camera. A point one unit along +X lands right of
        // centre.
        Assert.Equal(0, centre.X / centre.W, 4);
        Assert.Equal(0, centre.Y / centre.W, 4);
        Assert.True(right.X / right.W > 0);
        Assert.Equal(CameraType.Orthographic, new OrthographicCamera(800, 600, 0.1f, 1000).GetType());
    }
}
