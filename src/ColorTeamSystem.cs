/*
 * Colours newly spawned effects by team: on each InstantiateFxEvent, an effect that has ColorTeam
 * and whose source is a Unit takes that unit's team, trails included.
 */
using UnityEngine;
using EVDENIX.Unity;

public class ColorTeamSystem : MonoBehaviour {
    static ColorTeamSystem _instance;
    static ColorTeamSystem Instance {
        get {
            // The first access creates a new GameObject carrying this component and keeps it
            // across scene loads.
            if(object.ReferenceEquals(null, _instance)) {
                var obj = new GameObject();
                _instance = obj.AddComponent<ColorTeamSystem>();
                DontDestroyOnLoad(obj);
            }
            return _instance;
        }
    }
    void Start() {
        // Events are handled only after this component has started and subscribed.
        NotificationSystem.Subscribe(this);
    }

    public void HandleEvent(InstantiateFxEvent p_event) {
        Unit source = p_event.m_source as Unit;
        ColorTeam fxColor = p_event.m_fx.GetComponent<ColorTeam>();
        if(fxColor != null && source != null) {
            fxColor.SetTeam(source.m_team, true);
        }
    }
}
