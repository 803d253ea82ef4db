/*
 * A PanelScript subclass with an empty body, so it behaves exactly as PanelScript.
 */
using UnityEngine;

public class TitlescreenPanelScript : PanelScript
{
}
