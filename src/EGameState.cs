/// <summary>
/// The game's top-level states; Invalid comes first, so a new controller starts there.
/// </summary>
public enum EGameState
{
	Invalid,
	Loading,
	Title,
	Ingame,
	LevelEnd,
	Shop,
	DramemexGames,
}
