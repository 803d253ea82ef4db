// Stand-ins for the game's outside services (ads, the maker's config and banner cache, Skillz, Flurry, sign-in): nothing leaves the machine.
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

// Stand-in for the ad network: no ad is ever shown.
public class AdControllerScript : MonoBehaviour
{
	public static AdControllerScript instance { get; private set; }
	public bool bannerAdsEnabled { get; private set; }

	void Awake() { instance = this; }
	public bool IsDisplayingFullscreenAd() { return false; }
	public bool DisplayInterstitialAd() { return false; }
	public bool VideoAdReady() { return false; }
	public void EnableBannerAds(bool enable) { bannerAdsEnabled = enable; }
}

// Stand-in for the maker's cross-promotion ad: there is none to show.
public class DramemexAdPanelScript : MonoBehaviour
{
	public static DramemexAdPanelScript instance { get; private set; }

	void Awake() { instance = this; }
	public bool ShowAd() { return false; }
}

// Stand-in for the maker's remote config: a local JSON file, read on first use (so the host can set configPath after AddComponent).
public class DramemexConfigControllerScript : MonoBehaviour
{
	public static DramemexConfigControllerScript instance { get; private set; }
	public string configPath = Path.Combine(System.AppContext.BaseDirectory, "Config", "config.json");
	JsonElement? config;

	void Awake() { instance = this; }

	JsonElement Get(string key)
	{
		config ??= JsonDocument.Parse(File.ReadAllText(configPath)).RootElement;
		return config.Value.GetProperty(key);
	}

	public int AdInterval() { return Get("adInterval").GetInt32(); }
	public int TokenMultiplier() { return Get("tokenMultiplier").GetInt32(); }
	public bool BannersOnFirstPlay() { return Get("bannersOnFirstPlay").GetBoolean(); }
	public bool IsConfigFileInDate() { return System.DateTime.Today <= Get("expires").GetDateTime(); }

	/// <summary>The products as dictionaries: JSON strings as string, booleans as bool, numbers as double.</summary>
	public List<Dictionary<string, object>> GetProducts()
	{
		List<Dictionary<string, object>> products = new List<Dictionary<string, object>>();
		foreach(JsonElement p in Get("products").EnumerateArray())
		{
			Dictionary<string, object> product = new Dictionary<string, object>();
			foreach(JsonProperty kv in p.EnumerateObject())
			{
				product[kv.Name] = kv.Value.ValueKind switch
				{
					JsonValueKind.String => kv.Value.GetString(),
					JsonValueKind.Number => kv.Value.GetDouble(),
					JsonValueKind.True => true,
					JsonValueKind.False => false,
					_ => null
				};
			}
			products.Add(product);
		}
		return products;
	}
}

// Stand-in for the maker's download cache: banner files in the "banners" folder beside the config file.
public class BackgroundLoadManagerScript : MonoBehaviour
{
	public static BackgroundLoadManagerScript instance { get; private set; }

	void Awake() { instance = this; }

	/// <summary>Null when the file is missing; else a WWW whose texture has the PNG's size (IHDR width and height).</summary>
	public WWW GetFileData(string filename, out System.DateTime date)
	{
		string path = Path.Combine(Path.GetDirectoryName(DramemexConfigControllerScript.instance.configPath), "banners", filename);
		date = default;
		if(!File.Exists(path))
		{
			return null;
		}
		byte[] png = File.ReadAllBytes(path);
		date = File.GetLastWriteTime(path);
		int BigEndian(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
		return new WWW(new Texture2D(BigEndian(16), BigEndian(20)));
	}
}

// Stand-in for the Skillz tournament service: keeps and prints the score.
public class SkillzWrapperScript : MonoBehaviour
{
	public static SkillzWrapperScript instance { get; private set; }
	public int playerScore { get; private set; }
	public bool tournamentFinished { get; private set; }

	void Awake() { instance = this; }

	public void UpdatePlayerScore(int score)
	{
		playerScore = score;
		Debug.Log("Skillz: score " + score);
	}

	public void FinishTournament(int score)
	{
		playerScore = score;
		tournamentFinished = true;
		Debug.Log("Skillz: tournament finished with " + score);
	}
}

// Stand-in for Flurry analytics: prints the event.
public class FlurryControllerScript : MonoBehaviour
{
	public static FlurryControllerScript instance { get; private set; }

	void Awake() { instance = this; }

	public void LogEventWithParameters(string eventName, string key, string value)
	{
		Debug.Log("Flurry: " + eventName + " " + key + "=" + value);
	}
}

// Stand-in for sign-in and leaderboards, never signed in: keeps and prints the scores.
public class SocialControllerScript : MonoBehaviour
{
	public static SocialControllerScript instance { get; private set; }
	public int latestScore { get; private set; }
	public int bestScore { get; private set; }

	void Awake() { instance = this; }

	public void HandleDailyRewards()
	{
	}

	public void SubmitLatestScore(int score, bool usedContinue)
	{
		latestScore = score;
		Debug.Log("Social: latest score " + score + (usedContinue ? " (continued)" : ""));
	}

	public void SubmitBestScore(int score)
	{
		bestScore = score;
		Debug.Log("Social: best score " + score);
	}
}
