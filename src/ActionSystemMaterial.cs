/*
 * Handles material work for sequence steps: it swaps materials and sorting settings on renderers,
 * refreshes team color displays, and attaches an AnimateMaterial component that receives the
 * animation and the affected transforms. The public step methods differ only in how they gather
 * targets: the owning unit or its whole group, the sequence agent, or an object held in a context
 * variable. Every path calls SwapMaterial first and then sets up the component. AnimMaterial is
 * separate: it samples one animation at a given time and writes the resulting colors and floats
 * onto renderer materials.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public static class ActionSystemMaterial
{
	/// <summary>
	/// Always works on skinned mesh renderers and never defines a custom army color, so the black
	/// color it passes is not used.
	/// </summary>
	public static void AnimateMaterial( Sequence p_sequence, CustomStep p_step, MaterialAnimation p_animation, bool p_onGroup, bool p_setArmyColor, EVDENIX.Unity.NotificationParameter p_notificationParameter = null ) 
	{
		if (p_animation != null)
		{
			Unit owner = p_sequence.Agent.Owner as Unit;

			if (owner != null)
			{
				List<Transform> transforms = new List<Transform>( ) ;
                
				// A unit with no group falls back to the owner alone, even when the group option
				// is set.
				if (p_onGroup && owner.m_group != null)
                {
					for (int iUnit = 0 ; iUnit < owner.m_group.m_units.Count ; iUnit++)
					{
						Unit unit = owner.m_group.m_units[iUnit];
						transforms.Add(unit.m_transform);
					}
				}
				else
				{
					transforms.Add(owner.m_transform);
				}

				SwapMaterial(transforms, p_animation.m_swapAtStart, p_setArmyColor, true, false, Color.black) ;

				// Only one component is set up, on the agent's object, and it receives the whole
				// transform list, including every group member.
				if ( p_sequence.Agent.m_transform != null )
					SetAnimateMaterial(p_sequence.Agent.m_transform.gameObject, p_animation, transforms, p_setArmyColor, true, false, Color.black);
			}
		}	
	}

	/// <summary>
	/// Targets only the sequence agent; the caller chooses the renderer kind and the army color
	/// options.
	/// </summary>
	public static void AnimateMaterialGeneric( Sequence p_sequence, CustomStep p_step, MaterialAnimation p_animation, bool p_setArmyColor, bool p_defineArmyColor, Color p_newColor, bool p_skinnedMesh, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
	{
		if (p_animation != null)
		{
			SequenceAgent agent = p_sequence.Agent;
			List<Transform> transforms = new List<Transform>() { agent.m_transform };
         
			AnimateMaterialGenericInternal(agent.m_transform.gameObject, transforms, p_animation, p_setArmyColor, p_defineArmyColor, p_newColor, p_skinnedMesh);
		}	
	}
    
    /// <summary>
    /// The context value is first resolved as an agent, and that agent's transform is used. Only if
    /// that fails is the value read directly as a GameObject. If it is neither, nothing happens.
    /// </summary>
    public static void AnimateMaterialVariableGeneric( Sequence p_sequence, CustomStep p_step, MaterialAnimation p_animation, string p_variableName, bool p_setArmyColor, bool p_defineArmyColor, Color p_newColor, bool p_skinnedMesh, EVDENIX.Unity.NotificationParameter p_notificationParameter = null ) 
    {
        if( p_animation != null && !string.IsNullOrEmpty(p_variableName) )
        {
            List<Transform> transforms = new List<Transform>( ) ;

            SequenceAgent agent = SequenceSystem.Agent( p_sequence.m_context[p_variableName] ) ;
            GameObject gameObject = p_sequence.m_context[p_variableName] as GameObject;
            
            if( agent != null )
            {
                transforms.Add(agent.m_transform);
                gameObject = agent.m_transform.gameObject;
            }
            else if( gameObject != null )
            {
                transforms.Add(gameObject.transform);
            }
            
            if( gameObject != null && transforms.Count > 0 )
            {
                AnimateMaterialGenericInternal(gameObject, transforms, p_animation, p_setArmyColor, p_defineArmyColor, p_newColor, p_skinnedMesh);
            }
        }
    }
    
    /// <summary>
    /// The swap runs before the animation component is initialized, so the component is set up
    /// after the swapped materials are in place.
    /// </summary>
    private static void AnimateMaterialGenericInternal(GameObject p_gameObject, List<Transform> p_transforms, MaterialAnimation p_animation, bool p_setArmyColor, bool p_defineArmyColor, Color p_newColor, bool p_skinnedMesh)
    {
        SwapMaterial(p_transforms, p_animation.m_swapAtStart, p_setArmyColor, p_skinnedMesh, p_defineArmyColor, p_newColor);

        SetAnimateMaterial(p_gameObject, p_animation, p_transforms, p_setArmyColor, p_skinnedMesh, p_defineArmyColor, p_newColor);
    }

    /// <summary>
    /// Reuses an existing AnimateMaterial on the object, so repeated steps reinitialize one
    /// component instead of stacking new ones.
    /// </summary>
    private static void SetAnimateMaterial(GameObject p_gameObject, MaterialAnimation p_animation, List<Transform> p_transforms, bool p_setArmyColor, bool p_skinnedMesh, bool p_defineArmyColor, Color p_newColor)
    {
        if( p_gameObject != null )
        {
            AnimateMaterial animateMaterial = p_gameObject.GetComponent<AnimateMaterial>() ;

            if( animateMaterial == null )
            {
                animateMaterial = p_gameObject.AddComponent<AnimateMaterial>();
            }

            animateMaterial.Init(p_animation, p_transforms, p_setArmyColor, p_skinnedMesh, p_defineArmyColor, p_newColor );
        }
    }

    /// <summary>
    /// Null transforms are skipped. A null swap still lets the army color update run, so the
    /// material and color steps are independent.
    /// </summary>
    public static void SwapMaterial(List<Transform> p_transforms, MaterialSwap p_material, bool p_setArmyColor, bool p_skinnedMeshRenderer, bool p_defineArmyColor, Color p_newColor)
	{
		if (p_transforms != null)
		{
			for (int iTransform = 0; iTransform < p_transforms.Count ; iTransform++)
			{
				Transform transform = p_transforms[iTransform];
				
				if (transform != null)
				{
					if (p_material != null)
					{                        
						Renderer[] renderers = null;

						if (p_skinnedMeshRenderer)
						{
							// Skinned renderers are searched including inactive children, but mesh
							// renderers only among active ones.
							renderers = transform.GetComponentsInChildren<SkinnedMeshRenderer>(true) ;
						}
						else
						{
							renderers = transform.GetComponentsInChildren<MeshRenderer>() ;
						}
						
						if (renderers != null)
						{
							for (int iRenderer = 0 ; iRenderer < renderers.Length ; iRenderer++)
							{
								Renderer render = renderers[iRenderer];
								
								if (p_material.m_material != null)
								{
									render.material = p_material.m_material;
								}

                                // The sorting order is applied only together with a non-empty
                                // layer name.
                                if (!string.IsNullOrEmpty(p_material.m_sortingLayerName))
								{
									render.sortingLayerName  = p_material.m_sortingLayerName;
									render.sortingOrder = p_material.m_sortingOrder;
								}
							}
						}
					}
                    
					if (p_setArmyColor)
					{
						ColorTeam[] colorTeams = transform.GetComponentsInChildren<ColorTeam>() ;
						
						if (colorTeams != null)
						{
							for (int iColor = 0 ; iColor < colorTeams.Length ; iColor++)
							{
								ColorTeam colorTeam = colorTeams[iColor];

								// With a defined color, the custom color is written before the
								// refresh, so UpdateDisplay already sees the new value.
								if (p_defineArmyColor)
								{
									colorTeam.m_customColor = p_newColor;
									colorTeam.UpdateDisplay(false, true);
								}
								else
								{
									colorTeam.UpdateDisplay(false, false);
								}
								
							}
						}
					}
				}
			}
		}
		
	}

	/// <summary>
	/// Progress is p_time divided by the animation length. For example, 0.5 into a 2 second
	/// animation samples every curve at 0.25.
	/// </summary>
	public static void AnimMaterial(Transform p_transform, MaterialAnimation p_animation, float p_time, bool p_skinnedMeshRenderer)
	{
		if (p_transform != null)
		{
			Renderer[] renderers = null;

			if (p_skinnedMeshRenderer)
			{
				// No inactive flag is passed here, so only active skinned renderers are updated.
				renderers = p_transform.GetComponentsInChildren<SkinnedMeshRenderer>() ;
			}
			else
			{
				renderers = p_transform.GetComponentsInChildren<MeshRenderer>() ;
			}

			if (renderers != null)
			{
				for (int iRenderer = 0 ; iRenderer < renderers.Length ; iRenderer++)
				{
					Renderer render = renderers[iRenderer];

					for (int i = 0; i < p_animation.m_animatedColors.Count; i++)
					{
						MaterialAnimationColor color = p_animation.m_animatedColors[i];

						// Reading Renderer.material gives the renderer its own material instance,
						// so these writes do not change the shared asset.
						render.material.SetColor(color.m_name, color.AnimatedColor(p_time / p_animation.m_time));
					}

					for (int i = 0; i < p_animation.m_animatedFloats.Count; i++)
					{
						MaterialAnimationFloat value = p_animation.m_animatedFloats[i];

						render.material.SetFloat(value.m_name, value.m_value.Evaluate(p_time / p_animation.m_time));
					}
				}
			}

		}
	}
}
