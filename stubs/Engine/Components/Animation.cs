// Stand-in for the Unity engine: Animator (parameters and the current state are stored; no clips play),
// controllers, StateMachineBehaviour and the legacy Animation component.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
        readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }
        public float speed { get => m_Speed; set => m_Speed = value; }
        // An animator is bound while it is active and enabled.
        public bool isInitialized => isActiveAndEnabled;

        // Name of the state last started with Play or CrossFade (nothing animates).
        public string currentStateName { get; private set; }
        public Vector3 lookAtPosition { get; private set; }
        public float lookAtWeight { get; private set; }

        public void Play(string stateName) => currentStateName = stateName;
        public void CrossFade(string stateName, float transitionDuration) => currentStateName = stateName;

        public void SetBool(string name, bool value) => m_params[name] = value;
        public void SetFloat(string name, float value) => m_params[name] = value;
        public void SetInteger(string name, int value) => m_params[name] = value;
        /// <summary>
        /// A trigger is stored as a plain true and stays true until ResetTrigger. In Unity, a
        /// trigger also resets itself once a transition consumes it. GetBool on a trigger name
        /// therefore gives true here.
        /// </summary>
        public void SetTrigger(string name) => m_params[name] = true;
        public void ResetTrigger(string name) => m_params[name] = false;
        public bool GetBool(string name) => m_params.TryGetValue(name, out object v) && v is bool b && b;
        public float GetFloat(string name) => m_params.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public int GetInteger(string name) => m_params.TryGetValue(name, out object v) && v is int i ? i : 0;

        public void SetLayerWeight(int layerIndex, float weight) => m_layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => m_layerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f);
        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;
        /// <summary>
        /// Only weight is kept, and the body, head, eyes and clamp weights are ignored. Unity
        /// applies all of them in its IK pass.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) => lookAtWeight = weight;
    }

    public class Animation : Behaviour
    {
        // No clip ever plays.
        public bool isPlaying => false;
    }
}
