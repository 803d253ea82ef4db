/// <summary>
/// Music tracks, indexing MusicControllerScript.music.
/// </summary>
public enum EMusic
{
	StartupMusic,
	TitleMusic,
	IngameMusic,
}
