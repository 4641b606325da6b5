/*
 * On each battle start, plays the SequencePlayer on the same object if one is attached.
 */
using UnityEngine;
using EVDENIX;

public class TurtleLanding : MonoBehaviour {
    Animator _animator;
    void Start() {
        NotificationSystem.Subscribe(this);
    }

    public void HandleEvent(BattleStartEvent p_event) {
        SequencePlayer sp = GetComponent<SequencePlayer>();
        if(sp != null) {
            sp.Trigger();
        }
    }
}
