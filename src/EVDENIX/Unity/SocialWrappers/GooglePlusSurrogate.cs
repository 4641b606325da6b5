using UnityEngine;

namespace EVDENIX.Unity.SocialWrappers
{
    /// <summary>
    /// Forwards Unity's OnApplicationPause callback to OnApplicationPaused subscribers. Destroy
    /// drops every subscriber before destroying the whole GameObject.
    /// </summary>
    public class GooglePlusSurrogate : MonoBehaviour
    {
        public event System.Action<bool> OnApplicationPaused;
        private void OnApplicationPause(bool p_flag)
        {
            if (OnApplicationPaused != null) OnApplicationPaused(p_flag);
        }

        public void Destroy()
        {
            OnApplicationPaused = null;
            GameObject.Destroy(this.gameObject);
        }
    }
}
