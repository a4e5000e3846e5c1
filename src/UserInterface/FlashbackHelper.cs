/*
 * Drives the flashback screen: showing it hides the banner ad, resets the slider to 1, starts the
 * game manager's flashback and, unless sound is muted, plays a looping sound that a coroutine
 * mutes whenever the slider has been idle for over 0.2 seconds. After the base show coroutine
 * finishes, a ping-pong scale tween pulses the thumb, and players with fewer than 4 flashbacks get
 * a tutorial after 2 seconds. The first slider change hides the tutorial, stops the pulse and
 * reveals the done button. Every change passes the slider value to FlashbackChange, whose result
 * is shown as time only in time attack mode.
 */
using System.Collections;

using UnityEngine;

namespace UserInterface
{
    /// <summary>
    /// Helper class for flashbacking through the scene.
    /// </summary>
    public class FlashbackHelper : UserInterfaceHelper
    {
        public UISlider Slider;
        public GameObject Button;
        public GameObject Tutorial;
        public GameObject TutorialInfo;
        public GameObject AnimatedThumb;
        public AudioSource FlashbackSound;
        public GameObject TimeHolder;
        public UILabel TimeNow;

        private TweenScale _thumbTween;
        private bool _showTutorial;
        private float _lastChange;
        private bool _showTime;

        private void Awake()
        {
            // Both start hidden; the tutorial only appears later through ShowTutorial.
            InterfaceObject.SetActive(false);
            Tutorial.SetActive(false);
        }

        public override IEnumerator Show(bool visible)
        {
            // Set on both show and hide, so the slider callback reads the mode of the current
            // showing.
            _showTime = Managers.Runner.GameMode == Management.AppRunner.GameModeType.TimeAttack;

            Button.SetActive(false);

            // start the flashback routine in the game
            if (visible)
            {
                Management.AppAdvertisement.HideAd(Management.AppAdvertisement.AdType.Banner);

                Slider.value = 1;
                Slider.ForceUpdate();

                TimeHolder.SetActive(_showTime);
                TimeNow.text = global::Base.BaseBehaviour.FormatTime(Managers.AppGameGui.GameManager.FlashbackChange(1));

                Managers.AppGameGui.GameManager.FlashBackStart();

                if (!Managers.Profiles.Options.Sound.MuteSound)
                {
                    // Started by name so the string-based StopCoroutine on hide can stop it; the
                    // sound starts muted and stays silent until the slider moves.
                    StartCoroutine("FlashbackSoundPlayer");
                    FlashbackSound.mute = true;
                    FlashbackSound.Play();
                }
            }
            else
            {
                StopCoroutine("FlashbackSoundPlayer");
            }

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                // _thumbTween is assigned only in Initialize, so Show needs Initialize to have run
                // first.
                _thumbTween.enabled = true;
                _thumbTween.Play(true);

                _showTutorial = true;
                // _showTutorial is set before the 2 second Invoke, so a slider change in that time
                // cancels the tutorial.
                if (Managers.Profiles.Player.Statistics.Totals.Flashbacks < 4) Invoke("ShowTutorial", 2f);
            }
        }

        protected override void Initialize()
        {
            _thumbTween = TweenScale.Begin(AnimatedThumb, 1f, Vector2.one * 1.5f);
            _thumbTween.method = UITweener.Method.Linear;
            _thumbTween.style = UITweener.Style.PingPong;

            // register the change event of the slider
            EventDelegate.Add(Slider.onChange, new EventDelegate.Callback(() =>
            {
                if (!IsVisible) return;

                // An enabled tween marks the first change since this show, so this block runs once
                // per showing.
                if (_thumbTween.enabled)
                {
                    // hide the tutorial
                    Tutorial.SetActive(false);
                    _showTutorial = false;

                    // stop the thumb animation
                    _thumbTween.enabled = false;
                    AnimatedThumb.transform.localScale = Vector3.one;

                    // show the done button
                    Button.SetActive(true);
                }

                _lastChange = Time.time;

                if (_showTime)
                {
                    TimeNow.text = global::Base.BaseBehaviour.FormatTime(Managers.AppGameGui.GameManager.FlashbackChange(UISlider.current.value));
                }
                else
                {
                    Managers.AppGameGui.GameManager.FlashbackChange(UISlider.current.value);
                }
            }));
        }

        private void ShowTutorial()
        {
            if (!_showTutorial) return;

            // The extra info appears only when exactly 1 flashback is counted.
            TutorialInfo.SetActive(Managers.Profiles.Player.Statistics.Totals.Flashbacks == 1);
            Tutorial.SetActive(true);
        }

        private IEnumerator FlashbackSoundPlayer()
        {
            while (true)
            {
                // slider isn't changed yet so mute the sound
                FlashbackSound.mute = Time.time - _lastChange > 0.2f;
                yield return new WaitForSeconds(0.2f);
            }
        }

        // Called from the UI controls
        private void BtnDone()
        {
            FlashbackSound.Stop();
            StartCoroutine(ShowScene(SceneType.GameControls, "FlashbackDone"));
        }
    }
}
