using System.Collections;
using UnityEngine;
using Unity.EVDENIX;
using UnityEngine.UI;
#if CT_DOTWEEN
using DG.Tweening;
#endif

public class PremiumCollect : MonoBehaviour
{
    public AnimationCurve m_animationCurve;
    public GameObject m_prefab;
    public Transform m_premium;
    public float m_time = 0.8f;
    public Animator m_animator;

    private bool _collectSound;

    void Start()
    {
        NotificationSystem.Subscribe(this, false);
    }

    public void HandleEvent(InAppBuyEvent p_event)
    {
        StartCollect(new Vector3((float)(Screen.width / 2), (float)(Screen.height / 2)), p_event.m_itemAmount);
    }

    public void HandleEvent(FakeCollectEvent p_event)
    {
        StartCollect(new Vector3((float)(Screen.width / 2), (float)(Screen.height / 2)), p_event.m_amount);
    }

    void StartCollect(Vector3 p_pos, int p_amount)
    {
        if(!_collectSound)
        {
            AudioGlobalEmitter.PostEvent("UI_Jade");
            _collectSound = true;
        }

        if (m_prefab != null && m_premium != null)
        {
            int _amount = Mathf.Clamp(p_amount / 100, 10, 50);

            for (int i = 0; i < _amount; i++)
            {
                GameObject _prefab = Instantiate(m_prefab);
                _prefab.transform.SetParent(transform, false);
                _prefab.transform.position = p_pos;
                _prefab.GetComponent<MoveToTarget>().MoveToPosition(m_premium.position, m_time, m_animationCurve);
            }

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(TriggerGlowAnim());
            }
        }
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    IEnumerator TriggerGlowAnim()
    {
        yield return new WaitForSeconds(m_time);
        
        if (m_animator != null)
        {
            m_animator.SetTrigger("TriggerGlow");
        }

        _collectSound = false;
    }
}
