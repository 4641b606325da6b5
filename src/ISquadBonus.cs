/// <summary>
/// A bonus carried by a squad; JSON gives the text kept in the squad's metadata.
/// </summary>
public interface ISquadBonus
{
    BonusType GetBonusType();
    void Bind(Squad p_squad);
    void Load();
    void Unload();
    string JSON();
}
