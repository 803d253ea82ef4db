using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens its own transform (position with optional arcs, rotation, scale) in Update with scaled
/// time, then calls the finished callbacks once nothing is running.
/// </summary>
public class MovementScript : MonoBehaviour
{
	public enum EMode
	{
		Time,
		SmoothStepTime,
	}

	public enum EArcMode
	{
		Pow,
	}

	class Tween
	{
		public bool local, started, done;
		public EMode mode;
		public float time, elapsed;
		public Vector3 from, to;
		public Quaternion rotFrom, rotTo;
		public List<Vector3> arcs = new List<Vector3>();
		public List<float> arcPowers = new List<float>();
	}

	Tween move, rotate, scale;
	List<System.Action> callbacks = new List<System.Action>();
	int cancelCount;

	public Vector3 localPosition { get { return transform.localPosition; } set { transform.localPosition = value; } }
	public Quaternion localRotation { get { return transform.localRotation; } set { transform.localRotation = value; } }
	public Vector3 localScale { get { return transform.localScale; } set { transform.localScale = value; } }

	/// <summary>
	/// True from a Move/Rotate/ScaleTo or AddFinishedCallback until everything has ended, delays included.
	/// </summary>
	public bool moving
	{
		get { return move != null || rotate != null || scale != null || callbacks.Count > 0; }
	}

	/// <summary>
	/// The start point is taken when the delay ends.
	/// </summary>
	public void MoveTo(Vector3 target, bool local, EMode mode, float time, float delay = 0)
	{
		move = new Tween { to = target, local = local, mode = mode, time = time, elapsed = -delay };
	}

	public void RotateTo(Quaternion target, bool local, EMode mode, float time, float delay = 0)
	{
		rotate = new Tween { rotTo = target, local = local, mode = mode, time = time, elapsed = -delay };
	}

	/// <summary>
	/// Always tweens localScale (Unity has no settable world scale).
	/// </summary>
	public void ScaleTo(Vector3 target, bool local, EMode mode, float time = 0.5f)
	{
		scale = new Tween { to = target, local = local, mode = mode, time = time };
	}

	/// <summary>
	/// Adds offset * (1 - |2t - 1|^power) to the last MoveTo; arcs stack.
	/// </summary>
	public void AddArcToMove(Vector3 offset, EArcMode mode, float power)
	{
		move.arcs.Add(offset);
		move.arcPowers.Add(power);
	}

	public void AddFinishedCallback(System.Action callback)
	{
		callbacks.Add(callback);
	}

	public void CancelAllMovement()
	{
		move = rotate = scale = null;
		callbacks.Clear();
		cancelCount++;
	}

	// Advances a tween: its eased progress 0..1, or -1 while its delay runs.
	static float Advance(Tween tw, float dt)
	{
		tw.elapsed += dt;
		if (tw.elapsed < 0)
			return -1;
		float t = tw.time > 0 ? Mathf.Clamp01(tw.elapsed / tw.time) : 1;
		tw.done = t >= 1;
		return tw.mode == EMode.SmoothStepTime ? Mathf.SmoothStep(0, 1, t) : t;
	}

	void Update()
	{
		float dt = Time.deltaTime;
		float t;
		if (move != null && (t = Advance(move, dt)) >= 0)
		{
			if (!move.started)
				move.from = move.local ? transform.localPosition : transform.position;
			move.started = true;
			Vector3 p = Vector3.Lerp(move.from, move.to, t);
			for (int i = 0; i < move.arcs.Count; i++)
				p += move.arcs[i] * (1 - Mathf.Pow(Mathf.Abs(2 * t - 1), move.arcPowers[i]));
			if (move.local)
				transform.localPosition = p;
			else
				transform.position = p;
			if (move.done)
				move = null;
		}
		if (rotate != null && (t = Advance(rotate, dt)) >= 0)
		{
			if (!rotate.started)
				rotate.rotFrom = rotate.local ? transform.localRotation : transform.rotation;
			rotate.started = true;
			Quaternion q = Quaternion.Slerp(rotate.rotFrom, rotate.rotTo, t);
			if (rotate.local)
				transform.localRotation = q;
			else
				transform.rotation = q;
			if (rotate.done)
				rotate = null;
		}
		if (scale != null && (t = Advance(scale, dt)) >= 0)
		{
			if (!scale.started)
				scale.from = transform.localScale;
			scale.started = true;
			transform.localScale = Vector3.Lerp(scale.from, scale.to, t);
			if (scale.done)
				scale = null;
		}

		if (callbacks.Count == 0 || move != null || rotate != null || scale != null)
			return;
		// Taken out first: a callback may start new moves and add callbacks of its own. One that
		// cancels all movement drops the rest.
		List<System.Action> finished = callbacks;
		callbacks = new List<System.Action>();
		int cancels = cancelCount;
		for (int i = 0; i < finished.Count && cancels == cancelCount; i++)
			finished[i]();
	}
}
