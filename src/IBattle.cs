/// <summary>
/// A battle the player can open: campaign stage, computer stage, raid on a player or outpost.
/// </summary>
public interface IBattle
{
    int LocationIndex { get; }

    Price GetBattleTax();
    BattleReward GetReward();
    BattleType GetBattleType();
    string GetName();
    void SetName(string p_name);
    string GetOpponentName();
    string GetMapName();
}
