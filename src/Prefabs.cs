/*
 * Each static property loads its prefab from a Resources path on first access and caches it in its
 * own static field; later reads return the cached object.
 */
using UnityEngine;

/// <summary>
/// Permet l'accès aux préfabriqués instanciés par le code en utilisant l'unité via resources.
/// </summary>
public class Prefabs 
{
	/// <summary>
	/// Each field stays null until its property is first read, and the cached object is then shared
	/// by all callers.
	/// </summary>
	static GameObject _activeOrderFeedback;
	static GameObject _activeOrderCursor;
	static GameObject _activeOrderTrail;
	static GameObject _unitRoot;
	static GameObject _groupPrefab;
	static GameObject _loadingBattleResult;
	static GameObject _mapAreaInfo;
	static GameObject _popupRequestError;
	static GameObject _popupBattleResultError;
	static GameObject _popupHeroInfo;
	static GameObject _popupTroopInfo;
	static GameObject _popupInfo;
	static GameObject _heroTalk;
	static GameObject _popupNeedActiveArmy;
    static GameObject _turtleTrainingLoader;
    
	public static GameObject ActiveOrderFeedback
	{
		get 
		{
			// The null test uses Unity's overloaded equality, so an unloaded asset also counts as
			// null. A path that Resources.Load cannot find, or an asset that is not a GameObject,
			// leaves the field null, and it is loaded again on every read.
			if(_activeOrderFeedback == null)
				_activeOrderFeedback = Resources.Load("ActiveOrderFeedback") as GameObject;
			
			return _activeOrderFeedback;
		}
	}

	public static GameObject ActiveOrderCursor
	{
		get 
		{
			if(_activeOrderCursor==null)
				_activeOrderCursor = Resources.Load("ActiveOrderCursor") as GameObject;
			
			return _activeOrderCursor;
		}
	}

	public static GameObject ActiveOrderTrail
	{
		get 
		{
			if(_activeOrderTrail==null)
				_activeOrderTrail = Resources.Load("ActiveOrderTrail") as GameObject;
			
			return _activeOrderTrail;
		}
	}

	public static GameObject UnitRoot
	{
		get 
		{
			// The property name and the resource path differ here: UnitRoot loads the asset called
			// Unit.
			if(_unitRoot==null)
				_unitRoot = Resources.Load("Unit") as GameObject;
			
			return _unitRoot;
		}
	}

	public static GameObject GroupPrefab
    {
        get
        {
            if(_groupPrefab == null)
                _groupPrefab = Resources.Load("Group") as GameObject;
            return _groupPrefab;
        }
    }
	
	public static GameObject LoadingBattleResult
	{
		get 
		{
			if(_loadingBattleResult==null)
				_loadingBattleResult = Resources.Load("UILoadingBattleResult") as GameObject;
			
			return _loadingBattleResult;
		}
	}

	public static GameObject MapAreaInfo
	{
		get 
		{
			if(_mapAreaInfo == null)
				_mapAreaInfo = Resources.Load("UIMapAreaInfo") as GameObject;
			
			return _mapAreaInfo;
		}
	}

	public static GameObject PopupRequestError
	{
		get 
		{
			if(_popupRequestError == null)
				_popupRequestError = Resources.Load("UIPopupRequestError") as GameObject;
			
			return _popupRequestError;
		}
	}

	public static GameObject PopupBattleResultError
	{
		get 
		{
			if(_popupBattleResultError == null)
				_popupBattleResultError = Resources.Load("UIPopupBattleResultError") as GameObject;
			
			return _popupBattleResultError;
		}
	}

	public static GameObject PopupHeroInfo
	{
		get 
		{
			// PopupHeroInfo and PopupTroopInfo load UIPopupInfoHero and UIPopupInfoUnit, with Info
			// placed before the subject.
			if(_popupHeroInfo == null)
				_popupHeroInfo = Resources.Load("UIPopupInfoHero") as GameObject;
			
			return _popupHeroInfo;
		}
	}
	
	public static GameObject PopupTroopInfo
	{
		get 
		{
			if(_popupTroopInfo == null)
				_popupTroopInfo = Resources.Load("UIPopupInfoUnit") as GameObject;
			
			return _popupTroopInfo;
		}
	}

	public static GameObject PopupInfo
	{
		get 
		{
			if(_popupInfo == null)
				_popupInfo = Resources.Load("UIPopupInfo") as GameObject;
			
			return _popupInfo;
		}
	}

	public static GameObject HeroTalk
	{
		get 
		{
			// HeroTalk loads UIHeroDialog, so a search by the property name will not find the
			// asset.
			if(_heroTalk == null)
				_heroTalk = Resources.Load("UIHeroDialog") as GameObject;
			
			return _heroTalk;
		}
	}

	public static GameObject PopupNeedActiveArmy
	{
		get 
		{
			if(_popupNeedActiveArmy == null)
				_popupNeedActiveArmy = Resources.Load("UIPopupNeedActiveArmy") as GameObject;
			
			return _popupNeedActiveArmy;
		}
	}

    public static GameObject TurtleTrainingLoader
    {
        get
        {
            if (_turtleTrainingLoader == null)
			    _turtleTrainingLoader = Resources.Load("TurtleTrainingLoader") as GameObject;
			
			return _turtleTrainingLoader;
        }
    }
}
