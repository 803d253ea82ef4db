using UnityEngine;

/// <summary>
/// A counter (the tokens) that counts up or down to a new value over countTime of unscaled time,
/// showing the change ("+7 NEW") for changeTime.
/// </summary>
public class ValueAndChangeDisplayScript : MonoBehaviour
{
	public UILabel valueLabel;
	public UILabel changeLabel;
	public float countTime = 0.5f;
	public float changeTime = 2f;

	int from, to;
	float timer;
	// Whether the count runs from a SetValue value, and whether the last call was SetValue.
	bool fromSetValue, afterSetValue;

	void Update()
	{
		timer += Time.unscaledDeltaTime;
		valueLabel.text = Shown().ToString();
		if(timer >= changeTime)
		{
			changeLabel.text = string.Empty;
		}
	}

	int Shown()
	{
		return Mathf.RoundToInt(Mathf.Lerp(from, to, timer / countTime));
	}

	/// <summary>
	/// Shows value at once. The level end calls this with the tokens before play and then
	/// UpdateValue with the new total on every frame, so a count already started from value is
	/// left counting.
	/// </summary>
	public void SetValue(int value)
	{
		afterSetValue = true;
		if(fromSetValue && value == from)
		{
			return;
		}
		fromSetValue = true;
		from = to = value;
		timer = changeTime;
		valueLabel.text = value.ToString();
		changeLabel.text = string.Empty;
	}

	/// <summary>
	/// Counts from the shown value to target; a call with the current target does nothing.
	/// </summary>
	public void UpdateValue(int target, string text)
	{
		bool afterSet = afterSetValue;
		afterSetValue = false;
		if(target == to)
		{
			return;
		}
		from = Shown();
		fromSetValue = afterSet;
		to = target;
		timer = 0f;
		int change = to - from;
		changeLabel.text = (change > 0 ? "+" : "") + change + (text.Length > 0 ? " " + text : "");
	}
}
