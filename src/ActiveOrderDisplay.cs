using UnityEngine;

/// <summary>
/// Look of the active order cursor or trail: one child object per order type, only the current
/// type's shown, each coloured through its renderers' materials.
/// </summary>
public class ActiveOrderDisplay : MonoBehaviour
{
	public GameObject m_normal;
	public GameObject m_fireball;
	public GameObject m_spike;
	public GameObject m_teleport;

	public GameObject GetGameObjectForType(ActiveOrderType p_type)
	{
		switch (p_type)
		{
			case ActiveOrderType.Fireball:
				return m_fireball;
			case ActiveOrderType.Spike:
				return m_spike;
			case ActiveOrderType.Teleport:
				return m_teleport;
			default:
				return m_normal;
		}
	}

	/// <summary>
	/// Shows the type's object and hides the others; a type without its own object shows Normal.
	/// </summary>
	public void SetType(ActiveOrderType p_type)
	{
		GameObject shown = GetGameObjectForType(p_type);
		if (shown == null)
		{
			shown = m_normal;
		}

		GameObject[] all = new GameObject[] { m_normal, m_fireball, m_spike, m_teleport };
		for (int i = 0; i < all.Length; i++)
		{
			if (all[i] != null)
			{
				all[i].SetActive(all[i] == shown);
			}
		}
	}

	public void SetColor(Color? p_litColor, Color? p_unlitColor, Color? p_shadowColor)
	{
		SetColorForType(ActiveOrderType.Normal, p_litColor, p_unlitColor, p_shadowColor);
		SetColorForType(ActiveOrderType.Fireball, p_litColor, p_unlitColor, p_shadowColor);
		SetColorForType(ActiveOrderType.Spike, p_litColor, p_unlitColor, p_shadowColor);
		SetColorForType(ActiveOrderType.Teleport, p_litColor, p_unlitColor, p_shadowColor);
	}

	/// <summary>
	/// A null colour leaves that colour as it is.
	/// </summary>
	public void SetColorForType(ActiveOrderType p_type, Color? p_litColor, Color? p_unlitColor, Color? p_shadowColor)
	{
		GameObject go = GetGameObjectForType(p_type);
		if (go == null)
			return;

		Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			Material material = renderers[i].material;
			if (p_litColor.HasValue)
				material.SetColor("_LitColor", p_litColor.Value);
			if (p_unlitColor.HasValue)
				material.SetColor("_UnlitColor", p_unlitColor.Value);
			if (p_shadowColor.HasValue)
				material.SetColor("_ShadowColor", p_shadowColor.Value);
		}
	}
}
