/*
 * Ends the battle through BattleSystem.EndBattle with a stored result. The result is serialized to
 * JSON and rebuilt from a dictionary.
 */
using System.Collections.Generic;

public class CommandBattleEnd : ICommand
{
	BattleResult _battleResult;
	bool _displayPopup;
	
	public CommandBattleEnd()
	{
	}
	
	public CommandBattleEnd(BattleResult p_battleResult, bool p_displayPopup)
	{
		_battleResult   = p_battleResult;
		_displayPopup   = p_displayPopup;
	}
    public void Execute()
	{
		BattleSystem.EndBattle(_battleResult, _displayPopup, true, 3f);
	}
	
	public string GetType()
	{
		return "CommandBattleEnd";
	}
	
    public Dictionary<string, object> GetData()
	{
		return _battleResult.JSON();
	}
	
	public void LoadData(Dictionary<string, object> p_dic)
	{
        _battleResult = new BattleResult(p_dic);
		// The popup flag is not serialized, so loaded commands always show it.
		_displayPopup = true;
	}

}
