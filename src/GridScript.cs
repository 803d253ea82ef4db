/*
 * Lays out a rectangular grid of cells centred on the object's origin in the XZ plane, sizes a box
 * of colliders around it, and turns cell coordinates into local positions. Awake first computes
 * the centre of cell (0,0), which GetCellPosition relies on, and then scales and places the floor,
 * ceiling and four walls. Update draws the cell lines as debug lines every frame.
 */
using UnityEngine;

public class GridScript : MonoBehaviour {

	public Vector2 cellSize;
	public IntVector2 numCells;

	public float gridHeight = 1f;
	public GameObject floor;
	public GameObject ceiling;
	public GameObject leftWall;
	public GameObject rightWall;
	public GameObject topWall;
	public GameObject bottomWall;
	public GameObject floorModel;
	public float touchLineOffset = 0.5f;

	public Bounds gridOuterBounds { get; private set; }

	private Vector2 cellZeroPosition;

	// Use this for initialization
	void Awake () {

		// Centre of cell (0,0), chosen so the whole grid is centred; for example, 5 cells of width
		// 2 put cell 0 at x = -4 and cell 4 at x = 4.
		cellZeroPosition = new Vector2(-(numCells.x - 1) * cellSize.x * 0.5f, -(numCells.y - 1) * cellSize.y * 0.5f);
		SetupCollisionWalls();
	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		DrawGrid();
	}

	/// <summary>
	/// Walls are boxes one unit thick placed just outside the cell area. The floor and ceiling
	/// reach one unit past each side, and the floor, ceiling and side walls stretch touchLineOffset
	/// further toward negative z, leaving an extra strip before the bottom wall.
	/// </summary>
	private void SetupCollisionWalls()
	{
		floor.transform.localScale = new Vector3(cellSize.x * numCells.x + 2f, 1f, cellSize.y * numCells.y + 2f + touchLineOffset);
		floor.transform.localPosition = new Vector3(0f, -0.5f, -touchLineOffset * 0.5f);

		floorModel.transform.localScale = new Vector3(cellSize.x * numCells.x, 1f, cellSize.y * numCells.y);

		ceiling.transform.localScale = new Vector3(cellSize.x * numCells.x + 2f, 1f, cellSize.y * numCells.y + 2f + touchLineOffset);
		ceiling.transform.localPosition = new Vector3(0f, 0.5f + gridHeight, -touchLineOffset * 0.5f);
		
		leftWall.transform.localScale = new Vector3(1f, gridHeight, cellSize.y * numCells.y + 2f + touchLineOffset);
		leftWall.transform.localPosition = new Vector3(-cellSize.x * numCells.x * 0.5f - 0.5f, gridHeight * 0.5f, -touchLineOffset * 0.5f);
		
		rightWall.transform.localScale = new Vector3(1f, gridHeight, cellSize.y * numCells.y + 2f + touchLineOffset);
		rightWall.transform.localPosition = new Vector3(cellSize.x * numCells.x * 0.5f + 0.5f, gridHeight * 0.5f, -touchLineOffset * 0.5f);
		
		topWall.transform.localScale = new Vector3(cellSize.x * numCells.x, gridHeight, 1f);
		topWall.transform.localPosition = new Vector3(0f, gridHeight * 0.5f, cellSize.y * numCells.y * 0.5f + 0.5f);
		
		bottomWall.transform.localScale = new Vector3(cellSize.x * numCells.x, gridHeight, 1f);
		bottomWall.transform.localPosition = new Vector3(0f, gridHeight * 0.5f, -cellSize.y * numCells.y * 0.5f - 0.5f - touchLineOffset);
	
		// Built from the six colliders' bounds, which are in world space, unlike the local
		// positions set above.
		Bounds totalBounds = new Bounds(floor.GetComponent<BoxCollider>().bounds.center, floor.GetComponent<BoxCollider>().bounds.size);
		totalBounds.Encapsulate(ceiling.GetComponent<BoxCollider>().bounds);
		totalBounds.Encapsulate(leftWall.GetComponent<BoxCollider>().bounds);
		totalBounds.Encapsulate(rightWall.GetComponent<BoxCollider>().bounds);
		totalBounds.Encapsulate(topWall.GetComponent<BoxCollider>().bounds);
		totalBounds.Encapsulate(bottomWall.GetComponent<BoxCollider>().bounds);
		gridOuterBounds = totalBounds;
	}

	
	public Vector3 GetCellPosition(IntVector2 cell)
	{
		// Cell x maps to local x and cell y to local z, all at height 0.
		return new Vector3(cellZeroPosition.x + cell.x * cellSize.x, 0, cellZeroPosition.y + cell.y * cellSize.y);
	}

	/// <summary>
	/// Lines run along cell edges, half a cell out from the cell centres, so numCells.y + 1 lines
	/// across and numCells.x + 1 lines along close the grid.
	/// </summary>
	private void DrawGrid()
	{
		Vector3 start = new Vector3(cellZeroPosition.x - cellSize.x * 0.5f, 0, cellZeroPosition.y - cellSize.y * 0.5f);
		Vector3 end = start + new Vector3(cellSize.x * numCells.x, 0, 0);
		Vector3 inc = new Vector3(0, 0, cellSize.y);
		
		for (int i = 0; i < numCells.y + 1; i++)
		{
			Debug.DrawLine(start + inc * i, end + inc * i);
		}
		
		end = start + new Vector3(0, 0, cellSize.y * numCells.y);
		inc = new Vector3(cellSize.x, 0, 0);
		
		for (int i = 0; i < numCells.x + 1; i++)
		{
			Debug.DrawLine(start + inc * i, end + inc * i);
		}
	}
}
