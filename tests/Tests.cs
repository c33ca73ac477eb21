/*
 * Drives the example scene frame by frame, each string being one line of PlayerLoop input, and
 * checks walking, turning, flying, miniature mode, screenshots, recentring, reset and quitting
 * against worked distances. The constructor reloads scene 0 so each test starts from a fresh rig,
 * but static state such as VRDevice.isPresent, Application.dataPath and
 * QualitySettings.shadowDistance carries over between tests.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VR;
using Xunit;

public class Tests {

	public Tests () {
		PlayerLoop.scenes = new Action[] { Example.Scene };
		Load ();
	}

	static void Load () {
		SceneManager.LoadScene (0);
		Play ("");
	}

	static void Play (params string[] lines) {
		foreach (string line in lines)
			PlayerLoop.Frame (line);
	}

	static Vector3 Moved (params string[] lines) {
		Vector3 from = Rig.position;
		Play (lines);
		return Rig.position - from;
	}

	static void Near (Vector3 expected, Vector3 actual) {
		Assert.True (Vector3.Distance (expected, actual) < 1e-3f, actual.ToString ());
	}

	static Transform Rig { get { return ViveController.Instance.transform; } }
	static Transform Head { get { return Camera.main.transform; } }

	[Fact]
	public void StartsOnTheStartPositionFacingItsYaw () {
		Near (Example.start.position, Head.position);
		Near (Quaternion.Euler (0, 40, 0) * Vector3.forward, Head.forward);
		Near (Vector3.up, Rig.rotation * Vector3.up);
	}

	[Fact]
	public void WalksAlongTheViewAndRunsThreeTimesAsFar () {
		// Each case is one input frame and one empty frame; walking moves 0.072 along the view,
		// running three times that, and diagonal input still 0.072 in all, along the 45-degree
		// direction.
		Near (Head.forward * 0.072f, Moved ("kMoveVertical=1", ""));
		Load ();
		Near (Head.forward * 0.216f, Moved ("kRun kMoveVertical=1", ""));
		Load ();
		Near (Head.TransformDirection (new Vector3 (0.7071f, 0, 0.7071f)) * 0.072f, Moved ("kMoveHorizontal=1 kMoveVertical=1", ""));
	}

	[Fact]
	public void TurnsAboutTheCameraAndRises () {
		// After recentring the head sits 0.5 to the side of the rig, so one turn frame must move
		// the rig to keep the head in place while adding 0.6 degrees to the yaw of 40.
		Play ("Head=0,0,0 kOrientation", "Head=0.5,0,0");
		Vector3 at = Head.position, rig = Rig.position;
		Play ("kLookHorizontal=1");
		Near (at, Head.position);
		Assert.True (Vector3.Distance (rig, Rig.position) > 0.005f);
		Near (Quaternion.Euler (0, 40.6f, 0) * Vector3.forward, Head.forward);
		Near (new Vector3 (0, 0.0432f, 0), Moved ("kLookVertical=1", ""));
	}

	static Vector3 Flown (string hand, string trigger) {
		Load ();
		Play (hand);
		return Moved (trigger, trigger, trigger);
	}

	[Fact]
	public void FliesAlongTheHandOnATriggerAndBrakesOnRelease () {
		Vector3 flown = Flown ("RightHand=0,0,0,-30,90,0", "RightTrigger=1");
		Near (ViveController.Instance.Right.forward, flown / flown.magnitude);
		Play ("");
		Vector3 a = Moved (""), b = Moved ("");
		// After release each frame's move is 0.9 of the previous one, so the rig brakes instead of
		// stopping.
		Assert.Equal (0.9f, b.magnitude / a.magnitude, 3);
	}

	[Fact]
	public void FullPullFliesThreeTimesMovementSpeedAndEitherHandFlies () {
		float partial = Flown ("RightHand=0,0,0", "RightTrigger=0.5").magnitude;
		Assert.Equal (6, Flown ("RightHand=0,0,0", "RightTrigger=1").magnitude / partial, 1);
		Vector3 left = Flown ("LeftHand=0,0,0,0,-90,0", "LeftTrigger=1");
		Near (ViveController.Instance.Left.forward, left / left.magnitude);
	}

	[Fact]
	public void ShrinksTheNearestModelAndRestoresIt () {
		Transform house = Example.house;
		// The house is nearest the start (about 20.66 away, the tower about 61.6); scale is 0.75
		// times its size diagonal of about 20.88, so about 15.66.
		float shadows = QualitySettings.shadowDistance, scale = 0.75f * new Vector3 (12, 6, 16).magnitude;
		Play ("kZoom");
		Near (new Vector3 (1, 1, 1) / scale, house.localScale);
		// The shrunk house sits half a unit before the head, lowered by its scaled centre height
		// 3, and shadows shrink by the same factor.
		Near (Head.position + Head.forward * 0.5f - new Vector3 (0, 3 / scale, 0), house.position);
		Assert.Equal (shadows / scale, QualitySettings.shadowDistance, 3);
		Near (new Vector3 (1, 1, 1), Example.tower.localScale);
		Play ("kMoveVertical=1 kLookHorizontal=1", "kZoom");
		Near (new Vector3 (0, 3, 0), house.position);
		Near (Vector3.up, house.rotation * Vector3.up);
		Near (new Vector3 (1, 1, 1), house.localScale);
		Assert.Equal (shadows, QualitySettings.shadowDistance, 3);
	}

	[Fact]
	public void EachToggleSwitchesMiniatureMode () {
		PlayerController player = ViveController.Instance.GetComponent<PlayerController> ();
		foreach (string toggle in new[] { "kZoom", "Mouse0", "Mouse1", "Mouse2", "LeftApplicationMenu", "RightApplicationMenu" }) {
			bool was = player.isActualSize;
			Play (toggle);
			Assert.NotEqual (was, player.isActualSize);
		}
		// Six toggles leave the state as it began; with Instance cleared, two kZoom presses must
		// still switch there and back.
		ViveController.Instance = null;
		Play ("kZoom", "", "kZoom");
		Assert.True (player.isActualSize);
	}

	[Fact]
	public void MovesTheMiniatureAndHoldsItOnAHand () {
		Transform house = Example.house, right = ViveController.Instance.Right;
		Play ("kZoom");
		Vector3 at = house.position;
		Play ("kMoveVertical=1");
		// In miniature, moving forward slides the model 0.02 toward the viewer, and turning tilts
		// it 0.6 degrees about the z axis.
		Near (at - Head.forward * 0.02f, house.position);
		Play ("kLookHorizontal=1");
		Near (Quaternion.Euler (0, 0, -0.6f) * Vector3.up, house.rotation * Vector3.up);
		Play ("RightHand=1,0,0 RightTrigger=1");
		// A held trigger parents the model to that hand, which keeps its offset as the hand moves;
		// after a release it passes to the left hand, then back to Models when no trigger is held.
		Assert.Same (right, house.parent);
		Vector3 offset = house.position - right.position;
		Play ("RightHand=2,0,0 RightTrigger=1");
		Near (right.position + offset, house.position);
		Play ("", "LeftTrigger=1");
		Assert.Same (ViveController.Instance.Left, house.parent);
		Play ("");
		Assert.Same (Example.models, house.parent);
	}

	static int Width (string png) {
		// A PNG's width is the big-endian int at byte 16: 8 signature bytes, then the IHDR chunk's
		// length and type.
		return BinaryPrimitives.ReadInt32BigEndian (File.ReadAllBytes (png).AsSpan (16));
	}

	[Fact]
	public void WritesTheNextFreeScreenshotTwiceAsWideInVR () {
		Application.dataPath = Path.Combine (Directory.CreateTempSubdirectory ().FullName, "Data");
		string shot = Application.dataPath + "\\..\\Screenshot 00";
		VRDevice.isPresent = false;
		// The second shot takes the next free number and is twice as wide once a head is tracked.
		Play ("P", "", "");
		Assert.Equal (640, Width (shot + "1.png"));
		Play ("Head=0,0,0 P", "", "");
		Assert.Equal (1280, Width (shot + "2.png"));
	}

	[Fact]
	public void RecentresTracking () {
		Play ("Head=0.5,0,0.3", "kOrientation", "");
		Near (Vector3.zero, Head.localPosition);
	}

	[Fact]
	public void ResetsToTheStartPosition () {
		Transform rig = Rig;
		Play ("kMoveVertical=1", "", "kReset", "");
		// Reset destroys the old rig, and the new one again puts the head on the start position.
		Assert.False (rig);
		Near (Example.start.position, Head.position);
	}

	[Fact]
	public void Quits () {
		PlayerLoop.quit = false;
		Play ("Quit");
		Assert.True (PlayerLoop.quit);
	}

	[Fact]
	public void PlacesTheHandsAndMarksTriggerAndMenuFrames () {
		ViveController vive = ViveController.Instance;
		Play ("Head=0,0,0 kOrientation", "LeftHand=1,2,3,0,90,0 LeftTrigger=0.5");
		Near (new Vector3 (1, 2, 3), vive.Left.localPosition);
		Near (new Vector3 (1, 0, 0), vive.Left.localRotation * Vector3.forward);
		Assert.True (vive.LeftTriggerDown);
		Assert.Equal (0.5f, vive.LeftTriggerAxis.x);
		Play ("LeftTrigger=1");
		Assert.False (vive.LeftTriggerDown || vive.LeftTriggerUp);
		Play ("RightApplicationMenu");
		// A frame without LeftTrigger reads a pull of 0, which marks release.
		Assert.True (vive.LeftTriggerUp && vive.RightApplicationMenuDown);
	}
}
