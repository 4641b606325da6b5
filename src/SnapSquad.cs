/*
 * Records which squad an object is snapped to, together with the snapping distance and team.
 * SnapTo publishes an UpdateSnapSquad notification only when the squad index actually changes.
 */
using UnityEngine;

public class UpdateSnapSquad
{
    public SnapSquad m_snapSquad;

    public UpdateSnapSquad(SnapSquad p_snapSquad)
    {
        this.m_snapSquad = p_snapSquad;
    }
}

public class SnapSquad
{
    private int _squadId;

    public TeamPlayer m_team;

    public float m_distance;

    public int SquadId
    {
        get
        {
            return this._squadId;
        }
    }

    public SnapSquad(float p_distance, TeamPlayer p_team)
    {
        // -1 means not snapped; SnapSquadContainer treats any SquadId of 0 or above as snapped.
        this._squadId = -1;
        this.m_distance = p_distance;
        this.m_team = p_team;
    }

    public void SnapTo(int p_squadId)
    {
        if (this._squadId != p_squadId)
        {
            this._squadId = p_squadId;
            NotificationSystem.Publish(new UpdateSnapSquad(this));
        }
    }
}
