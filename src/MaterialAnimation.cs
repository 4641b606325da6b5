/*
 * Data assets describing a timed material animation: a material swap at start and at end, plus
 * color and float tracks. MaterialAnimationColor evaluates its gradient at a 0-1 percent and
 * multiplies it by a blend of two palette colors looked up by name; a name missing from
 * ColorPalette falls back to white.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MaterialAnimationColor : MaterialAnimationElement
{
	public Gradient m_value;

	public string m_multiplyColorStart;
	public string m_multiplyColorEnd;

	private Color _colorFirst;
	private Color _colorLast;
	private bool _init = false;

	public void OnEnable()
	{
		UpdateColors();
	}

	private void UpdateColors()
	{
		_init = true;

		_colorFirst = Color.white;
		_colorLast = Color.white;

		if (ColorPalette.Has(m_multiplyColorStart))
			_colorFirst = ColorPalette.Get(m_multiplyColorStart);

		if (ColorPalette.Has(m_multiplyColorEnd))
			_colorLast = ColorPalette.Get(m_multiplyColorEnd);
	}

	public Color AnimatedColor(float p_percent)
	{
		// Colors are looked up lazily here when OnEnable has not run yet.
		if (!_init)
			UpdateColors();

		// Example: at 0.5 it gives the gradient midpoint times the color halfway between the start
		// and end palette colors.
		return m_value.Evaluate(p_percent) * Color.Lerp(_colorFirst, _colorLast, p_percent);
	}
}

[System.Serializable]
public class MaterialAnimationFloat : MaterialAnimationElement
{
	public AnimationCurve m_value;
}

[System.Serializable]
public class MaterialSwap
{
	public string m_sortingLayerName;
	public int m_sortingOrder;

	public Material m_material;
}

[System.Serializable]
public class MaterialAnimation : ScriptableObject
{
	public MaterialSwap m_swapAtStart;

	public float m_time;

	public List<MaterialAnimationColor> m_animatedColors;
	public List<MaterialAnimationFloat> m_animatedFloats;

	public MaterialSwap m_swapAtEnd;
}
