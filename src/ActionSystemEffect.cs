public static class ActionSystemEffect
{
	public static void ImpactHP(EVDENIX.Unity.Effect p_effect)
	{
		var unit = (Unit)p_effect.m_target;

		// Positive values heal and negative values damage; zero changes nothing. Both branches
		// make the same m_life null check.
		if (p_effect.m_computedEffectIntValue > 0 && unit.m_life != null)
		{
			unit.m_life.RegisterLifeModification(p_effect.m_computedEffectIntValue, p_effect.m_template.m_tag, (UnityEngine.Vector3)p_effect.m_context[SequenceSystem.kSelfPos]);
		}
		else if (p_effect.m_computedEffectIntValue < 0 && unit.m_life != null)
		{
			// The value passed is still negative, so ApplyDamage receives the signed amount, not
			// its magnitude.
			unit.m_life.ApplyDamage(p_effect.m_computedEffectIntValue, false, p_effect.m_template.m_tag, (UnityEngine.Vector3)p_effect.m_context[SequenceSystem.kSelfPos]);
		}
	}
}
