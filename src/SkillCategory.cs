/// <summary>
/// Skill categories.
/// </summary>
public enum SkillCategory
{
}
