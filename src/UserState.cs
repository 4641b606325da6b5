/// <summary>
/// What the player is doing. Flags: UIManager masks states with & (m_ignoredUserState, m_forceHideUserState).
/// </summary>
[System.Flags]
public enum UserState
{
    None = 0,
    EditingActive = 1 << 0,
    EditingPassive = 1 << 1,
    PlayingActive = 1 << 2,
    PlayingPassive = 1 << 3,
    WatchingReplay = 1 << 4
}
