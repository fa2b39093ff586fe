using System;
using PMod.Console;
using UnityEngine;

namespace PMod.Gameplay.Noclip
{
    /// <summary>
    /// Free camera during an attempt: WASD moves (Space up, Shift faster), the right mouse button
    /// turns, the wheel sets the speed. It can frame and follow a prop; the katamari stays put
    /// (NoclipCommand warps it to the camera).
    /// </summary>
    public class NoclipModeManager : SingletonMonoBehaviour<NoclipModeManager>
    {
        private const float TURN_DEGREES_PER_PIXEL = 0.15f;
        private const float MAX_PITCH = 89f;

        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

        private bool isEnabled = false;
        private AttachableProp followedProp = null;
        private Vector3 followOffset;
        private float yaw, pitch;
        // Position between the area's minimum and maximum speed.
        private float speedRatio = 0.5f;
        // Where the cursor is held while turning.
        private WindowsCursor.CursorPoint? turnAnchor = null;

        // PModGameplay builds this manager while it is being built itself.
        private PModGameplay gameplay => SingletonMonoBehaviour<PModGameplay>.Instance;

        public void ToggleNoclipMode()
        {
            isEnabled = !isEnabled;
            followedProp = null;
            turnAnchor = null;
            Transform camera = CameraTransform();
            if (isEnabled && camera != null)
            {
                SetAngles(camera.rotation);
            }
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public bool IsActive()
        {
            return isEnabled && gameplay.ArePhysicsActive();
        }

        public AttachableProp FocusedProp()
        {
            return followedProp;
        }

        // Puts the camera distance away from point, facing it from the side it looks from now.
        public void LookAtPoint(Vector3 point, float distance)
        {
            Transform camera = CameraTransform();
            if (camera == null)
            {
                return;
            }
            Vector3 direction = (point - camera.position).normalized;
            if (direction == Vector3.zero)
            {
                direction = camera.forward;
            }
            Quaternion rotation = Quaternion.LookRotation(direction);
            camera.rotation = rotation;
            camera.position = point - direction * distance;
            SetAngles(rotation);
        }

        // Keeps the camera's offset to prop after each tick, until the camera is moved.
        public void FollowObject(AttachableProp prop)
        {
            Transform camera = CameraTransform();
            followedProp = prop;
            if (prop != null && camera != null)
            {
                followOffset = camera.position - prop.transform.position;
            }
        }

        public void AfterPhysicsTick()
        {
            Transform camera = CameraTransform();
            if (!IsActive() || camera == null || followedProp == null)
            {
                return;
            }
            camera.position = followedProp.transform.position + followOffset;
        }

        private void Update()
        {
            Transform camera = CameraTransform();
            // Keys typed into the console don't fly the camera.
            if (!IsActive() || gameplay.isPaused || camera == null || SingletonMonoBehaviour<PModConsole>.Instance.IsActive())
            {
                turnAnchor = null;
                return;
            }
            NoclipInput input = ReadInput();
            if (input.mouseRight)
            {
                yaw += input.mouseSpeedX * TURN_DEGREES_PER_PIXEL;
                pitch = Mathf.Clamp(pitch + input.mouseSpeedY * TURN_DEGREES_PER_PIXEL, -MAX_PITCH, MAX_PITCH);
            }
            Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
            camera.rotation = rotation;

            Vector3 move = rotation * new Vector3(Axis(input.d, input.a), 0f, Axis(input.w, input.s));
            if (input.space)
            {
                move += Vector3.up;
            }
            if (move != Vector3.zero)
            {
                followedProp = null;
                ScrollSpeedParams speeds = SpeedParams();
                float speed = speeds.minSpeed + (speeds.maxSpeed - speeds.minSpeed) * speedRatio;
                if (input.shift)
                {
                    speed *= speeds.shiftMulti;
                }
                camera.position += move.normalized * speed * Time.deltaTime;
            }
        }

        // The wheel reaches the mod through IMGUI scroll events.
        private void OnGUI()
        {
            Event current = Event.current;
            if (current == null || current.type != EventType.ScrollWheel || !IsActive())
            {
                return;
            }
            speedRatio = Mathf.Clamp(speedRatio - Math.Sign(current.delta.y) * SpeedParams().scrollChange, 0f, 1f);
            SingletonMonoBehaviour<NoclipSpeedIndicator>.Instance.UpdateIndicatorRatio(speedRatio);
            current.Use();
        }

        private NoclipInput ReadInput()
        {
            var input = new NoclipInput
            {
                w = Input.GetKey(KeyCode.W),
                a = Input.GetKey(KeyCode.A),
                s = Input.GetKey(KeyCode.S),
                d = Input.GetKey(KeyCode.D),
                space = Input.GetKey(KeyCode.Space),
                shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift),
                mouseRight = Input.GetKey(KeyCode.Mouse1),
            };
            // Turning holds the cursor in place and reads how far it moved each frame.
            if (input.mouseRight)
            {
                var cursor = WindowsCursor.GetCursorPos();
                if (turnAnchor.HasValue)
                {
                    input.mouseSpeedX = cursor.x - turnAnchor.Value.x;
                    input.mouseSpeedY = cursor.y - turnAnchor.Value.y;
                    WindowsCursor.SetCursorPos(turnAnchor.Value);
                }
                else
                {
                    turnAnchor = cursor;
                }
            }
            else
            {
                turnAnchor = null;
            }
            return input;
        }

        // Speed settings of the stage (house, town, world) and load area being played.
        private ScrollSpeedParams SpeedParams()
        {
            ScrollSpeedParams[] stageSpeeds = gWork.stageNo >= 3 ? ScrollSpeedParams.WORLD
                : gWork.stageNo == 2 ? ScrollSpeedParams.TOWN
                : ScrollSpeedParams.HOUSE;
            return stageSpeeds[Mathf.Clamp(gWork.playArea, 0, stageSpeeds.Length - 1)];
        }

        private void SetAngles(Quaternion rotation)
        {
            Vector3 angles = rotation.eulerAngles;
            pitch = Mathf.Clamp(angles.x > 180f ? angles.x - 360f : angles.x, -MAX_PITCH, MAX_PITCH);
            yaw = angles.y;
        }

        private static float Axis(bool positive, bool negative)
        {
            return (positive ? 1f : 0f) - (negative ? 1f : 0f);
        }

        private Transform CameraTransform()
        {
            GameObject camera = gameplay.GetPlayerCamera();
            return camera != null ? camera.transform : null;
        }
    }
}
