/*
 * Plays the example's scenes on the stub engine. Most tests load a scene with Play, drive frames
 * with Run while holding keys, and then check positions, text, scene names and object counts.
 * Every test shares the engine's static state (objects, time, invokes, scores and fire speeds),
 * which is why parallel runs are turned off. Loading a scene destroys every object not kept, so
 * objects left over from one test do not reach the next scene.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// The game, played in the example's scenes with keys, clicks and frames.
public class GameTests {
	static GameTests () {
		Game.Scenes ();
		// Debug.Log writes to standard error in the stub, so this silences it for every test.
		Console.SetError (TextWriter.Null);
	}

	static void Run (int frames, params KeyCode[] keys) {
		while (frames-- > 0) Engine.Frame (Game.step, keys);
	}

	// Loads the scene; random fire is held off so that each run plays the same.
	static void Play (string scene) {
		SceneManager.LoadScene (scene);
		Run (1);
		// The fire speeds are zeroed only after the load frame, because the test below shows that
		// level code sets EnemyBehavior.fireSpeed.
		EnemyBehavior.fireSpeed = testshotdown.fireSpeed = 0;
	}

	static string Scene => SceneManager.GetActiveScene ().name;
	static Transform Ship => GameObject.FindGameObjectWithTag ("Player1")?.transform;
	static T Find<T> () where T : Object => Object.FindObjectOfType<T> ();
	static string GuiText => GameObject.Find ("Player GUI").GetComponent<Text> ().text;

	static GameObject Rock (Vector3 at, int layer = 0, string tag = "Untagged") {
		var rock = new GameObject ("Rock") { layer = layer, tag = tag };
		rock.AddComponent<Collider> ();
		rock.transform.position = at;
		return rock;
	}

	[Fact]
	public void ShipFliesAtItsSpeedAndStaysInTheViewLessPadding () {
		Play ("cameratest");
		var ship = Ship;
		var dolley = GameObject.Find ("Camera Dolley").transform;
		// With speed 20, the test expects 20 × 6/60 = 2 units.
		Run (6, KeyCode.RightArrow);
		Assert.Equal (2, ship.position.x, 3);
		Run (60, KeyCode.RightArrow);
		Assert.Equal (12.32, ship.position.x, 2);
		Run (120, KeyCode.LeftArrow);
		Assert.Equal (-12.32, ship.position.x, 2);
		Run (200, KeyCode.UpArrow);
		Assert.Equal (12.32, ship.position.z - dolley.position.z, 2);
		Run (120, KeyCode.DownArrow);
		Assert.Equal (-12.32, ship.position.z - dolley.position.z, 2);
	}

	[Fact]
	public void SpaceFiresPairsOfBulletsForwardUntilLetGo () {
		Play ("cameratest");
		Run (60, KeyCode.RightArrow);
		float x = Ship.position.x;
		var shield = Rock (Ship.position + new Vector3 (-0.5f, 0, 30), 9, "Bullet");
		Run (2, KeyCode.Space);
		var bullets = Object.FindObjectsOfType<FriendlyFire> ();
		Assert.Equal (new[] { x - 0.5f, x + 0.5f }, bullets.Select (b => b.transform.position.x));
		float z = bullets[0].transform.position.z;
		Run (1, KeyCode.Space);
		Assert.Equal (2 + 5 * Game.step, bullets[0].transform.position.z - z, 3);
		Run (20, KeyCode.Space);
		Assert.Equal (4, Object.FindObjectsOfType<FriendlyFire> ().Length);
		Assert.Null (Find<testshotdown> ());
		Assert.True (shield);
		Run (60);
		Assert.Empty (Object.FindObjectsOfType<FriendlyFire> ());
		Ship.GetComponent<PlayerController> ().quadGun = true;
		Run (2, KeyCode.Space);
		Assert.Equal (new[] { x - 0.5f, x + 0.5f, x - 1, x + 1 }, Object.FindObjectsOfType<FriendlyFire> ().Select (b => b.transform.position.x));
	}

	[Fact]
	public void WhateverEntersTheShipLosesItsColliderAndTheShipIsDestroyed () {
		Play ("cameratest");
		// The rock overlaps the ship, so the next frame's trigger check fires for both.
		var rock = Rock (Ship.position);
		Run (1);
		Assert.Null (Ship);
		Assert.Null (rock.GetComponent<Collider> ());
		Run (1);
		Assert.Equal ("Start", Scene);
	}

	[Fact]
	public void LevelScrollsAndEndsInTheSummaryAfterTwoMinutes () {
		ScoreKeeper.score = 700;
		Play ("cameratest");
		Assert.Equal (0, ScoreKeeper.score);
		var dolley = GameObject.Find ("Camera Dolley").transform;
		Run (120);
		// 120 frames at 0.15 per frame give the expected 18.
		Assert.Equal (18, dolley.position.z, 3);
		Assert.Equal ("2", Find<timer> ().GetComponent<Text> ().text);
		Find<ScoreKeeper> ().Score (300);
		Assert.Equal ("Score: 300", GuiText);
		// 7190 frames are still in the level, and 20 more pass 7200 frames, which is 120 seconds
		// at this step.
		Run (7070);
		Assert.Equal ("cameratest", Scene);
		Run (20);
		Assert.Equal ("Level Summary", Scene);
		Assert.Equal ("300", Find<ScoreDisplay> ().GetComponent<Text> ().text);
		Game.buttons["Next"] ();
		Run (1);
		Assert.Equal ("cameratest", Scene);
		var quit = false;
		Application.quitting += () => quit = true;
		Game.buttons["Quit"] ();
		Assert.True (quit);
	}

	[Fact]
	public void SpawnerRefillsOnePointAtATimeUntilTheWavesRunOut () {
		Play ("Start");
		var spawner = new GameObject ("Spawner").AddComponent<EnemySpawner> ();
		var points = new[] { new GameObject ("A").transform, new GameObject ("B").transform };
		foreach (var point in points) point.parent = spawner.transform;
		spawner.enemyPlane = new GameObject ("Plane");
		spawner.enemyPlane.SetActive (false);
		spawner.waves = 1;
		int Planes () => points.Sum (p => p.childCount);
		void Kill () {
			// The frame after Destroy is what removes each plane from its point's children, so
			// Planes counts 0.
			foreach (var point in points) foreach (Transform plane in point) Object.Destroy (plane.gameObject);
			Run (1);
		}
		Run (1);
		Assert.All (points, p => Assert.Equal (1, p.childCount));
		Kill ();
		Assert.False (spawner.LevelComplete ());
		Run (1);
		Assert.Equal (1, Planes ());
		Assert.Equal (0.2f, EnemyBehavior.fireSpeed);
		Run (31);
		Assert.Equal (2, Planes ());
		Kill ();
		Assert.Equal (0, Planes ());
		Assert.True (spawner.LevelComplete ());
	}

	[Fact]
	public void EnemyPlaneScoresEachHitAndARamLoadsTheNextLevel () {
		Play ("cameratest");
		Run (20, KeyCode.Space);
		Assert.Equal ("Score: 100", GuiText);
		Assert.Equal (4, Object.FindObjectsOfType<EnemyBehavior> ().Length);
		Ship.position = Find<EnemyBehavior> ().transform.position;
		Run (1);
		Assert.Equal ("Level Summary", Scene);
	}

	[Fact]
	public void EnemiesFireMissilesAimedAtPlayer1OnlyOnLayer9 () {
		Play ("cameratest");
		EnemyBehavior.fireSpeed = 60;
		Run (1);
		EnemyBehavior.fireSpeed = 0;
		Assert.Equal (5, Object.FindObjectsOfType<EnemyFire> ().Length);
		var p = Ship.position;
		var missile = Find<EnemyBehavior> ().enemyBullet;
		// The template is inactive, but its clones are active, so they move on the next frame.
		var aimed = (GameObject)Object.Instantiate (missile, p + new Vector3 (6, 0, 8), Quaternion.identity);
		var straight = (GameObject)Object.Instantiate (missile, p + new Vector3 (-6, 0, 8), Quaternion.identity);
		straight.layer = 0;
		var shield = Rock (p + new Vector3 (-6, 0, 7), 8, "Bullet");
		var rock = Rock (p + new Vector3 (-6, 0, 5), 8);
		Run (1);
		// From (6, 8), a step of 0.5 toward the ship along (-0.6, -0.8) gives (5.7, 7.6). The
		// layer-0 clone only moves 0.5 down z. The positions are compared as one-decimal strings.
		Assert.Equal ((p + new Vector3 (5.7f, 0, 7.6f)).ToString (), aimed.transform.position.ToString ());
		Assert.Equal ((p + new Vector3 (-6, 0, 7.5f)).ToString (), straight.transform.position.ToString ());
		Run (6);
		Assert.True (shield);
		Assert.False (rock);
	}

	[Fact]
	public void HealthBarShowsTheSpriteOfTheHealthBand () {
		var bar = new GameObject ("Health Bar").AddComponent<HealthBar> ();
		var renderer = bar.gameObject.AddComponent<SpriteRenderer> ();
		bar.healthBar = Enumerable.Range (0, 10).Select (i => new Sprite ()).ToArray ();
		for (int i = 1; i <= 9; i++) {
			// For i = 1, health 450 expects sprite 1, and for i = 9, health 50 expects sprite 9.
			bar.HealthStatus ((10 - i) * 50);
			Assert.Same (bar.healthBar[i], renderer.sprite);
		}
		bar.healthBar[2] = null;
		var error = new StringWriter ();
		Console.SetError (error);
		// With sprite 2 removed, health 449 should log the error and leave sprite 9 from the last
		// pass on the renderer.
		bar.HealthStatus (449);
		Console.SetError (TextWriter.Null);
		Assert.Contains ("Missing healthBar sprite", error.ToString ());
		Assert.Same (bar.healthBar[9], renderer.sprite);
	}

	[Fact]
	public void OneMusicPlayerLivesOnAndLoopsTheLevelsClip () {
		Play ("Start");
		var music = Find<MusicPlayer> ();
		var source = music.GetComponent<AudioSource> ();
		Assert.True (source.isPlaying && source.loop);
		Assert.Same (music.startClip, source.clip);
		Play ("cameratest");
		Assert.Same (music.gameClip, source.clip);
		Play ("Start");
		Run (1);
		Assert.Same (music, Object.FindObjectsOfType<MusicPlayer> ().Single ());
		Assert.Same (music.startClip, source.clip);
		// OnLevelWasLoaded is private, so the test calls it by reflection with index 13 and
		// expects the end clip.
		typeof (MusicPlayer).GetMethod ("OnLevelWasLoaded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke (music, new object[] { 13 });
		Assert.Same (music.endClip, source.clip);
	}

	[Fact]
	public void TestTargetFiresAndTakesDownWhatHitsIt () {
		Play ("cameratest");
		testshotdown.fireSpeed = 1;
		// This single frame lasts one whole second of game time.
		Engine.Frame (1);
		testshotdown.fireSpeed = 0;
		Assert.Single (Object.FindObjectsOfType<EnemyFire> ());
		var target = Find<testshotdown> ();
		var rock = Rock (target.transform.position);
		Run (1);
		Assert.False (target);
		Assert.False (rock);
	}

	[Fact]
	public void BottomSpawnSendsPlanesUpColumnsZeroAndSix () {
		Play ("cameratest");
		var spawn = Find<BottomSpawn> ();
		var left = spawn.columns[0].Cast<Transform> ().Single ();
		var right = spawn.columns[6].Cast<Transform> ().Single ();
		Assert.Equal (spawn.planes[1].name + "(Clone)", left.name);
		Assert.Equal (spawn.planes[0].name + "(Clone)", right.name);
		Assert.Equal (10, left.GetComponent<Rigidbody> ().velocity.z);
	}
}
