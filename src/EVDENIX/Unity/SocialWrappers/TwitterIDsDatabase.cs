/*
 * Asset storing a Twitter app key and app secret as strings.
 */
namespace EVDENIX.Unity.SocialWrappers
{
    [System.Serializable]
    public class TwitterIDsDatabase : UnityEngine.ScriptableObject
    {
        public string m_twitterAppKey = null;
        public string m_twitterAppSecret = null;
    }
}
