/*
 * A two-button steering control that turns presses, or the A and D keys, into a smoothed Input
 * value between -1 and 1. Update must run each frame: held input ramps the value linearly, release
 * eases it back toward 0. The visual origin is tilted by up to 45 degrees to match.
 */
using Client.UI;
using Client.UI.Concealers;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.HUD
{
    internal class SteerJoystick
    {
        private Transform originTransform;
        private ExtendedButton buttonLeft;
        private ExtendedButton buttonRight;

        /// <summary>
        /// Last value applied to the origin's rotation, so the transform is only touched when Input
        /// changes.
        /// </summary>
        private float lastInput = 0f;

        public readonly IObjectConcealer concealer;

        public float Sensitivity { get; set; }
        public float Input { get; private set; }

        public SteerJoystick(HUDView hud)
        {
            Sensitivity = 7f; /// hardcoded

            Transform prefab = Resources.Load<Transform>(ResourcesInfo.steerJoystickPrefabPath);
            Transform node = Object.Instantiate(prefab, hud.canvas.transform.Find("Joysticks"), false);
            node.name = prefab.name;

            originTransform = node.Find("Origin");
            buttonLeft = node.FindChildComponent<ExtendedButton>("ButtonLeft");
            buttonRight = node.FindChildComponent<ExtendedButton>("ButtonRight");
            // Both buttons are flagged with pressOnPointerEnter.
            buttonLeft.pressOnPointerEnter = buttonRight.pressOnPointerEnter = true;

            var nodeConcealer = new AlphaScaleConcealer(node.gameObject, false);
            nodeConcealer.Speed = 10f;
            nodeConcealer.SetUpdater(hud);
            concealer = nodeConcealer;
        }

        public void Update()
        {
            // Left is checked first, so holding both sides steers left. At Sensitivity 7, going
            // from 0 to full lock takes about 1/7 s.
            if (buttonLeft.IsPressed || UnityEngine.Input.GetKey(KeyCode.A))
            {
                Input -= Time.deltaTime * Sensitivity;
                if (Input < -1f)
                {
                    Input = -1f;
                }
            }
            else if (buttonRight.IsPressed || UnityEngine.Input.GetKey(KeyCode.D))
            {
                Input += Time.deltaTime * Sensitivity;
                if (Input > 1f)
                {
                    Input = 1f;
                }
            }
            else if (!Input.Equals(0f))
            {
                // Each frame moves Input a fraction deltaTime × Sensitivity of the way toward 0,
                // so it decays rather than snapping back.
                Input = Mathf.Lerp(Input, 0f, Time.deltaTime * Sensitivity);
            }

            if (!lastInput.Equals(Input))
            {
                // Full right (Input 1) tilts the origin -45° about z, and full left tilts it +45°.
                originTransform.rotation = Quaternion.Euler(0f, 0f, Input * -45f);
            }

            lastInput = Input;
        }
    }
}
