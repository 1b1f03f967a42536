/*
 * Draws a speca's target area flat on the ground with immediate-mode GL after the camera renders.
 * One SetSpeca overload anchors the shape to a caster, with an aim direction and distance; the
 * other anchors it to a transform whose position, rotation and scale are used as they are. Clear
 * drops the target so nothing is drawn. OnPostRender builds one model matrix for the chosen
 * anchor, sets the first pass of lineMaterial, and calls the drawing helper for the area's form.
 * Each helper emits XZ-plane geometry around the local origin in the current fill and outline
 * colours.
 */
using System.Linq;
using UnityEngine;

public class SpecaAreaRenderer : MonoBehaviour
{
	/// <summary>
	/// These are the grey level of the outline and the red level of the fill; the ready pulse moves
	/// the fill between 0.15 and 0.3.
	/// </summary>
	const float FillColorMax = 0.3f;
	const float FillColorMin = 0.15f;
	const float RenderHeight = 0.1f;
	/// <summary>
	/// Arc step in degrees; Angle10 is the same step in radians, and the two must stay equal.
	/// </summary>
	const float Division = 10;
	const float Angle10 = 0.17453292f; // 10 * Mathf.Deg2Rad

	public Material lineMaterial;

	/// <summary>
	/// Recomputed every frame in caster mode; in transform mode, the last values set are kept.
	/// </summary>
	Color lineColor = Color.grey;
	Color fillColor = Color.white;

	SpecaBehaviour speca;
	PartyBehaviour caster;
	Quaternion direction = Quaternion.identity;
	float distance;
	Transform root;

	public void SetSpeca(SpecaBehaviour speca, PartyBehaviour caster, Quaternion direction, float distance)
	{
		this.speca = speca;
		this.caster = caster;
		this.direction = direction;
		this.distance = distance;
	}

	/// <summary>
	/// caster is left as it was here, and OnPostRender uses caster anchoring whenever caster is
	/// set.
	/// </summary>
	public void SetSpeca(SpecaBehaviour speca, Transform root)
	{
		this.speca = speca;
		this.root = root;
	}

	public void Clear()
	{
		speca = null;
		caster = null;
		root = null;
	}

	/// <summary>
	/// Centred on the origin, with width along x and height along z; the outline draws the four
	/// edges as line pairs.
	/// </summary>
	void DrawRectangle(float width, float height)
	{
		var v0 = new Vector3(-width / 2, 0, -height / 2);
		var v1 = new Vector3(width / 2, 0, -height / 2);
		var v2 = new Vector3(-width / 2, 0, height / 2);
		var v3 = new Vector3(width / 2, 0, height / 2);

		UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

		UnityEngine.GL.Color(fillColor);
		UnityEngine.GL.Vertex(v0);
		UnityEngine.GL.Vertex(v1);
		UnityEngine.GL.Vertex(v3);
		UnityEngine.GL.Vertex(v2);

		UnityEngine.GL.End();

		UnityEngine.GL.Begin(UnityEngine.GL.LINES);

		UnityEngine.GL.Color(lineColor);
		UnityEngine.GL.Vertex(v0);
		UnityEngine.GL.Vertex(v1);
		UnityEngine.GL.Vertex(v2);
		UnityEngine.GL.Vertex(v3);
		UnityEngine.GL.Vertex(v0);
		UnityEngine.GL.Vertex(v2);
		UnityEngine.GL.Vertex(v1);
		UnityEngine.GL.Vertex(v3);

		UnityEngine.GL.End();
	}

	void DrawCircle(float radius, float angle)
	{
		// Angles are measured so that 180 degrees points to +z, and the sector is centred on +z.
		// Example: angle 90 puts v at (-0.71r, 0, 0.71r) and u at (0.71r, 0, 0.71r).
		var rfrom = (180 - angle / 2) * Mathf.Deg2Rad;
		var rto = (180 + angle / 2) * Mathf.Deg2Rad;

		var v = new Vector3(-(Mathf.Sin(rfrom) * radius), 0, -(Mathf.Cos(rfrom) * radius));
		var u = new Vector3(-(Mathf.Sin(rto) * radius), 0, -(Mathf.Cos(rto) * radius));

		// Number of whole 10-degree slices; angle 95 gives 9 slices plus a 5-degree remainder.
		var loop = Mathf.FloorToInt(angle / Division);

		// A full circle has no straight edges, so only partial sectors get the two radius lines.
		if (angle < 360)
		{
			UnityEngine.GL.Begin(UnityEngine.GL.LINES);

			UnityEngine.GL.Color(lineColor);
			UnityEngine.GL.Vertex(Vector3.zero);
			UnityEngine.GL.Vertex(v);
			UnityEngine.GL.Vertex(Vector3.zero);
			UnityEngine.GL.Vertex(u);

			UnityEngine.GL.End();
		}

		// Each slice draws one chord of the arc outline and one fan triangle, then moves v to the
		// slice's far point.
		for (int i = 1; i <= loop; i++)
		{
			var r = rfrom + Angle10 * i;
			var t = new Vector3(-(Mathf.Sin(r) * radius), 0, -(Mathf.Cos(r) * radius));

			UnityEngine.GL.Begin(UnityEngine.GL.LINES);

			UnityEngine.GL.Color(lineColor);
			UnityEngine.GL.Vertex(v);
			UnityEngine.GL.Vertex(t);

			UnityEngine.GL.End();

			UnityEngine.GL.Begin(UnityEngine.GL.TRIANGLES);

			UnityEngine.GL.Color(fillColor);
			UnityEngine.GL.Vertex(Vector3.zero);
			UnityEngine.GL.Vertex(v);
			UnityEngine.GL.Vertex(t);

			UnityEngine.GL.End();

			v = t;
		}

		// Closes the leftover sliver to exactly u; when the angle is a multiple of 10, the last
		// slice already ends at u.
		if (angle % Division != 0)
		{
			UnityEngine.GL.Begin(UnityEngine.GL.LINES);

			UnityEngine.GL.Color(lineColor);
			UnityEngine.GL.Vertex(v);
			UnityEngine.GL.Vertex(u);

			UnityEngine.GL.End();

			UnityEngine.GL.Begin(UnityEngine.GL.TRIANGLES);

			UnityEngine.GL.Color(fillColor);
			UnityEngine.GL.Vertex(Vector3.zero);
			UnityEngine.GL.Vertex(v);
			UnityEngine.GL.Vertex(u);

			UnityEngine.GL.End();
		}
	}

	/// <summary>
	/// Uses the same stepping as DrawCircle, but each slice is a quad between the outer and inner
	/// radius; angle 360 with radii 5 and 3 gives a full ring of 36 quads.
	/// </summary>
	void DrawTorus(float outer, float inner, float angle)
	{
		var rfrom = (180 - angle / 2) * Mathf.Deg2Rad;
		var rto = (180 + angle / 2) * Mathf.Deg2Rad;

		float fromSin = -Mathf.Sin(rfrom);
		float fromCos = -Mathf.Cos(rfrom);
		float toSin = -Mathf.Sin(rto);
		float toCos = -Mathf.Cos(rto);

		var o0 = new Vector3(fromSin * outer, 0, fromCos * outer);
		var o1 = new Vector3(toSin * outer, 0, toCos * outer);
		var i0 = new Vector3(fromSin * inner, 0, fromCos * inner);
		var i1 = new Vector3(toSin * inner, 0, toCos * inner);

		var loop = Mathf.FloorToInt(angle / Division);

		// End caps joining the inner and outer edges, drawn only for partial rings.
		if (angle < 360)
		{
			UnityEngine.GL.Begin(UnityEngine.GL.LINES);

			UnityEngine.GL.Color(lineColor);
			UnityEngine.GL.Vertex(o0);
			UnityEngine.GL.Vertex(i0);
			UnityEngine.GL.Vertex(o1);
			UnityEngine.GL.Vertex(i1);

			UnityEngine.GL.End();
		}

		for (int i = 1; i <= loop; i++)
		{
			var r = rfrom + Angle10 * i;

			float currentSin = -Mathf.Sin(r);
			float currentCos = -Mathf.Cos(r);

			var o2 = new Vector3(currentSin * outer, 0, currentCos * outer);
			var i2 = new Vector3(currentSin * inner, 0, currentCos * inner);

			UnityEngine.GL.Begin(UnityEngine.GL.LINES);

			UnityEngine.GL.Color(lineColor);
			UnityEngine.GL.Vertex(o0);
			UnityEngine.GL.Vertex(o2);
			UnityEngine.GL.Vertex(i0);
			UnityEngine.GL.Vertex(i2);

			UnityEngine.GL.End();

			UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

			UnityEngine.GL.Color(fillColor);
			UnityEngine.GL.Vertex(o0);
			UnityEngine.GL.Vertex(o2);
			UnityEngine.GL.Vertex(i2);
			UnityEngine.GL.Vertex(i0);

			UnityEngine.GL.End();

			o0 = o2;
			i0 = i2;
		}

		if (angle % Division != 0)
		{
			UnityEngine.GL.Begin(UnityEngine.GL.LINES);

			UnityEngine.GL.Color(lineColor);
			UnityEngine.GL.Vertex(o0);
			UnityEngine.GL.Vertex(o1);
			UnityEngine.GL.Vertex(i0);
			UnityEngine.GL.Vertex(i1);

			UnityEngine.GL.End();

			UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

			UnityEngine.GL.Color(fillColor);
			UnityEngine.GL.Vertex(o0);
			UnityEngine.GL.Vertex(o1);
			UnityEngine.GL.Vertex(i1);
			UnityEngine.GL.Vertex(i0);

			UnityEngine.GL.End();
		}
	}

	/// <summary>
	/// A plus sign made of two bars, size long and thickness wide. It is filled as the full
	/// vertical bar plus left and right stubs so the centre isn't filled twice, and outlined by 12
	/// perimeter edges.
	/// </summary>
	void DrawCross(float size, float thickness)
	{
		var v0 = new Vector3(-thickness / 2, 0, -size / 2);
		var v1 = new Vector3(thickness / 2, 0, -size / 2);
		var v2 = new Vector3(-thickness / 2, 0, size / 2);
		var v3 = new Vector3(thickness / 2, 0, size / 2);

		var v4 = new Vector3(-size / 2, 0, -thickness / 2);
		var v5 = new Vector3(size / 2, 0, -thickness / 2);
		var v6 = new Vector3(-size / 2, 0, thickness / 2);
		var v7 = new Vector3(size / 2, 0, thickness / 2);

		var v8 = new Vector3(-thickness / 2, 0, -thickness / 2);
		var v9 = new Vector3(thickness / 2, 0, -thickness / 2);
		var v10 = new Vector3(-thickness / 2, 0, thickness / 2);
		var v11 = new Vector3(thickness / 2, 0, thickness / 2);

		UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

		UnityEngine.GL.Color(fillColor);
		UnityEngine.GL.Vertex(v0);
		UnityEngine.GL.Vertex(v1);
		UnityEngine.GL.Vertex(v3);
		UnityEngine.GL.Vertex(v2);

		UnityEngine.GL.End();

		UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

		UnityEngine.GL.Color(fillColor);
		UnityEngine.GL.Vertex(v4);
		UnityEngine.GL.Vertex(v8);
		UnityEngine.GL.Vertex(v10);
		UnityEngine.GL.Vertex(v6);

		UnityEngine.GL.End();

		UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

		UnityEngine.GL.Color(fillColor);
		UnityEngine.GL.Vertex(v9);
		UnityEngine.GL.Vertex(v5);
		UnityEngine.GL.Vertex(v7);
		UnityEngine.GL.Vertex(v11);

		UnityEngine.GL.End();

		UnityEngine.GL.Begin(UnityEngine.GL.LINES);

		UnityEngine.GL.Color(lineColor);
		UnityEngine.GL.Vertex(v0);
		UnityEngine.GL.Vertex(v1);
		UnityEngine.GL.Vertex(v1);
		UnityEngine.GL.Vertex(v9);
		UnityEngine.GL.Vertex(v9);
		UnityEngine.GL.Vertex(v5);
		UnityEngine.GL.Vertex(v5);
		UnityEngine.GL.Vertex(v7);
		UnityEngine.GL.Vertex(v7);
		UnityEngine.GL.Vertex(v11);
		UnityEngine.GL.Vertex(v11);
		UnityEngine.GL.Vertex(v3);
		UnityEngine.GL.Vertex(v3);
		UnityEngine.GL.Vertex(v2);
		UnityEngine.GL.Vertex(v2);
		UnityEngine.GL.Vertex(v10);
		UnityEngine.GL.Vertex(v10);
		UnityEngine.GL.Vertex(v6);
		UnityEngine.GL.Vertex(v6);
		UnityEngine.GL.Vertex(v4);
		UnityEngine.GL.Vertex(v4);
		UnityEngine.GL.Vertex(v8);
		UnityEngine.GL.Vertex(v8);
		UnityEngine.GL.Vertex(v0);

		UnityEngine.GL.End();
	}

	void OnPostRender()
	{
		// Nothing is drawn without a speca, or when a caster is set but dead.
		if (speca == null || (caster && !caster.isAlive)) return;

		Matrix4x4 matrix;

		// These forms have no shape of their own to draw.
		switch (speca.area.form)
		{
			case SpecaBehaviour.SpecaArea.Form.None:
			case SpecaBehaviour.SpecaArea.Form.All:
			case SpecaBehaviour.SpecaArea.Form.BattleField:
				return;
		}

		if (caster != null)
		{
			// Pulses while time runs and the speca is ready or BuffSampoHissatsu is present; the
			// fill's red runs from 0.15 (sin 0) to 0.3 (sin 1).
			if (!BattleTime.isPaused && (caster.isSpecaReady || caster.GetComponent<BuffSampoHissatsu>()))
			{
				lineColor = new Color(FillColorMax, FillColorMax, FillColorMax);
				fillColor = new Color(
					FillColorMin + Mathf.Abs(Mathf.Sin(BattleTime.time * 5)) * FillColorMin,
					0,
					0
				);
			}
			else
			{
				lineColor = new Color(FillColorMin, FillColorMin, FillColorMin);
				fillColor = new Color(FillColorMin, 0, 0);
			}

			// Filters that target allies switch the fill to green at 60% of the red level, so 0.3
			// red becomes 0.18 green.
			switch (speca.filter)
			{
				case SpecaBehaviour.FilterType.Self:
				case SpecaBehaviour.FilterType.AllyParty:
				case SpecaBehaviour.FilterType.AllyOutpost:
				case SpecaBehaviour.FilterType.AllyPartyAndSummon:
					fillColor.g = fillColor.r * 0.6f;
					fillColor.r = 0;
					break;
			}

			if (speca.area.form == SpecaBehaviour.SpecaArea.Form.AllySide ||
				speca.area.form == SpecaBehaviour.SpecaArea.Form.EnemySide)
			{
				var pos = Vector3.zero;
				pos.y = RenderHeight;

				// Mathf.Sign returns 1 for zero. Team 0 therefore places its own side at
				// -FieldSize.x/2 and the enemy side at +FieldSize.x/2, and team 1 places them the
				// other way round.
				if (speca.area.form == SpecaBehaviour.SpecaArea.Form.AllySide)
				{
					pos.x = BattleManager.FieldSize.x / 2 * Mathf.Sign(caster.teamID - 1);
				}
				else
				{
					pos.x = BattleManager.FieldSize.x / 2 * Mathf.Sign(-caster.teamID);
				}

				// Turns the rectangle's local z onto world x, so its FieldSize.x length runs from
				// the centre line out to that side.
				var rot = Quaternion.Euler(0, caster.teamID == 0 ? 90 : -90, 0);

				matrix = Matrix4x4.TRS(pos, rot, Vector3.one);
			}
			else
			{
				var pos = caster.position;
				pos.y = RenderHeight;
				// A torus stays centred on the caster; every other shape is pushed distance units
				// along the aim.
				if (speca.area.form != SpecaBehaviour.SpecaArea.Form.Torus)
				{
					pos += direction * (Vector3.forward * distance);
				}

				matrix = Matrix4x4.TRS(pos, direction, Vector3.one);
			}
		}
		else
		{
			var pos = root.position;
			var rot = root.rotation;
			var scale = root.lossyScale;

			var offset = 0f;
			if (speca.area.form == SpecaBehaviour.SpecaArea.Form.AllySide)
			{
				offset = -(BattleManager.FieldSize.x / 2);
			}
			else if (speca.area.form == SpecaBehaviour.SpecaArea.Form.EnemySide)
			{
				offset = BattleManager.FieldSize.x / 2;
			}
			else if (speca.area.form != SpecaBehaviour.SpecaArea.Form.Torus)
			{
				// A torus uses offset as its inner radius, so it gets no shift; other shapes move
				// forward by offset plus freeRange.
				offset = speca.area.offset + speca.area.freeRange;
			}

			if (offset != 0)
			{
				// Multiplied by scale.x so the shift matches the scaled geometry.
				pos += rot * (Vector3.forward * scale.x * offset);
			}

			matrix = Matrix4x4.TRS(pos, rot, scale);
		}

		// PushMatrix and PopMatrix keep this model matrix from reaching other GL drawing, and
		// SetPass must come before any vertices.
		UnityEngine.GL.PushMatrix();
		UnityEngine.GL.MultMatrix(matrix);

		lineMaterial.SetPass(0);

		switch (speca.area.form)
		{
			case SpecaBehaviour.SpecaArea.Form.Square:
				if (caster != null)
				{
					DrawRectangle(speca.area.width_radius, speca.area.height_angle);
				}
				else
				{
					// In transform mode, the width is capped at twice FieldSize.y.
					DrawRectangle(
						Mathf.Min(BattleManager.FieldSize.y * 2, speca.area.width_radius),
						speca.area.height_angle
					);
				}
				break;

			case SpecaBehaviour.SpecaArea.Form.Circle:
				DrawCircle(speca.area.width_radius, speca.area.height_angle);
				break;

			case SpecaBehaviour.SpecaArea.Form.Torus:
				// The area's offset is used here as the inner radius.
				DrawTorus(speca.area.width_radius, speca.area.offset, speca.area.height_angle);
				break;

			case SpecaBehaviour.SpecaArea.Form.Cross:
				DrawCross(speca.area.width_radius, speca.area.height_angle);
				break;

			case SpecaBehaviour.SpecaArea.Form.AllySide:
			case SpecaBehaviour.SpecaArea.Form.EnemySide:
				DrawRectangle(BattleManager.FieldSize.y * 2, BattleManager.FieldSize.x);
				break;
		}

		UnityEngine.GL.PopMatrix();
	}
}
