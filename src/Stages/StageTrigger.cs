/*
 * Starts, when the first collider enters, a coroutine that steps through Actions, either waiting
 * or tweening Target to a position; the list runs once, or repeats while Loop is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Stages {
    public class StageTrigger : Base.BaseBehaviour {
        public GameObject Target;
        public List<SerialActionTrigger> Actions = new List<SerialActionTrigger>();
         public bool Loop;

        public enum TriggerActionType {
            Wait,
            Move,
        }

        bool _touched;
        bool _done;

        void OnTriggerEnter(Collider collider) {
            if (!_touched) {
                _touched = true;
                StartCoroutine(Run());
            }
        }

        IEnumerator Run() {
            // _done is set after the first pass, so without Loop the list runs once.
            while (!_done || Loop) {
                foreach (var step in Actions) {
                    if (step.Action == TriggerActionType.Wait) {
                        yield return new WaitForSeconds(step.Duration);
                    } else if (step.Action == TriggerActionType.Move) {
                        var tween = TweenPosition.Begin(Target, step.Duration, step.To);
                        tween.method = step.TweenMethod;
                        tween.Play(true);

                        // Otherwise the next step starts a frame later while the tween still runs.
                        if (step.WaitForFinish) {
                            yield return new WaitForSeconds(step.Duration);
                        } else {
                            yield return 0;
                        }
                    }
                }
                _done = true;
                // Yields a frame so an empty list with Loop set does not hang.
                yield return 0;
            }
        }
    }
}
