/*
 * Drives a special grid piece whose effect depends on its type. When a ball enters its trigger it
 * may remove the ball, split it, fire two cannon balls, change the ball's kind, or fire a laser
 * along its axis through the grid controller. Reset must run before use: it resets the grid
 * entity, shows the visual for the type, and picks the facing axis for cannons and lasers. A hit
 * that acts sets a flag, and the next Update plays the scale and colour animations and the type's
 * impact sound, while cannons are also kept spinning about y.
 */
using UnityEngine;

public class SpecialScript : MonoBehaviour {

	public enum EType
	{
		Death,
		Cannon,
		Splitter,
		Through,
		Laser,

		Noof,
	}

	public EType type { get; private set; }
	public GridEntityScript entity { get; private set; }
	/// <summary>
	/// One entry per type, indexed by the type's value; SetType shows only the matching one.
	/// </summary>
	[NamedArray(typeof(EType))]
	public GameObject[] visuals;
	/// <summary>
	/// Indexed by the type's value whenever a hit plays its sound.
	/// </summary>
	[NamedArray(typeof(EType))]
	public AudioClip[] impactSound;
	/// <summary>
	/// Facing index set in Reset: 0 forward, 1 right, 2 back, 3 left; other types keep 0.
	/// </summary>
	public int axis;
	/// <summary>
	/// Set on any hit that acts and cleared only by Reset.
	/// </summary>
	public bool hitLastRound { get; private set; }
	public GameObject laserRoot;

	private ScaleAnimatorScript[] scaleAnimators;
	private ColourAnimatorScript[] colourAnimators;
	private Rigidbody rBody;
	private ScaleAnimatorScript laserScale;
	private ColourAnimatorScript laserColour;
	/// <summary>
	/// Lets the trigger callback put off the effects and sound until the next Update.
	/// </summary>
	private bool impactLastFrame = false;

	public float minRotVelocity = 0.2f;

	// Use this for initialization
	void Awake () {
	
		entity = GetComponent<GridEntityScript>();

		rBody = GetComponent<Rigidbody>();

		scaleAnimators = GetComponentsInChildren<ScaleAnimatorScript>();
		colourAnimators = GetComponentsInChildren<ColourAnimatorScript>();

		laserScale = laserRoot.GetComponentInChildren<ScaleAnimatorScript>();
		laserColour = laserRoot.GetComponentInChildren<ColourAnimatorScript>();
	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
		switch(type)
		{
		case EType.Cannon:

			if (rBody)
			{
				// A cannon spinning slower than minRotVelocity gets an extra minRotVelocity of
				// spin in its current direction, or in a random one when still, so it keeps
				// turning.
				if (Mathf.Abs(rBody.angularVelocity.y) < minRotVelocity)
				{
					float torqueAmount = 0f;
					if (rBody.angularVelocity.y == 0)
					{
						torqueAmount = Random.Range(0f, 1f) > 0.5f ? minRotVelocity : -minRotVelocity;
					}
					else if (rBody.angularVelocity.y > 0)
					{
						torqueAmount = minRotVelocity;
					}
					else
					{
						torqueAmount = -minRotVelocity;
					}
					rBody.AddRelativeTorque(Vector3.up * torqueAmount, ForceMode.VelocityChange);
				}
			}
			break;
		}

		if (impactLastFrame)
		{
			System.Array.ForEach(scaleAnimators, (item) => { item.Play(); });
			System.Array.ForEach(colourAnimators, (item) => { item.Play(); });
			SFXControllerScript.instance.PlaySound(impactSound[(int)type]);

			switch(type)
			{
			case EType.Laser:
				{
					laserScale.Play();
					laserColour.Play();
				}
				break;
			}
			impactLastFrame = false;
		}
	}

	void OnTriggerEnter(Collider collider)
	{
		TriggerSpecial(collider);
	}

	void TriggerSpecial (Collider collider)
	{
		// Contacts with anything that is not a ball are ignored.
		BallScript ball = collider.gameObject.GetComponent<BallScript>();
		bool acted = false;

		if (ball == null)
			return;

		switch(type)
		{
		// The ball is returned to its pool through its entity.
		case EType.Death:
			if (ball)
			{
				ball.entity.Release();
				acted = true;
			}
			break;
		case EType.Splitter:
			// Only regular balls split. A new Splitter ball is launched from this spot along the
			// hitting ball's velocity turned 30 degrees one way, and the old ball is turned 30
			// degrees the other way, giving a 60-degree fork; nothing happens if the pool has no
			// free ball.
			if (ball.isRegularBall)
			{
				ObjectPoolScript pool = GameSceneScript.instance.gridController.entityPools[(int)GridEntityScript.EType.Ball];
				GameObject go = pool.GetFreeObject();
				if (go)
				{
					BallScript newBall = go.GetComponent<BallScript>();
					newBall.Reset(GameSceneScript.instance.gridController, pool);
					newBall.transform.SetParent(GameSceneScript.instance.gridController.grid.transform);
					newBall.SetLocalPosition(transform.localPosition);
					newBall.Launch(MathsExtentionScript.RotateAround(ball.rBody.velocity, Vector3.up, 30f));
					newBall.SetBall(BallScript.EBall.Splitter);
					ball.rBody.velocity = MathsExtentionScript.RotateAround(ball.rBody.velocity, Vector3.up, -30f);
					acted = true;
				}
			}
			break;
		case EType.Cannon:
			// Any ball that is not already a cannon ball fires two cannon balls, forward and
			// backward along this piece's facing, each only if the pool has one free; the hitting
			// ball carries on unchanged.
			if (ball.type != BallScript.EBall.Cannon)
			{
				ObjectPoolScript pool = GameSceneScript.instance.gridController.entityPools[(int)GridEntityScript.EType.Ball];
				GameObject go = pool.GetFreeObject();
				if (go)
				{
					BallScript newBall = go.GetComponent<BallScript>();
					newBall.Reset(GameSceneScript.instance.gridController, pool);
					newBall.transform.SetParent(GameSceneScript.instance.gridController.grid.transform);
					newBall.SetLocalPosition(transform.localPosition);
					newBall.Launch(transform.forward);
					newBall.SetBall(BallScript.EBall.Cannon);
					acted = true;
				}

				go = pool.GetFreeObject();
				if (go)
				{
					BallScript newBall = go.GetComponent<BallScript>();
					newBall.Reset(GameSceneScript.instance.gridController, pool);
					newBall.transform.SetParent(GameSceneScript.instance.gridController.grid.transform);
					newBall.SetLocalPosition(transform.localPosition);
					newBall.Launch(-transform.forward);
					newBall.SetBall(BallScript.EBall.Cannon);
					acted = true;
				}

				// A torque of 100 is added in the current spin direction, or in the negative
				// direction when the cannon is still.
				if (rBody.angularVelocity.y > 0)
				{
					rBody.AddRelativeTorque(Vector3.up * 100f);
				}
				else
				{
					rBody.AddRelativeTorque(-Vector3.up * 100f);
				}
			}
			break;
		case EType.Through:
			if (ball.isRegularBall)
			{
				if (ball.type != BallScript.EBall.Through)
				{
					ball.SetBall(BallScript.EBall.Through);
					acted = true;
				}
			}
			break;
		case EType.Laser:
			// Acts on every ball contact; the controller applies the damage from this piece's cell
			// along its axis.
			UpdateLaserScaleAndPosition();
			GameSceneScript.instance.gridController.ApplyLaserDamage(entity.gridCell, axis);
			acted = true;
			break;
		}

		if (acted == true)
		{
			impactLastFrame = true;
			hitLastRound = true;
		}
	}

	void SetType(EType type)
	{
		this.type = type;

		for (int i = 0; i < visuals.Length; ++i)
		{
			visuals[i].SetActive(i == (int)type);
		}

		laserRoot.SetActive(type == EType.Laser);
	}

	/// <summary>
	/// Even axes stretch the beam over the grid's full depth and line it up with the grid's z,
	/// while odd axes use the width and the grid's x. Only the z scale changes; for example, 8
	/// cells of size 1 give a length of 8.
	/// </summary>
	void UpdateLaserScaleAndPosition()
	{
		float mag;
		if (axis == 0 || axis == 2)
		{
			mag = GameSceneScript.instance.gridController.grid.numCells.y * GameSceneScript.instance.gridController.grid.cellSize.y;
			laserRoot.transform.position = new Vector3(laserRoot.transform.position.x, laserRoot.transform.position.y, GameSceneScript.instance.gridController.grid.transform.position.z);
		}
		else
		{
			mag = GameSceneScript.instance.gridController.grid.numCells.x * GameSceneScript.instance.gridController.grid.cellSize.x;
			laserRoot.transform.position = new Vector3(GameSceneScript.instance.gridController.grid.transform.position.x, laserRoot.transform.position.y, laserRoot.transform.position.z);
		}
		laserRoot.transform.localScale = new Vector3(laserRoot.transform.localScale.x, laserRoot.transform.localScale.y, mag);
	}

	/// <summary>
	/// Plays the explosion child for this type if the effect pool has a free object, then always
	/// releases the entity.
	/// </summary>
	public void Destroy()
	{
		GameObject go = GameSceneScript.instance.gridController.specialExplodePool.GetFreeObject();
		if (go)
		{
			ChildNodeEnablerScript enabler = go.GetComponent<ChildNodeEnablerScript>();
			enabler.EnableChild((int)type);
			OneShotEffectScript effect = go.GetComponent<OneShotEffectScript>();
			effect.fromPool = GameSceneScript.instance.gridController.specialExplodePool;
			effect.transform.position = transform.position;
			effect.Play();
		}
		entity.Release();
	}

	/// <summary>
	/// A forceRandomAxis of -1 picks a random axis, and any other value is used as given for
	/// cannons and lasers and ignored for other types. Only cannons are left non-kinematic, so
	/// physics can spin them.
	/// </summary>
	public void Reset(GridControllerScript fromGrid, ObjectPoolScript fromPool, EType type, int forceRandomAxis = -1)
	{
		entity.Reset(fromGrid, fromPool);
		hitLastRound = false;

		SetType(type);
		axis = 0;
		rBody.isKinematic = true;
		rBody.angularVelocity = Vector3.zero;
		laserScale.Stop();
		laserColour.Stop();
		impactLastFrame = false;

		switch(type)
		{
		case EType.Cannon:
			if (forceRandomAxis == -1)
			{
				axis = RandomExt.Range(0, 4, true);
			}
			else
			{
				axis = forceRandomAxis;
			}

			Vector3 dir = Vector3.forward;
			switch(axis)
			{
			case 0: break;
			case 1: dir = Vector3.right; break;
			case 2: dir = Vector3.back; break;
			case 3: dir = Vector3.left; break;
			}
			transform.localRotation = Quaternion.LookRotation(dir);
			rBody.isKinematic = false;
			break;
		case EType.Laser:
			if (forceRandomAxis == -1)
			{
				axis = RandomExt.Range(0, 4, true);
			}
			else
			{
				axis = forceRandomAxis;
			}

			Vector3 dir2 = Vector3.forward;
			switch(axis)
			{
			case 0: break;
			case 1: dir2 = Vector3.right; break;
			case 2: dir2 = Vector3.back; break;
			case 3: dir2 = Vector3.left; break;
			}
			transform.localRotation = Quaternion.LookRotation(dir2);
			break;
		default:
			transform.localRotation = Quaternion.identity;
			break;
		}
	}
}
