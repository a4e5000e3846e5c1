/*
 * Drives the on-screen driving controls. One of two serialized control panels, normal or mirrored,
 * is chosen from the profile's layout option, and its widgets are copied into the public
 * properties that the rest of the class and outside callers use. RefreshInvertedOption must run
 * before anything touches those properties; Start does this, and each run also redoes tilt
 * placement and notifies listeners. Callers feed pedal, gear and steering values into the Refresh
 * methods, which move and tint the chosen panel's sprites. Show slides the side panels in or out,
 * while ReadyToDrive and Accelerated bracket the wait before the first acceleration and start or
 * stop the delayed tutorial hints.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Management;
using Stages;

namespace UserInterface
{
    public class ControlsHelper : UserInterfaceHelper
    {
        /// <summary>
        /// Normal and mirrored widget sets. Awake hides both, and only the one picked by
        /// RefreshInvertedOption becomes InterfaceObject and is shown by the base class.
        /// </summary>
        public ControlsPanel Controls;
        public ControlsPanel ControlsInverted;

        public GameObject TouchCollider;

        public Color IndicatorAccelerateColor;
        public Color IndicatorBrakeColor;
        /// <summary>
        /// Records which pedal last drove the shared indicator slider, so the slider's color is
        /// reassigned only when the pedal kind changes.
        /// </summary>
        private enum LastIndicator { None, Acceleration, Braking }
        private Transform _wheelTrans;
        private Transform _accTrans;
        private Transform _braTrans;
        private Transform _gearTrans;
        /// <summary>
        /// Sign of the accelerator's z tilt per full press: 3 for the normal layout and -3 for the
        /// mirrored one, set in RefreshInvertedOption.
        /// </summary>
        private float _accRotation = 3;

        private LastIndicator _lastIndicator;
        private float _lastIndicatorValue;
        /// <summary>
        /// Each sprite's own alpha, before the layout alpha was applied to it.
        /// </summary>
        private readonly Dictionary<UIWidget, float> _ownAlpha = new Dictionary<UIWidget, float>();

        public event Action OnRefreshedInvertedLayout;

        /// <summary>
        /// These properties stay null until RefreshInvertedOption has run, and they are all
        /// reassigned together whenever the layout option is refreshed.
        /// </summary>
        public GameObject AccelerateToStart { get; private set; }
        public UISlider Indicator { get; private set; }
        public UISprite IndicatorSprite { get; private set; }

        public GameObject TutorialHolder { get; private set; }
        public GameObject TutorialTooltip { get; private set; }
        public GameObject TutorialGesture { get; private set; }
        public TweenScale TutorialTooltipTween { get; private set; }
        public TweenPosition TutorialGestureTween { get; private set; }
        public TweenPosition LeftTween { get; private set; }
        public TweenPosition RightTween { get; private set; }
        public Dragging.InputReciever SteeringWheel { get; private set; }
        public Dragging.InputReciever Accelerator { get; private set; }
        public Dragging.InputReciever Brakes { get; private set; }
        public Dragging.InputReciever Gears { get; private set; }
        public Dragging.InputReciever Camera { get; private set; }
        public GameObject PracticeIcon { get; private set; }
        public Vector2 TiltOffBrakesPosition { get; private set; }
        public Vector2 TiltOnBrakesPosition { get; private set; }

        /// <summary>
        /// Set by ReadyToDrive and cleared by Accelerated. Show uses it to restore the start prompt
        /// when the controls are shown again before the player has accelerated.
        /// </summary>
        [HideInInspector]
        public bool Ready { get; set; }

        private void Awake()
        {
            Controls.MainHolder.SetActive(false);
            ControlsInverted.MainHolder.SetActive(false);
        }

        private void Start()
        {
            // The panel is picked first because every following line reads properties that this
            // call assigns.
            RefreshInvertedOption();
            // Parks both side panels at their tween start, so the first Show slides them in from
            // there.
            LeftTween.transform.localPosition = LeftTween.@from;
            RightTween.transform.localPosition = RightTween.@from;
            // Stretches the indicator sprite to the NGUI root's manual height less 60; for
            // example, 720 gives 660.
            IndicatorSprite.height = NguiRoot.manualHeight - 60;
            AccelerateToStart.SetActive(false);
            TutorialHolder.SetActive(false);
        }

        public override System.Collections.IEnumerator Show(bool visible)
        {
            // Hidden when showing and when hiding; when showing, it returns only after the first
            // move has been made.
            PracticeIcon.SetActive(false);
            if (!visible)
            {
                // Plays the slide tweens backward, and the half-second wait below lets them finish
                // before the base class hides the panel.
                LeftTween.Play(false);
                RightTween.Play(false);
                // Stopped by name because ShowTutorialTips is started by name, and Unity stops
                // string-started coroutines only this way.
                StopCoroutine("ShowTutorialTips");
                AccelerateToStart.SetActive(false);
                TutorialHolder.SetActive(false);
                Managers.AppGameGui.Tutorial.InterfaceObject.SetActive(false);
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                // Scales each sprite's own alpha, as the scene or Reset set it, so showing again
                // does not dim the sprites further.
                RefreshLayoutAlpha(
                    SteeringWheel.Sprite,
                    Accelerator.Sprite,
                    Brakes.Sprite,
                    Gears.Sprite,
                    Gears.Sprite2,
                    Camera.Sprite,
                    Camera.Sprite2);
            }
            yield return StartCoroutine(base.Show(visible));
            if (visible)
            {
                LeftTween.Play(true);
                RightTween.Play(true);
                // Waits for the slide-in to finish before deciding on the tutorial overlay and the
                // start prompt.
                yield return new WaitForSeconds(0.5f);

                Managers.AppGameGui.Tutorial.InterfaceObject.SetActive(Managers.AppGameGui.Tutorial.ShouldBeVisible);
                // The start prompt is raised again only when the player was already waiting to
                // accelerate and no tutorial overlay covers the controls.
                if (Ready && !Managers.AppGameGui.Tutorial.ShouldBeVisible)
                {
                    ReadyToDrive();
                }
                if (Managers.AppGameGui.GameManager.FirstMoveDone)
                {
                    PracticeIcon.SetActive(Managers.AppGameGui.GameManager.PracticeMode || Managers.Runner.Stage == AppRunner.StageType.NewbiesArea);
                }
            }
        }

        /// <summary>
        /// Ngui also helps to modify color of a sprite, so we use it to colourize brakes/gears if needed
        /// </summary>
        public void Reset(SerialWinningConditions conditions)
        {
            // Disabled controls are tinted translucent red. This overwrites any layout alpha
            // applied earlier, so the next show scales these alphas as their own.
            Brakes.Sprite.color = conditions.CanBrake ? Color.white : new Color(1, 0, 0, 0.3f);
            Gears.Sprite.color = conditions.CanShiftGears ? Color.white : new Color(1, 0, 0, 0.3f);
            Gears.Sprite2.color = conditions.CanShiftGears ? Color.white : new Color(1, 0, 0, 0.3f);
            // Dropping the cached alphas makes the next RefreshLayoutAlpha take the tint alpha as
            // the sprite's own; for example, 0.3 times a LayoutAlpha of 0.5 gives 0.15.
            _ownAlpha.Remove(Brakes.Sprite);
            _ownAlpha.Remove(Gears.Sprite);
            _ownAlpha.Remove(Gears.Sprite2);
        }
        public void RefreshGears(int direction)
        {
            var newScale = _gearTrans.localScale;
            // Keeps the scale's magnitude and takes its sign from direction, so -1 mirrors the
            // gear sprite vertically and 1 shows it upright.
            newScale.y = Math.Abs(newScale.y) * direction;
            _gearTrans.localScale = newScale;
        }

        public void RefreshPedals(float accelerate, float brake)
        {
            // A brake press shrinks the pedal by up to 10 percent: brake 1 gives scale 0.9, and
            // brake 0 gives 1.
            _braTrans.localScale = Vector3.one * (1 - brake*0.1f);
            // The accelerator tips forward 20 degrees per full press and leans on z by
            // _accRotation; for example, accelerate 0.5 in the normal layout gives (10, 0, 1.5).
            _accTrans.localRotation = Quaternion.Euler(20 * accelerate, 0, _accRotation * accelerate);

            // Braking wins over accelerating when both are pressed, because the slider shows only
            // one value at a time.
            if (brake > 0)
            {
                if (_lastIndicator != LastIndicator.Braking)
                {
                    IndicatorSprite.color = IndicatorBrakeColor;
                }
                _lastIndicatorValue = brake;
                _lastIndicator = LastIndicator.Braking;
            }
            else if (accelerate > 0)
            {
                if (_lastIndicator != LastIndicator.Acceleration)
                {
                    IndicatorSprite.color = IndicatorAccelerateColor;
                }
                _lastIndicatorValue = accelerate;
                _lastIndicator = LastIndicator.Acceleration;
            }
            else
            {
                // The color is left as it was; since the kind becomes None, the next press of
                // either pedal sets its color again.
                _lastIndicatorValue = 0;
                _lastIndicator = LastIndicator.None;
            }
            Indicator.value = _lastIndicatorValue;
        }
        public void RefreshSteeringWheel(float rotation)
        {
            // The rotation is absolute, not additive: each call replaces the whole rotation with
            // the negated angle about z.
            _wheelTrans.localEulerAngles = new Vector3(0, 0, -rotation);
        }

        public void ReadyToDrive()
        {
            AccelerateToStart.SetActive(true);
            // Started by name so that Accelerated and Show can stop it by name before its
            // one-second delay ends.
            StartCoroutine("ShowTutorialTips");
            Ready = true;
        }

        public void Accelerated()
        {
            PracticeIcon.SetActive(Managers.AppGameGui.GameManager.PracticeMode || Managers.Runner.Stage == AppRunner.StageType.NewbiesArea);
            AccelerateToStart.SetActive(false);
            // Stops hints that are still waiting on their delay, then hides any hints already
            // shown.
            StopCoroutine("ShowTutorialTips");
            TutorialHolder.SetActive(false);
            Ready = false;
        }

        public void RefreshInvertedOption()
        {
            // Copies every widget reference from one panel, so the rest of the class never needs
            // to know which layout is active.
            if (Managers.Profiles.Options.Graphics.InvertLayout)
            {
                AccelerateToStart = ControlsInverted.AccelerateToStart;
                Indicator = ControlsInverted.Indicator;
                IndicatorSprite = ControlsInverted.IndicatorSprite;
                TutorialHolder = ControlsInverted.TutorialHolder;
                TutorialTooltip = ControlsInverted.TutorialTooltip;
                TutorialGesture = ControlsInverted.TutorialGesture;
                TutorialTooltipTween = ControlsInverted.TutorialTooltipTween;
                TutorialGestureTween = ControlsInverted.TutorialGestureTween;
                LeftTween = ControlsInverted.LeftTween;
                RightTween = ControlsInverted.RightTween;
                SteeringWheel = ControlsInverted.SteeringWheel;
                Accelerator = ControlsInverted.Accelerator;
                Brakes = ControlsInverted.Brakes;
                Gears = ControlsInverted.Gears;
                Camera = ControlsInverted.Camera;
                PracticeIcon = ControlsInverted.PracticeIcon;
                TiltOffBrakesPosition = ControlsInverted.TiltOffBrakesPosition;
                TiltOnBrakesPosition = ControlsInverted.TiltOnBrakesPosition;
                // This base-class object is what Show activates and deactivates, so it must point
                // at the chosen panel.
                InterfaceObject = ControlsInverted.MainHolder;
                _accRotation = -3;
            }
            else
            {
                AccelerateToStart = Controls.AccelerateToStart;
                Indicator = Controls.Indicator;
                IndicatorSprite = Controls.IndicatorSprite;
                TutorialHolder = Controls.TutorialHolder;
                TutorialTooltip = Controls.TutorialTooltip;
                TutorialGesture = Controls.TutorialGesture;
                TutorialTooltipTween = Controls.TutorialTooltipTween;
                TutorialGestureTween = Controls.TutorialGestureTween;
                LeftTween = Controls.LeftTween;
                RightTween = Controls.RightTween;
                SteeringWheel = Controls.SteeringWheel;
                Accelerator = Controls.Accelerator;
                Brakes = Controls.Brakes;
                Gears = Controls.Gears;
                Camera = Controls.Camera;
                PracticeIcon = Controls.PracticeIcon;
                TiltOffBrakesPosition = Controls.TiltOffBrakesPosition;
                TiltOnBrakesPosition = Controls.TiltOnBrakesPosition;
                InterfaceObject = Controls.MainHolder;
                _accRotation = 3;
            }
            // Transforms are cached after the swap so that the Refresh methods move the active
            // panel's sprites.
            _wheelTrans = SteeringWheel.Sprite.transform;
            _accTrans = Accelerator.Sprite.transform;
            _braTrans = Brakes.Sprite.transform;
            // Gear direction flips Sprite2, not Sprite.
            _gearTrans = Gears.Sprite2.transform;
            // Brake placement depends on which panel is active, so tilt placement is redone for
            // the new panel.
            RefreshTiltOption();
            // Listeners run only after all properties and cached transforms have been updated.
            if (OnRefreshedInvertedLayout != null)
            {
                OnRefreshedInvertedLayout();
            }
        }
        public void RefreshTiltOption()
        {
            // With tilt steering on, the wheel is hidden and the brake pedal moves into the
            // wheel's parent at TiltOnBrakesPosition; otherwise the pedal returns beside the
            // accelerator.
            if (Managers.Profiles.Options.Controls.TiltSteering)
            {
                SteeringWheel.gameObject.SetActive(false);
                // The parent is changed before localPosition is set, because localPosition is read
                // relative to the new parent.
                Brakes.transform.parent = SteeringWheel.transform.parent;
                Brakes.transform.localPosition = TiltOnBrakesPosition;
            }
            else
            {
                SteeringWheel.gameObject.SetActive(true);
                Brakes.transform.parent = Accelerator.transform.parent;
                Brakes.transform.localPosition = TiltOffBrakesPosition;
            }
        }

        private void RefreshLayoutAlpha(params UIWidget[] controls)
        {
            foreach(var control in controls)
            {
                var c = control.color;
                // The first alpha seen for a widget is kept as its own. For example, an own alpha
                // of 0.8 with LayoutAlpha 0.5 gives 0.4 on every show, instead of 0.4 and then
                // 0.2.
                if (!_ownAlpha.ContainsKey(control)) _ownAlpha[control] = c.a;
                c.a = _ownAlpha[control] * Managers.Profiles.Options.Graphics.LayoutAlpha;
                control.color = c;
            }
        }
        /// <summary>
        /// Delayed hints: after one second the hint holder appears, and both tweens restart from
        /// their beginning. The tooltip shows only in the Tutorial and NewbiesArea stages.
        /// </summary>
        private System.Collections.IEnumerator ShowTutorialTips()
        {
            yield return new WaitForSeconds(1);
            TutorialHolder.SetActive(true);
            TutorialTooltip.SetActive(Managers.Runner.Stage == AppRunner.StageType.Tutorial || Managers.Runner.Stage == AppRunner.StageType.NewbiesArea);
            // Calling Reset before Play restarts each tween from its start on every run, instead
            // of resuming where it stopped.
            TutorialTooltipTween.Reset();
            TutorialTooltipTween.Play(true);
            TutorialGestureTween.Reset();
            TutorialGestureTween.Play(true);
        }
    }

    /// <summary>
    /// One layout's widgets as assigned in the inspector. ControlsHelper holds two of these and
    /// copies one into its properties.
    /// </summary>
    [Serializable]
    public class ControlsPanel
    {
        public GameObject MainHolder;
        public GameObject AccelerateToStart;
        public UISlider Indicator;
        public UISprite IndicatorSprite;

        public GameObject TutorialHolder;
        public GameObject TutorialTooltip;
        public GameObject TutorialGesture;
        public TweenScale TutorialTooltipTween;
        public TweenPosition TutorialGestureTween;
        public TweenPosition LeftTween;
        public TweenPosition RightTween;
        public Dragging.InputReciever SteeringWheel;
        public Dragging.InputReciever Accelerator;
        public Dragging.InputReciever Brakes;
        public Dragging.InputReciever Gears;
        public Dragging.InputReciever Camera;
        public GameObject PracticeIcon;
        /// <summary>
        /// Local positions for the brake pedal with tilt steering off and on, applied by
        /// RefreshTiltOption after reparenting.
        /// </summary>
        public Vector2 TiltOffBrakesPosition;
        public Vector2 TiltOnBrakesPosition;
    }
}
