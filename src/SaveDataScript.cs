using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tokens, the best score per level, the owned shop items and the active one, kept in one file.
/// </summary>
public class SaveDataScript : MonoBehaviour
{
	[System.Serializable]
	class SaveData
	{
		public int tokens;
		public Dictionary<int, int> bestScores = new Dictionary<int, int>();
		public string activeItem;
		public List<string> ownedItems = new List<string>();
	}

	const string fileName = "savedata.dat";

	SaveData data;
	int level;

	public static SaveDataScript instance { get; private set; }

	void Awake()
	{
		instance = this;
		Load();
	}

	void Load()
	{
		data = SerializeDataScript.DeserializeData(fileName) as SaveData;
		if(data == null)
		{
			data = new SaveData();
		}
	}

	void Save()
	{
		SerializeDataScript.SerializeData(fileName, data);
	}

	public void LoadLevelNumber(int levelNumber, bool reload)
	{
		level = levelNumber;
		if(reload)
		{
			Load();
		}
	}

	public int GetTokens()											{ return data.tokens; }
	public void SetTokens(int tokens)								{ data.tokens = tokens; Save(); }
	public string GetActiveItem()									{ return data.activeItem; }
	public void SetActiveItem(string item)							{ data.activeItem = item; Save(); }
	public bool IsItemOwned(string item)							{ return data.ownedItems.Contains(item); }
	public void AddOwnedItem(string item)							{ data.ownedItems.Add(item); Save(); }

	/// <summary>
	/// The best score of the current level, 0 when none is stored.
	/// </summary>
	public int GetScore()
	{
		int best;
		data.bestScores.TryGetValue(level, out best);
		return best;
	}

	public void SetScore(int score)
	{
		data.bestScores[level] = score;
		Save();
	}
}
