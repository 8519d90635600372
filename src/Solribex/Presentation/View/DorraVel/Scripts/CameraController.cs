/*
 * Moves a camera between two stored poses: a perspective pose at (0,2,5) and an overhead pose at
 * (0,10,0.1), both aimed at the origin. ChangeView flips the target view and raises a flag. On the
 * next OnUpdate the state machine leaves ReadKey and enters Animation, which blends the live
 * transform between the poses step by step and then returns to ReadKey. Zooming scales both the
 * live transform and the stored pose of the current view, so the next blend starts from the zoomed
 * distance. Zoom and view requests are ignored while the animation runs.
 */
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using DorraVel;
using DorraVel.Components;
using Solribex.Presentation.View.DorraVel.Util;

namespace Solribex.Presentation.View.DorraVel.Scripts;

class CameraController : Behaviour
{
    enum CameraView
    {
        Perspective,
        Ortographic
    }

    enum CameraState
    {
        ReadKey,
        Animation
    }

    private bool changeView = false;
    private CameraView cameraView = CameraView.Perspective;
    private Transform cameraPerspective;
    private Transform cameraOrtographic;
    private StateMachine<CameraState> stateMachine;
    /// <summary>
    /// Blend factor for the animation, which Animation's entry resets to 0.
    /// </summary>
    private float t = 0;

    public override void OnCreate()
    {
        ref var transform = ref Get<TransformComponent>();
        transform.localTransform.Position = new Vector3(0.0f, 2.0f, 5.0f);
        transform.localTransform.LookAt(new Vector3(0, 0, 0), new Vector3(0, 1, 0));
        cameraPerspective = transform.localTransform;
        cameraOrtographic = new Transform();
        cameraOrtographic.Position = new Vector3(0.0f, 10.0f, 0.1f);
        cameraOrtographic.LookAt(new Vector3(0, 0, 0), new Vector3(0, 1, 0));

        stateMachine = new StateMachine<CameraState>(new StateNode<CameraState>(CameraState.ReadKey, state =>
        {
        }, state =>
        {
            if (changeView)
            {
                state.CurrentState = CameraState.Animation;
                // The flag is cleared so that one request starts exactly one animation.
                changeView = false;
            }
        }, state =>
        {
        }), new StateNode<CameraState>(CameraState.Animation, state =>
        {
            // The entry runs in the same Update call as the transition, so the blend starts from
            // 0.
            t = 0;
        }, state =>
        {
            // t grows by 0.01666 on each update, not by frame time, so it passes 1 on the 62nd
            // update; that update clamps it to 1, blends fully and hands back to ReadKey.
            if (t >= 1.0f)
            {
                t = 1.0f;
                state.CurrentState = CameraState.ReadKey;
            }

            ref var transform = ref Get<TransformComponent>();
            // cameraView already holds the view being switched to, which picks the direction of
            // the blend.
            if (cameraView == CameraView.Perspective)
            {
                transform.localTransform = cameraOrtographic.Blend(cameraPerspective, t);
            }
            else
            {
                transform.localTransform = cameraPerspective.Blend(cameraOrtographic, t);
            }

            // Re-aims at the origin after blending, since a blended pose need not face it.
            transform.localTransform.LookAt(new Vector3(0, 0, 0), new Vector3(0, 1, 0));
            t += 0.01666f;
        }, state =>
        {
        }));
    }

    public override void OnUpdate()
    {
        stateMachine.Update();
    }

    public void ChangeView()
    {
        // Ignored during the animation so that cameraView cannot flip in the middle of a blend.
        if (stateMachine.InState(CameraState.Animation))
            return;
        changeView = true;
        if (cameraView == CameraView.Perspective)
        {
            cameraView = CameraView.Ortographic;
        }
        else
        {
            cameraView = CameraView.Perspective;
        }
    }

    public void ZoomIn()
    {
        if (stateMachine.InState(CameraState.Animation))
            return;
        ref var transform = ref Get<TransformComponent>();
        // Scaling the position moves the camera toward the origin it looks at; 0.9 brings it 10%
        // closer on each call.
        transform.localTransform.Position *= 0.9f;
        if (cameraView == CameraView.Perspective)
        {
            cameraPerspective.Position *= 0.9f;
        }
        else
        {
            cameraOrtographic.Position *= 0.9f;
        }
    }

    public void ZoomOut()
    {
        if (stateMachine.InState(CameraState.Animation))
            return;
        ref var transform = ref Get<TransformComponent>();
        transform.localTransform.Position *= 1.1f;
        if (cameraView == CameraView.Perspective)
        {
            cameraPerspective.Position *= 1.1f;
        }
        else
        {
            cameraOrtographic.Position *= 1.1f;
        }
    }
}
