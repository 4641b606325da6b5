/*
 * Fills four stat labels for a unit evolution: hit points, armor, close damage and ranged damage.
 * Each label shows the current value and, when the next evolution changes it, a colored
 * difference. The current bundle is the unit's bundle plus the current evolution's mutagens. The
 * next bundle starts from a copy of that and adds the next evolution's mutagens.
 */
using System.Collections.Generic;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;

public class StatsEvolutionDisplay : MonoBehaviour {
    /// <summary>
    /// Indexed in parallel with `_variableNames`, so it needs at least four entries in the same
    /// order.
    /// </summary>
    public List<Text> m_stats;
    public Color m_upgradeColor;

    private List<string> _variableNames = new List<string>() {"hp"
                                                                              , "armor"
                                                                              , "damage.close"
                                                                              , "damage.range"};

    public void SetUnitEvolution(UnitEvolution p_unitEvolution) {
        // A null evolution, or a unit with no bundle, leaves the labels unchanged.
        if (p_unitEvolution != null) {
            UnitData unitData = p_unitEvolution.UnitData;
            VariableBundle fakeNextBundle = null;
            
            VariableBundle unitBundle = UnitsBundleManager.GetUnitBundle(unitData.m_nameKey);            
            if (p_unitEvolution.CurrentEvolution != null && unitBundle != null) {
                unitBundle.AddMutagens(p_unitEvolution.CurrentEvolution.m_mutagens);
            }

            if (p_unitEvolution.NextEvolution != null && unitBundle != null) {
                fakeNextBundle = new VariableBundle();
                // The copy is taken after the current mutagens are added, so the next values
                // differ from the current ones only by the next evolution's mutagens.
                fakeNextBundle.InitWithBundle(unitBundle);
                fakeNextBundle.AddMutagens(p_unitEvolution.NextEvolution.m_mutagens);
            }

            if (unitBundle != null) {
                for (int i = 0; i < _variableNames.Count; i++) {
                    int value = UnitData.ComputedVariableInt(unitBundle, _variableNames[i]);
                    string s = value.ToString();
                    if (fakeNextBundle != null) {
                        int nextValue = UnitData.ComputedVariableInt(fakeNextBundle, _variableNames[i]);
                        if (nextValue != value) {
                            // For example, hit points going from 120 to 150 display as 120
                            // followed by a colored "+ 30". An unchanged value shows just the
                            // number.
                            s = s + " " + Utils.GetColorString(m_upgradeColor,  "+ " + (nextValue - value));
                        }
                    }
                    m_stats[i].text = s;
                }
            }
        }
    }
}
