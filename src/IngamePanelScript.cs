/*
 * Adds nothing to PanelScript, whose timed open and close it inherits.
 */
using UnityEngine;

public class IngamePanelScript : PanelScript
{
}
