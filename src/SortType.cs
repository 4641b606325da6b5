/// <summary>
/// Unit evolution categories. Flags: evolutions are filtered with & (UnitEvolutionsContainer), and
/// All holds every category.
/// </summary>
[System.Flags]
public enum SortType
{
    Stat = 1 << 0,
    Leadership = 1 << 1,
    Power = 1 << 2,
    All = Stat | Leadership | Power
}
