/*
 * Draws a squad's planned order path as a pooled spline trail. SetSquad spawns the trail through
 * InitPath, which collects its mesh filters and renderers, sets colours and builds the path.
 * Update rebuilds the path whenever the squad's order is flagged dirty, spawning a new trail if
 * the old one was cleaned away. Squad edition events rebuild the path, and selection events
 * refresh the highlight. UpdatePath finds NavMesh paths from the squad to its destination,
 * optionally through a waypoint, and writes the corners into the group's m_orderPath list. It
 * smooths them and hands them to the trail renderer.
 */
using System;
using System.Collections.Generic;
using EVDENIX.Unity;
using UnityEngine;

public class OrderPathDisplay : MonoBehaviour
{
	public GameObject m_trailPrefab;

	public Texture m_trailNormal;

	public Texture m_trailHighlighted;

	private Squad _squad;

	private GameObject _trailObject;

	private SplineTrailRenderer _trailRenderer;

	private MeshFilter[] _meshFilters;

	private MeshRenderer[] _meshRenderers;

	private ActiveOrderDisplay _activeOrderDisplay;

	public void SetSquad(Squad p_squad)
	{
		this._squad = p_squad;
		this.InitPath();
	}

	private void Start()
	{
		// Subscribing lets the HandleEvent overloads below receive published notifications.
		NotificationSystem.Subscribe(this, false);
	}

	public void HandleEvent(SquadEditionEvent p_event)
	{
		this.UpdatePath(null);
	}

	public void HandleEvent(SquadSelectionEvent p_event)
	{
		this.UpdateColor(false);
	}

	public void HandleEvent(OrderSelectionEvent p_event)
	{
		this.UpdateColor(false);
	}

	public void HandleEvent(SquadBonusSelectionEvent p_event)
	{
		this.UpdateColor(false);
	}

	private void OnDestroy()
	{
		// Clearing the squad first keeps later path or colour updates from touching it while the
		// trail is returned to the pool.
		this._squad = null;
		this.CleanPath();
	}

	private void Update()
	{
		if (this._squad != null && this._squad.m_order != null && this._squad.m_order.m_dirty)
		{
			// A null renderer means the trail was cleaned away, e.g. when the order was removed,
			// so a new one is spawned.
			if (this._trailRenderer == null)
			{
				this.InitPath();
			}
			else
			{
				this.UpdatePath(null);
			}
			// The flag is cleared even when no valid path was found, so a failing path is not
			// recomputed every frame until the order is dirtied again.
			if (this._squad != null && this._squad.m_order != null)
			{
				this._squad.m_order.m_dirty = false;
			}
		}
	}

	/// <summary>
	/// Returns the trail to the pool and drops every cached reference; with nothing spawned it only
	/// nulls fields.
	/// </summary>
	private void CleanPath()
	{
		if (this._trailObject != null)
		{
			PoolSystem.Despawn(this._trailObject);
		}
		this._activeOrderDisplay = null;
		this._meshFilters = null;
		this._meshRenderers = null;
		this._trailObject = null;
		this._trailRenderer = null;
	}

	private void InitPath()
	{
		this.CleanPath();
		this._trailObject = PoolSystem.Spawn(this.m_trailPrefab);
		this._trailObject.SetActive(true);
		this._trailRenderer = this._trailObject.GetComponent<SplineTrailRenderer>();
		// NavMesh corners are world positions, so the trail sits at the origin to draw them
		// unshifted.
		this._trailRenderer.transform.position = new Vector3(0f, 0f, 0f);
		this._activeOrderDisplay = this._trailObject.GetComponent<ActiveOrderDisplay>();
		GameObject gameObjectForType = this._activeOrderDisplay.GetGameObjectForType(ActiveOrderType.Normal);
		// UpdateColor indexes these renderers 0 to 2, so the Normal object needs at least three of
		// them.
		this._meshRenderers = gameObjectForType.GetComponentsInChildren<MeshRenderer>(true);
		this._meshFilters = this._activeOrderDisplay.GetComponentsInChildren<MeshFilter>(true);
		if (this._meshFilters != null)
		{
			this._trailRenderer.m_meshFilter.Clear();
			this._trailRenderer.m_meshFilter.AddRange(this._meshFilters);
			this._trailRenderer.UpdateMeshFilter();
		}
		this.UpdateColor(true);
		this.UpdatePath(null);
	}

	private void UpdateColor(bool p_init = false)
	{
		// A squad counts as highlighted when it is selected, its order is the selected order, or
		// the selected squad bonus belongs to it.
		bool highlighted = this._squad != null && (Squad.Selected == this._squad || (this._squad.m_order != null && this._squad.m_order == Order.Selected) || (SquadBonus.Selected != null && this._squad == SquadBonus.Selected.m_squad));
		if (this._activeOrderDisplay != null)
		{
			if (this._squad != null && this._squad.m_hero != null)
			{
				// Colours are applied on initialisation and whenever highlighted, and left as they
				// were when the highlight ends.
				if (highlighted || p_init)
				{
					this._activeOrderDisplay.SetColorForType(ActiveOrderType.Normal, this._squad.m_hero.m_arrowLitColor, this._squad.m_hero.m_arrowUnlitColor, null);
				}
			}
			if (this._squad != null && this._squad.m_hero != null && highlighted)
			{
				this._activeOrderDisplay.SetType(this._squad.m_hero.m_pathTypeOverride);
			}
			else
			{
				this._activeOrderDisplay.SetType(ActiveOrderType.Normal);
			}
		}
		// Renderer 0 is always shown; renderers 1 and 2 only while highlighted.
		if (this._meshRenderers != null)
		{
			if (this._meshRenderers[0] != null)
			{
				this._meshRenderers[0].enabled = true;
			}
			if (this._meshRenderers[1] != null)
			{
				this._meshRenderers[1].enabled = highlighted;
			}
			if (this._meshRenderers[2] != null)
			{
				this._meshRenderers[2].enabled = highlighted;
			}
		}
	}

	private void UpdatePath(Notification p_notification = null)
	{
		// Without an order the trail is despawned and the group's path emptied; the block below is
		// then skipped since the renderer is null.
		if (this._squad != null && this._squad.m_order == null)
		{
			this.CleanPath();
			if (this._squad.m_group != null && this._squad.m_group.m_move != null)
			{
				this._squad.m_group.m_move.m_orderPath.Clear();
			}
		}
		if (this._trailRenderer != null)
		{
			bool show = false;
			if (this._squad != null && this._squad.m_order != null && this._squad.m_group != null && this._squad.m_group.m_move != null)
			{
				List<Vector3> orderPath = this._squad.m_group.m_move.m_orderPath;
				// m_orderPath belongs to the group's move component, so it is cleared and refilled
				// in place for anyone reading it.
				orderPath.Clear();
				Vector3 position = this._squad.Position;
				if (this._squad.m_order.m_waypointEnabled)
				{
					NavMeshPath toWaypointPath = new NavMeshPath();
					NavMeshPath fromWaypointPath = new NavMeshPath();
					NavMesh.CalculatePath(position, this._squad.m_order.m_waypoint, -1, toWaypointPath);
					NavMesh.CalculatePath(this._squad.m_order.m_waypoint, this._squad.m_order.m_destination, -1, fromWaypointPath);
					if (toWaypointPath.status != NavMeshPathStatus.PathInvalid && fromWaypointPath.status != NavMeshPathStatus.PathInvalid)
					{
						orderPath.AddRange(toWaypointPath.corners);
						orderPath.AddRange(fromWaypointPath.corners);
						// Drops the duplicated waypoint corner: to-waypoint corners [A, B, W] plus
						// from-waypoint [W, C, D] give six entries, and RemoveAt(3) leaves [A, B,
						// W, C, D].
						orderPath.RemoveAt(toWaypointPath.corners.Length);
					}
				}
				else
				{
					NavMeshPath directPath = new NavMeshPath();
					NavMesh.CalculatePath(position, this._squad.m_order.m_destination, -1, directPath);
					if (directPath.status != NavMeshPathStatus.PathInvalid)
					{
						orderPath.AddRange(directPath.corners);
					}
				}
				if (orderPath.Count > 0)
				{
					List<Vector3> normalizedPath = new List<Vector3>();
					Utils.NormalizePath(orderPath.ToArray(), ref normalizedPath, 50, 2f);
					// The smoothed path needs at least two points, and its last point is doubled
					// before it goes to the trail renderer.
					if (normalizedPath.Count > 1)
					{
						normalizedPath.Add(normalizedPath[normalizedPath.Count - 1]);
						this._trailRenderer.SetPath(normalizedPath);
						this._squad.m_order.m_dirty = false;
						show = true;
					}
				}
			}
			// The trail stays hidden whenever no drawable path was produced.
			this._trailRenderer.gameObject.SetActive(show);
			if (this._squad != null && this._squad.m_order != null)
			{
				this._squad.m_order.UpdateWaypointTransform(this._squad);
			}
		}
	}
}
