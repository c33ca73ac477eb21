// Does the Unity player's part: builds the scene that Unity would load as scene 0, then runs one
// frame for each line of standard input and prints the rig, the camera's yaw and the models.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Example {

	/// <summary>
	/// Set by Scene on every load and read by Main and the tests; each load replaces them with the
	/// new scene's objects.
	/// </summary>
	public static Transform start, models, tower, house;

	/// <summary>
	/// Loads scene 0, then runs one frame per input line until input ends or Application.Quit sets
	/// PlayerLoop.quit.
	/// </summary>
	static void Main () {
		PlayerLoop.scenes = new Action[] { Scene };
		SceneManager.LoadScene (0);
		string line;
		while (!PlayerLoop.quit && (line = Console.ReadLine ()) != null) {
			PlayerLoop.Frame (line);
			Console.WriteLine ("rig {0} yaw {1:0.0} {2} {3} shadows {4:0.00}", ViveController.Instance.transform.position,
				Camera.main.transform.rotation.eulerAngles.y, Print (tower), Print (house), QualitySettings.shadowDistance);
		}
	}

	public static void Scene () {
		Transform rig = Add ("Rig", null);
		rig.gameObject.AddComponent<Rigidbody> ();
		ViveController vive = rig.gameObject.AddComponent<ViveController> ();
		Add ("Camera", rig).gameObject.AddComponent<Camera> ();
		vive.Left = Add ("Left", rig);
		vive.Right = Add ("Right", rig);
		start = Add ("Start", null);
		start.position = new Vector3 (5, 1.7f, -20);
		start.rotation = Quaternion.Euler (20, 40, 0);
		models = Add ("Models", null);
		tower = Model ("Tower", new Vector3 (40, 10, 30), new Vector3 (6, 20, 6));
		house = Model ("House", new Vector3 (0, 3, 0), new Vector3 (12, 6, 16), new Vector3 (10, 2, 14));
		// AddComponent has already run Awake before reflection fills the private fields models and
		// startPosition, so PlayerController can rely on them only from Start, which the first
		// frame calls.
		PlayerController player = rig.gameObject.AddComponent<PlayerController> ();
		typeof (PlayerController).GetField ("models", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (player, models);
		typeof (PlayerController).GetField ("startPosition", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (player, start);
	}

	static Transform Add (string name, Transform parent) {
		Transform t = new GameObject (name).transform;
		t.parent = parent;
		return t;
	}

	static Transform Model (string name, Vector3 position, params Vector3[] parts) {
		Transform model = Add (name, models);
		model.position = position;
		// Each size becomes the local scale of one child part with a MeshRenderer; the house gets
		// two parts, the tower one.
		foreach (Vector3 size in parts)
			Add ("Part", model).gameObject.AddComponent<MeshRenderer> ().transform.localScale = size;
		return model;
	}

	static string Print (Transform model) {
		// Gives for example "Tower in Models (40.00, 10.00, 30.00) scale (1.00, 1.00, 1.00)"; the
		// parent's name shows which hand holds a model.
		return model.gameObject.name + " in " + model.parent.gameObject.name + " " + model.position + " scale " + model.localScale;
	}
}
