using UnityEngine;

/// <summary>
/// A numbered tile: loses a point per ball hit, shows its health as a colour and breaks at zero.
/// The state is Normal only while it is idle, so the grid waits for hits, attacks and deaths.
/// </summary>
public class TileScript : MonoBehaviour {

	public enum EState
	{
		Normal,
		Jump,
		Hit,
		Attack,
		Dying,
	}

	public int health = 1;
	/// <summary>
	/// Tougher tile types multiply their spawn health; the colour divides it out again.
	/// </summary>
	public float healthMultiplier = 1;
	public int axis;
	public Color lowColour = new Color(0.2f, 0.8f, 1f);
	public Color highColour = new Color(1f, 0.2f, 0.3f);
	public AudioClip impactSound;
	public float hitTime = 0.1f;
	public float attackTime = 0.5f;
	public float dyingTime = 0.5f;

	// Axes 0 to 3 face forward, right, back and left, as SpecialScript's axes.
	static readonly Vector3[] axes = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };

	private GridEntityScript entity;
	private GridControllerScript grid;
	private Renderer rend;
	private Collider col;
	private EState state;
	private float timer;

	void Awake () {
		entity = GetComponent<GridEntityScript>();
		rend = GetComponentInChildren<Renderer>(true);
		col = GetComponent<Collider>();
	}

	void Update () {
		// Hit, Attack and Dying last for their time; Normal and Jump wait for events.
		if (state == EState.Normal || state == EState.Jump || (timer -= Time.deltaTime) > 0)
			return;
		if (state == EState.Dying)
			entity.Release();
		else
			SetState(EState.Normal);
	}

	public EState GetState()
	{
		return state;
	}

	public void SetState(EState newState)
	{
		state = newState;
		timer = newState == EState.Hit ? hitTime : newState == EState.Attack ? attackTime : dyingTime;
	}

	public void Reset(GridControllerScript fromGrid, ObjectPoolScript fromPool, int health, int forceRandomAxis, bool wasLoaded)
	{
		entity.Reset(fromGrid, fromPool);
		grid = fromGrid;
		// A save already holds the multiplied value.
		this.health = wasLoaded ? health : Mathf.RoundToInt(health * healthMultiplier);
		axis = forceRandomAxis == -1 ? RandomExt.Range(0, 4, true) : forceRandomAxis;
		transform.localRotation = Quaternion.LookRotation(axes[axis]);
		col.enabled = true;
		SetState(EState.Normal);
		UpdateColour();
	}

	void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.GetComponent<BallScript>())
			Impact();
	}

	public void Impact()
	{
		if (state == EState.Dying)
			return;

		health--;
		// Only the first impact in a frame is heard.
		if (grid.CanPlayImpact())
			SFXControllerScript.instance.PlaySound(impactSound);

		if (health <= 0)
		{
			Eliminate();
		}
		else
		{
			UpdateColour();
			SetState(EState.Hit);
		}
	}

	public void Eliminate()
	{
		SetState(EState.Dying);
		// A dying tile no longer blocks balls; it is released once dyingTime has passed.
		col.enabled = false;

		GameObject go = grid.destructionEffectPool.GetFreeObject(false);
		if (go)
		{
			OneShotEffectScript effect = go.GetComponent<OneShotEffectScript>();
			effect.transform.position = transform.position;
			effect.GetControlledMaterial().SetColor("_Colour", rend.material.color);
			effect.fromPool = grid.destructionEffectPool;
			effect.Play();
		}

		if (entity.type == GridEntityScript.EType.SeedBombTile)
		{
			ObjectPoolScript pool = grid.entityPools[(int)GridEntityScript.EType.Ball];
			foreach (Vector3 dir in axes)
			{
				go = pool.GetFreeObject(false);
				if (go)
				{
					BallScript ball = go.GetComponent<BallScript>();
					ball.Reset(grid, pool);
					ball.transform.SetParent(grid.grid.transform);
					ball.SetLocalPosition(transform.localPosition);
					ball.Launch(dir);
					ball.SetBall(BallScript.EBall.Seed);
				}
			}
		}
	}

	public void AttackPlayer()
	{
		SetState(EState.Attack);
	}

	// Sent by GridEntityScript around each hop.
	void MoveStart()
	{
		if (state != EState.Dying)
			SetState(EState.Jump);
	}

	void MoveEnd()
	{
		if (state != EState.Dying)
			SetState(EState.Normal);
	}

	/// <summary>
	/// Colours the tile between lowColour and highColour by its place in the board's health range.
	/// </summary>
	public void UpdateColour()
	{
		GridControllerScript board = GameSceneScript.instance.gridController;
		rend.material.color = Color.Lerp(lowColour, highColour, Mathf.InverseLerp(board.GetMinHealth(), board.GetMaxHealth(), health / healthMultiplier));
	}
}
