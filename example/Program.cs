// Does Unity's part: builds the scenes that the scripts name, in code, feeds keys and button clicks read from standard input, and runs frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The stub's Application.Quit only raises the quitting event, so this flag is what stops the input
// loop and any remaining frames after a Quit click.
var quit = false;
Application.quitting += () => quit = true;
// The scenes must be registered before LoadScene, because LoadScene looks up the build index by
// name.
Game.Scenes ();
// LoadScene only marks the scene as pending, so the Frame on the next line is what builds it and
// sends Awake, OnLevelWasLoaded and Start.
SceneManager.LoadScene ("Start");
Engine.Frame (Game.step);
// Each input line is either a frame count followed by keys held during those frames (for example,
// "30 Space RightArrow" runs half a second holding both) or the name of a button in the active
// scene.
for (string line; !quit && (line = Console.ReadLine ()) != null;) {
	var words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
	var first = words.FirstOrDefault () ?? "";
	try {
		// All keys are parsed before any frame runs, so one bad key name runs no frames. A count
		// of zero or less also runs none.
		if (int.TryParse (first, out int frames)) {
			// Enum.Parse throws ArgumentException on a key name that KeyCode lacks, and the catch
			// below reports it.
			var keys = words.Skip (1).Select (Enum.Parse<KeyCode>).ToArray ();
			while (frames-- > 0 && !quit) Engine.Frame (Game.step, keys);
		}
		else if (Game.buttons.TryGetValue (first, out var click)) {
			// One frame follows the click so that a scene load the click requested has taken place
			// before the state is printed.
			click ();
			Engine.Frame (Game.step);
		}
		else Console.Error.WriteLine ("No button " + first + " in " + SceneManager.GetActiveScene ().name);
	}
	catch (ArgumentException) {
		Console.Error.WriteLine ("Can't read: " + line);
	}
	// The state is printed after every line, including lines that were rejected.
	Console.WriteLine (Game.State ());
}

public static class Game {
	/// <summary>
	/// One frame is 1/60 s, so 60 frames make one second of game time.
	/// </summary>
	public const float step = 1 / 60f;
	// The active scene's UI buttons, as their clicks would call the scripts.
	public static Dictionary<string, Action> buttons = new ();

	public static void Scenes () {
		// In LevelScene, layer 8 is the ship, 9 holds enemy planes, missiles and the target, and
		// 10 is player bullets. Each call ignores both orders of its pair.
		Physics.IgnoreLayerCollision (8, 10);
		Physics.IgnoreLayerCollision (9, 9);
		Physics.IgnoreLayerCollision (10, 10);
		// The build indices follow this order: Start is 0, cameratest is 1 and Level Summary is 2.
		SceneManager.buildList.Add (("Start", StartScene));
		SceneManager.buildList.Add (("cameratest", LevelScene));
		SceneManager.buildList.Add (("Level Summary", SummaryScene));
	}

	/// <summary>
	/// The result joins the scene name, the text of every active Text, the ship's position or "no
	/// ship", and the enemy count with " | ". A destroyed ship counts as false through Object's
	/// bool operator.
	/// </summary>
	public static string State () {
		var ship = GameObject.FindGameObjectWithTag ("Player1");
		return string.Join (" | ", Object.FindObjectsOfType<Text> ().Select (t => t.text).Prepend (SceneManager.GetActiveScene ().name)
			.Append (ship ? "ship at " + ship.transform.position : "no ship").Append (Object.FindObjectsOfType<EnemyBehavior> ().Length + " enemy planes"));
	}

	/// <summary>
	/// The parent is set before the position, so x, y and z are world coordinates whatever the
	/// parent's position. A Collider is added only when radius is positive.
	/// </summary>
	static GameObject Make (string name, float x = 0, float y = 0, float z = 0, Transform parent = null, int layer = 0, float radius = 0) {
		var g = new GameObject (name) { layer = layer };
		g.transform.parent = parent;
		g.transform.position = new Vector3 (x, y, z);
		if (radius > 0) g.AddComponent<Collider> ().radius = radius;
		return g;
	}

	/// <summary>
	/// A new dictionary is made each time a scene is built, so only the buttons of the scene just
	/// built remain.
	/// </summary>
	static LevelManager Manager () {
		var manager = Make ("Level Manager").AddComponent<LevelManager> ();
		buttons = new () { ["Quit"] = manager.QuitRequest };
		return manager;
	}

	static void StartScene () {
		var manager = Manager ();
		buttons["Start"] = () => manager.Loadlevel ("cameratest");
		var music = Make ("Music Player");
		music.AddComponent<AudioSource> ();
		var player = music.AddComponent<MusicPlayer> ();
		player.startClip = new AudioClip { name = "start" };
		player.gameClip = new AudioClip { name = "game" };
		player.endClip = new AudioClip { name = "end" };
	}

	static void LevelScene () {
		Manager ();
		// The camera, shredders, spawner and target are made children of the dolley, so they keep
		// their offsets from it.
		var dolley = Make ("Camera Dolley").AddComponent<CameraDolley> ();
		dolley.velocity = 0.15f;
		var view = dolley.transform;
		Make ("Main Camera", 0, 30, 0, view).AddComponent<Camera> ();
		Make ("Shredder", 0, 0, 70, view, 0, 30).AddComponent<Shredder> ();
		Make ("Shredder", 0, 0, -70, view, 0, 30).AddComponent<Shredder> ();
		var gui = Make ("Player GUI");
		gui.AddComponent<Text> ().text = "Score: 0";
		gui.AddComponent<ScoreKeeper> ();
		var clock = Make ("Timer");
		clock.AddComponent<Text> ();
		clock.AddComponent<timer> ();
		var health = Make ("Health Bar");
		health.AddComponent<SpriteRenderer> ();
		health.AddComponent<HealthBar> ().healthBar = Enumerable.Range (0, 10).Select (i => new Sprite { name = "health " + i }).ToArray ();

		// The templates are left inactive so that FindObjectsOfType skips them and their
		// behaviours never start. Clones made by the stub's Instantiate are active.
		var bullet = Make ("Bullet", layer: 10, radius: 0.5f);
		bullet.tag = "Bullet";
		bullet.AddComponent<Rigidbody> ();
		bullet.AddComponent<FriendlyFire> ();
		bullet.SetActive (false);
		var ship = Make ("Player", 0, 0, -12, null, 8, 0.5f);
		ship.tag = "Player1";
		var controller = ship.AddComponent<PlayerController> ();
		controller.projectile = bullet;
		controller.gunoffset = 0.5f;
		controller.speed = 20;

		var missile = Make ("Missile", layer: 9, radius: 0.25f);
		missile.AddComponent<EnemyFire> ().speed = 0.5f;
		missile.SetActive (false);
		var plane = Make ("Enemy Plane", layer: 9, radius: 2);
		plane.AddComponent<Rigidbody> ();
		var enemy = plane.AddComponent<EnemyBehavior> ();
		enemy.enemyBullet = missile;
		enemy.enemyGunSound = new AudioClip { name = "enemy gun" };
		plane.SetActive (false);
		var spawner = Make ("Enemy Spawner", 0, 0, 8, view).AddComponent<EnemySpawner> ();
		spawner.enemyPlane = plane;
		spawner.waves = 2;
		// This makes five spawn points, at x = -8, -4, 0, 4 and 8.
		for (int x = -8; x <= 8; x += 4) Make ("Position", x, 0, 8, spawner.transform).AddComponent<Position> ();

		var bottom = Make ("Bottom Spawn").AddComponent<BottomSpawn> ();
		// Column i is placed at x = 4i - 12, so column 0 is at -12 and column 6 is at 12.
		for (int i = 0; i < bottom.columns.Length; i++) bottom.columns[i] = Make ("Column", 4 * i - 12, 0, -15, bottom.transform).transform;
		for (int i = 0; i < bottom.planes.Length; i++) {
			bottom.planes[i] = Make ("Plane " + i);
			bottom.planes[i].AddComponent<Rigidbody> ();
			bottom.planes[i].SetActive (false);
		}
		Make ("Target", 11, 0, 16, view, 9, 1).AddComponent<testshotdown> ().enemyBullet = missile;
	}

	static void SummaryScene () {
		Manager ();
		buttons["Next"] = Make ("Summary").AddComponent<Summary> ().LoadNextMission;
		var score = Make ("Final Score");
		score.AddComponent<Text> ();
		score.AddComponent<ScoreDisplay> ();
	}
}
