/*
 * An alert panel's Off/On state, reached through the instance Awake sets.
 */
using UnityEngine;

public class AlertPanelScript : MonoBehaviour
{
	public enum EState
	{
		Off,
		On
	}

	public EState state = EState.Off;

	public static AlertPanelScript instance { get; private set; }

	void Awake()
	{
		instance = this;
	}
}
