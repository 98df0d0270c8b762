using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using PathologicalGames;

/// <summary>
/// The board of the level being played: walls, goals and balls from Resources/Levels/<world>-<level>,
/// a cell a unit, and the cat ("MainChar") that walks and pushes on it. Each step is kept as a
/// letter, l r u d, upper case when it pushed a ball, so that the game in progress can be undone,
/// saved and resumed.
/// </summary>
public class MapController : MonoBehaviour {

	private static readonly int[] stepX = { -1, 1, 0, 0 };
	private static readonly int[] stepY = { 0, 0, -1, 1 };
	private const string stepLetters = "lrud";

	private GameLogic gameLogic;
	private int world;
	private int level;
	private uint minPushes;
	private uint pushes;
	private bool completed;
	private List<string> rows = new List<string>();
	private List<Transform> balls = new List<Transform>();
	private Transform cat;
	private int catX;
	private int catY;
	private string moves;
	private Transform pressedTile;
	private Transform touchEffect;
	private float holdDelay;

	/// <summary>
	/// Builds the level from the "Prefabs" pool in view of the game camera, and resumes the game
	/// kept for it. A level without a file gives an empty board, which never completes.
	/// </summary>
	public void InitLevel(int level, int world, GameLogic gameLogic) {
		StopAllMovement();
		this.level = level;
		this.world = world;
		this.gameLogic = gameLogic;
		completed = false;
		pushes = 0;
		minPushes = 0;
		moves = string.Empty;
		catX = 0;
		catY = 0;
		rows.Clear();
		balls.Clear();
		PoolManager.Pools["Prefabs"].DespawnAll();
		TextAsset file = Resources.Load("Levels/" + world + "-" + level) as TextAsset;
		if (file != null) {
			rows.AddRange(file.text.Replace("\r", "").TrimEnd('\n').Split('\n'));
			minPushes = uint.Parse(rows[0]);
			rows.RemoveAt(0);
		}
		int width = 0;
		for (int y = 0; y < rows.Count; y++) {
			width = Mathf.Max(width, rows[y].Length);
			for (int x = 0; x < rows[y].Length; x++) {
				char c = rows[y][x];
				if (c == '#') {
					Place("Wall", x, y);
					continue;
				}
				Place("Floor", x, y);
				if (Goal(x, y)) {
					Place("Goal", x, y);
				}
				if (c == '$' || c == '*') {
					balls.Add(Place("Ball", x, y));
				}
				if (c == '@' || c == '+') {
					catX = x;
					catY = y;
				}
			}
		}
		Camera gameCamera = GameObject.FindWithTag("MainCamera").camera;
		gameCamera.transform.position = transform.position + new Vector3((width - 1) / 2f, -(rows.Count - 1) / 2f, -10f);
		gameCamera.orthographicSize = Mathf.Max(rows.Count, width / gameCamera.aspect) / 2f + 0.5f;
		cat = GameObject.FindWithTag("MainChar").transform;
		if (ObscuredPrefs.GetBool("LevelSaved_" + world + "_" + level, false)) {
			foreach (char move in ObscuredPrefs.GetString("LevelSavedMoves_" + world + "_" + level)) {
				Step(stepLetters.IndexOf(char.ToLower(move)));
			}
		}
		PlaceCat();
	}

	private Transform Place(string prefab, int x, int y) {
		Transform t = PoolManager.Pools["Prefabs"].Spawn(prefab);
		t.parent = transform;
		// Floor tiles lie behind the rest, so that a touch on a cell finds its tile.
		t.localPosition = new Vector3(x, -y, prefab == "Floor" ? 1f : 0f);
		return t;
	}

	private void PlaceCat() {
		cat.position = transform.position + new Vector3(catX, -catY, 0f);
	}

	private bool Wall(int x, int y) {
		return y < 0 || y >= rows.Count || x < 0 || x >= rows[y].Length || rows[y][x] == '#';
	}

	private bool Goal(int x, int y) {
		return !Wall(x, y) && ".*+".IndexOf(rows[y][x]) >= 0;
	}

	private int BallAt(int x, int y) {
		for (int i = 0; i < balls.Count; i++) {
			if (CellX(balls[i]) == x && CellY(balls[i]) == y) {
				return i;
			}
		}
		return -1;
	}

	private int CellX(Transform t) {
		return Mathf.RoundToInt(t.localPosition.x);
	}

	private int CellY(Transform t) {
		return -Mathf.RoundToInt(t.localPosition.y);
	}

	/// <summary>
	/// The cat steps one cell; a ball in the way is pushed when the cell beyond it is free floor.
	/// A wall, or a ball that can't move, stops the step.
	/// </summary>
	private bool Step(int direction) {
		int x = catX + stepX[direction];
		int y = catY + stepY[direction];
		int ball = BallAt(x, y);
		if (Wall(x, y)) {
			return false;
		}
		if (ball >= 0) {
			int beyondX = x + stepX[direction];
			int beyondY = y + stepY[direction];
			if (Wall(beyondX, beyondY) || BallAt(beyondX, beyondY) >= 0) {
				return false;
			}
			balls[ball].localPosition = new Vector3(beyondX, -beyondY, 0f);
			pushes++;
		}
		catX = x;
		catY = y;
		moves += ball >= 0 ? char.ToUpper(stepLetters[direction]) : stepLetters[direction];
		return true;
	}

	/// <summary>
	/// A step by the player: kept, and the level completed, once, when every ball stands on a goal.
	/// </summary>
	private void Move(int direction) {
		StopAllMovement();
		if (completed || !Step(direction)) {
			return;
		}
		PlaceCat();
		Save();
		if (balls.Count > 0 && balls.TrueForAll(b => Goal(CellX(b), CellY(b)))) {
			completed = true;
			gameLogic.levelIsCompleted(pushes, minPushes);
		}
	}

	/// <summary>
	/// A step toward a cell along the longer axis of the way to it.
	/// </summary>
	private void MoveToward(int dx, int dy) {
		if (dx == 0 && dy == 0) {
			return;
		}
		if (Mathf.Abs(dx) >= Mathf.Abs(dy)) {
			Move(dx > 0 ? 1 : 0);
		} else {
			Move(dy > 0 ? 3 : 2);
		}
	}

	private void Save() {
		ObscuredPrefs.SetString("LevelSavedMoves_" + world + "_" + level, moves);
		ObscuredPrefs.SetBool("LevelSaved_" + world + "_" + level, true);
		ObscuredPrefs.Save();
	}

	public void removeSavedLevel(int level, int world) {
		ObscuredPrefs.DeleteKey("LevelSaved_" + world + "_" + level);
		ObscuredPrefs.DeleteKey("LevelSavedMoves_" + world + "_" + level);
		ObscuredPrefs.Save();
	}

	// +x is right.
	public void moveX(float sign) {
		Move(sign > 0 ? 1 : 0);
	}

	// +y is up, a row back.
	public void moveY(float sign) {
		Move(sign > 0 ? 2 : 3);
	}

	/// <summary>
	/// Takes back the last steps, the balls they pushed and their pushes with them.
	/// </summary>
	public void Undo(int steps) {
		StopAllMovement();
		if (moves.Length == 0) {
			return;
		}
		for (int i = 0; i < steps && moves.Length > 0; i++) {
			char move = moves[moves.Length - 1];
			int direction = stepLetters.IndexOf(char.ToLower(move));
			moves = moves.Substring(0, moves.Length - 1);
			if (char.IsUpper(move)) {
				balls[BallAt(catX + stepX[direction], catY + stepY[direction])].localPosition = new Vector3(catX, -catY, 0f);
				pushes--;
			}
			catX -= stepX[direction];
			catY -= stepY[direction];
		}
		PlaceCat();
		Save();
	}

	public void StopAllMovement() {
		StopCoroutine("WalkTo");
	}

	public void DownOnFloor(Transform tile) {
		pressedTile = tile;
		holdDelay = 0.3f;
		touchEffect = PoolManager.Pools["Prefabs"].Spawn("TouchEffect");
		touchEffect.parent = transform;
		touchEffect.localPosition = new Vector3(tile.localPosition.x, tile.localPosition.y, 0.5f);
	}

	public void UpRemoveEffect() {
		if (touchEffect != null) {
			touchEffect.gameObject.SetActive(false);
			touchEffect = null;
		}
		pressedTile = null;
	}

	/// <summary>
	/// A tap walks the cat to the tile by the shortest free way, pushing nothing.
	/// </summary>
	public void ClickOnFloor(Transform tile) {
		StopAllMovement();
		if (!completed) {
			StartCoroutine("WalkTo", tile);
		}
	}

	private IEnumerator WalkTo(Transform tile) {
		foreach (char move in PathTo(CellX(tile), CellY(tile))) {
			Step(stepLetters.IndexOf(move));
			PlaceCat();
			Save();
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// The steps of the shortest walk from the cat to the cell around walls and balls, none when
	/// there is no such walk.
	/// </summary>
	private string PathTo(int toX, int toY) {
		Dictionary<int, string> paths = new Dictionary<int, string>();
		Queue<int> cells = new Queue<int>();
		paths[catY * 1000 + catX] = string.Empty;
		cells.Enqueue(catY * 1000 + catX);
		while (cells.Count > 0) {
			int cell = cells.Dequeue();
			int x = cell % 1000;
			int y = cell / 1000;
			if (x == toX && y == toY) {
				return paths[cell];
			}
			for (int direction = 0; direction < 4; direction++) {
				int next = (y + stepY[direction]) * 1000 + x + stepX[direction];
				if (!Wall(x + stepX[direction], y + stepY[direction]) && BallAt(x + stepX[direction], y + stepY[direction]) < 0 && !paths.ContainsKey(next)) {
					paths[next] = paths[cell] + stepLetters[direction];
					cells.Enqueue(next);
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// A finger held on a tile steps the cat toward it, pushing as a stick step does: after 0.3 s,
	/// then every 0.2 s.
	/// </summary>
	public void HoldOnFloor(Transform tile) {
		holdDelay -= Time.fixedDeltaTime;
		if (holdDelay <= 0f) {
			holdDelay = 0.2f;
			MoveToward(CellX(tile) - catX, CellY(tile) - catY);
		}
	}

	/// <summary>
	/// Released on another tile than the one pressed: one step in the direction of the swipe.
	/// </summary>
	public void UpOnFloor(Transform tile) {
		if (pressedTile != null) {
			MoveToward(CellX(tile) - CellX(pressedTile), CellY(tile) - CellY(pressedTile));
		}
	}
}
