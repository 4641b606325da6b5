using System.Collections.Generic;

/// <summary>
/// A recorded battle command. GetType gives the class name written in the replay ("c"), GetData and
/// LoadData its data ("d").
/// </summary>
public interface ICommand
{
    void Execute();
    string GetType();
    Dictionary<string, object> GetData();
    void LoadData(Dictionary<string, object> p_dic);
}
