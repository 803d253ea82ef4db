/*
 * Places a pooled piece on a cell of the controller's grid and moves it one cell at a time toward
 * a target, keeping the controller's cellsOccupied array in step with where the piece is or is
 * heading. Reset must run first so the controller and pool are set, and then JumpOntoGrid or
 * SetGridCell puts the piece on a cell and marks it taken. MoveToDestination reserves the next
 * cell at once and starts a timed move. MoveFinished, registered as the movement callback, then
 * commits gridCell to destCell, and Release frees the reserved cell and hands the object back to
 * its pool.
 */
using UnityEngine;

public class GridEntityScript : MonoBehaviour {

	public EType type;
	public Vector3 gridCellPositionOffset = Vector3.zero;
	public bool faceDirection = false;
	private ObjectPoolScript pool;
	private GridControllerScript gridController;
	public float jumpHeight;
	public bool enableDropping = true;
	public float turnSpeed = 360f;

	public IntVector2 gridCell { get; private set; }
	/// <summary>
	/// Cell reserved for the move in progress; it equals gridCell while the piece is at rest, and
	/// MoveFinished copies it into gridCell.
	/// </summary>
	public IntVector2 destCell { get; private set; }
	/// <summary>
	/// True once the piece has marked a cell as taken, so moving or releasing clears that cell
	/// before anything else is marked.
	/// </summary>
	private bool onGrid;
	private MovementScript movement;
	/// <summary>
	/// Squared grid distance to a target, filled by CalculateDistanceToTargetSqr; being squared it
	/// still orders pieces by distance without a square root.
	/// </summary>
	[HideInInspector]
	public float distToTargetSqr;

	// Use this for initialization
	void Awake () {
	
		movement = GetComponent<MovementScript>();

	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Clears destCell rather than gridCell because a moving piece has already given up gridCell
	/// and reserved destCell; at rest the two are equal.
	/// </summary>
	public void Release()
	{
		movement.CancelAllMovement();
		pool.ReleaseObject(gameObject);

		if (onGrid)
		{
			gridController.cellsOccupied[destCell.x, destCell.y] = false;
		}

		onGrid = false;
	}

	public enum EType
	{
		Ball,
		Token,
		NormalTile,
		SpinnerTile,
		PyramidTile,
		CylinderTile,
		MagnetTile,
		FanTile,
		DiamondTile,
		SeedBombTile,
		Special,
		
		Noof,
	}

	/// <summary>
	/// The piece starts off the board, pushed outward from the grid centre past its cell, and arcs
	/// onto the cell over half a second; the cell is marked taken at once, not when the jump lands.
	/// For example, with an orthographic size of 10 the start is 6 units further out than the cell.
	/// </summary>
	public void JumpOntoGrid(IntVector2 cellPos, Vector3 direction)
	{
		//reset the position before jumping
		if (onGrid)
		{
			gridController.cellsOccupied[gridCell.x, gridCell.y] = false;
		}
		
		gridCell = cellPos;
		destCell = cellPos;
		
		Vector3 pos = gridController.grid.GetCellPosition(gridCell) + gridCellPositionOffset;
		//jump onto board
		Vector3 offBoardPos = pos.normalized * (Camera.main.orthographicSize * 0.5f + 1f);
		// Height is set after scaling, so the start is always 2 above the cell however far out it
		// lies.
		offBoardPos.y = 2f;
		movement.localPosition = pos + offBoardPos;
		movement.MoveTo(pos, true, MovementScript.EMode.Time, 0.5f, 0f);
		movement.AddArcToMove(Vector3.up * 4f, MovementScript.EArcMode.Pow, 2f);
		movement.AddFinishedCallback(MoveFinished);
		SendMessage("MoveStart", SendMessageOptions.DontRequireReceiver);

		if (faceDirection)
			transform.localRotation = Quaternion.LookRotation(direction);

		gridController.cellsOccupied[gridCell.x, gridCell.y] = true;
		onGrid = true;
	}

	/// <summary>
	/// Moves instantly with no animation; MoveFinished uses it to commit a finished move.
	/// </summary>
	public void SetGridCell(IntVector2 cellPos, Vector3 direction)
	{
		if (onGrid)
		{
			gridController.cellsOccupied[gridCell.x, gridCell.y] = false;
		}
		
		gridCell = cellPos;
		destCell = cellPos;
		
		Vector3 pos = gridController.grid.GetCellPosition(gridCell) + gridCellPositionOffset;
		movement.localPosition = pos;
		
		if (faceDirection)
			transform.localRotation = Quaternion.LookRotation(direction);
		
		gridController.cellsOccupied[gridCell.x, gridCell.y] = true;
		onGrid = true;
	}

	public void CalculateDistanceToTargetSqr(IntVector2 target)
	{
		distToTargetSqr = Vector3.SqrMagnitude((Vector3)(target - gridCell));
	}

	/// <summary>
	/// Picks one neighbouring cell toward the target: the vertical step if it is free and the
	/// target is at least as far off vertically, else the horizontal step, else the vertical step;
	/// if neither is free the piece stays. For example, from (2,2) to (3,5) the offset is (1,3), so
	/// (2,3) is tried first.
	/// </summary>
	public void MoveToDestination(IntVector2 target, float delay)
	{
		if (enableDropping == false)
			return;

		IntVector2 dist = target - gridCell;
		// Default when no neighbour is free: the piece keeps its own cell.
		destCell = gridCell;
		
		IntVector2 possibleDest = gridCell;
		// A zero offset on an axis leaves the probe on the piece's own cell, which is taken, so a
		// piece never steps off a column or row that it shares with the target.
		possibleDest.x += (dist.x > 0 ? 1 : (dist.x < 0 ? -1 : 0));
		bool possibleHorizontalDestFree = !gridController.cellsOccupied[possibleDest.x, possibleDest.y];
		
		IntVector2 possibleDest2 = gridCell;
		possibleDest2.y += (dist.y > 0 ? 1 : (dist.y < 0 ? -1 : 0));
		bool possibleVerticalDestFree = !gridController.cellsOccupied[possibleDest2.x, possibleDest2.y];
		
		if (possibleVerticalDestFree == true && Mathf.Abs(dist.x) <= Mathf.Abs(dist.y))
		{
			destCell = possibleDest2;
		}
		else if (possibleHorizontalDestFree == true)
		{
			destCell = possibleDest;
		}
		else if (possibleVerticalDestFree == true)
		{
			destCell = possibleDest2;
		}
		
		// The old cell is freed and the new one reserved before the move starts; when destCell
		// equals gridCell the same cell is cleared and then marked again, so it stays taken.
		gridController.cellsOccupied[gridCell.x, gridCell.y] = false;
		gridController.cellsOccupied[destCell.x, destCell.y] = true;
		
		if (destCell.Equals(gridCell) == false)
		{
			// Grid y maps to world z, so the cell step becomes a flat facing vector.
			Vector3 face = (Vector3)(destCell - gridCell);
			face.z = face.y;
			face.y = 0;

			movement.MoveTo(gridController.grid.GetCellPosition(destCell) + gridCellPositionOffset, true, MovementScript.EMode.Time, gridController.dropTime, delay);
			movement.AddArcToMove(Vector3.up * jumpHeight, MovementScript.EArcMode.Pow, 2f);

			// Landing on the paddle's cell adds another upward arc of 1 unit on top of the jump.
			if (destCell.Equals(gridController.paddlePosition) == true)
			{
				movement.AddArcToMove(Vector3.up * 1f, MovementScript.EArcMode.Pow, 2f);
			}

			if (faceDirection)
				movement.RotateTo(Quaternion.LookRotation(face, Vector3.up), true, MovementScript.EMode.Time, gridController.dropTime * 0.5f, delay);


			movement.AddFinishedCallback(MoveFinished);
			SendMessage("MoveStart", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The step direction is used as the facing only when it is non-zero; otherwise the current
	/// forward is kept, since a zero vector gives LookRotation no direction.
	/// </summary>
	public void MoveFinished()
	{
		IntVector2 dir = (destCell - gridCell);
		Vector3 dir3 = (Vector3)dir;
		dir3.z = dir3.y;
		dir3.y = 0f;

		if (faceDirection && dir.Equals(new IntVector2(0, 0)) == false)
		{
			SetGridCell(destCell, dir3);
		}
		else
		{
			SetGridCell(destCell, transform.forward);
		}

		SendMessage("MoveEnd", SendMessageOptions.DontRequireReceiver);
	}

	public void Reset(GridControllerScript fromGrid, ObjectPoolScript fromPool)
	{
		movement.CancelAllMovement();
		gridController = fromGrid;
		pool = fromPool;
	}


	/// <summary>
	/// Ball, Token, Special and any unlisted value, such as Noof, are not tiles.
	/// </summary>
	public bool IsTile()
	{
		switch(type)
		{
		case EType.Ball:
		case EType.Token:
		case EType.Special:
			return false;
		case EType.NormalTile:
		case EType.SpinnerTile:
		case EType.PyramidTile:
		case EType.CylinderTile:
		case EType.MagnetTile:
		case EType.FanTile:
		case EType.DiamondTile:
		case EType.SeedBombTile:
			return true;
		default:
			break;
		}

		return false;
	}
}
