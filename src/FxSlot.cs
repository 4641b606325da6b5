/*
 * Finds, by name, a child transform that serves as a named slot on a GameObject, and caches the
 * results. The cache is a static list shared by every caller. FindSlot prunes entries whose
 * GameObject is gone, reuses or creates the entry for a (GameObject, slot name) pair, and searches
 * the hierarchy again when the cached transform is missing. The slot enum's ToString value is the
 * child name it looks for.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

[Serializable]
public class FxSlot
{
    private GameObject _gameObject;
    private FxSlotName _slotName;
    private Transform _transform;

    public FxSlot(GameObject p_gameObject, FxSlotName p_slotNamed)
    {
        _slotName = p_slotNamed;
        UpdateSlot(p_gameObject);
    }

    /// <summary>
    /// Static cache that is shared across all callers and scenes. Entries leave it only through the
    /// pruning in FindSlot.
    /// </summary>
    private static List<FxSlot> _slotCollection = new List<FxSlot>();

    /// <summary>
    /// Returns null when p_gameObject is null or when no transform in its hierarchy has the slot's
    /// name.
    /// </summary>
    static public Transform FindSlot(GameObject p_gameObject, FxSlotName p_slotNamed)
    {
        if (p_gameObject != null)
        {
            FxSlot slot = null;
            // Walks the list backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = _slotCollection.Count - 1; i >= 0; i--)
            {
                FxSlot s = _slotCollection[i];
                if (s._gameObject == null)
                {
                    _slotCollection.RemoveAt(i);
                }
                else
                {
                    if (s._gameObject == p_gameObject && s._slotName == p_slotNamed)
                    {
                        slot = s;
                        break;
                    }
                }
            }
            if (slot == null)
            {
                slot = new FxSlot(p_gameObject, p_slotNamed);
                _slotCollection.Add(slot);
            }
            // A cached slot whose transform is still null is searched for again on each call, so a
            // child added later can still be found.
            if (slot._transform == null)
            {
                slot.UpdateSlot(p_gameObject);
            }
            if (slot != null && slot._transform != null)
            {
                return slot._transform;
            }
        }

        return null;
    }

    private void UpdateSlot(GameObject p_gameObject)
    {
        FindTransformRecursive(p_gameObject.transform, _slotName.ToString(), ref _transform);
    }

    /// <summary>
    /// Depth-first search that stops going down a branch at a matching node but keeps checking that
    /// node's siblings. When several nodes match, the last one visited wins. For example, with root
    /// &gt; A("Head") and root &gt; B &gt; C("Head"), list ends up as C. When nothing matches, list
    /// keeps its previous value.
    /// </summary>
    private static void FindTransformRecursive(Transform parent, string name, ref Transform list)
    {
        if (parent.name.Equals(name))
        {
            list = parent;
        }
        else
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                FindTransformRecursive(child, name, ref list);
            }
        }
    }
}
