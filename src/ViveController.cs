/*
 * Copies the tracked hand poses onto the Left and Right children each frame and turns the trigger
 * and menu inputs into per-frame flags, which other scripts read through the Instance that Awake
 * sets.
 */
using UnityEngine;
using UnityEngine.VR;

public class ViveController : MonoBehaviour {

	public static ViveController Instance;

	//Hands, children of the rig beside the camera
	public Transform Left;
	public Transform Right;

	//Triggers: x is the pull from 0 to 1
	public Vector2 LeftTriggerAxis;
	public Vector2 RightTriggerAxis;
	public bool LeftTriggerDown;
	public bool LeftTriggerUp;
	public bool RightTriggerDown;
	public bool RightTriggerUp;

	public bool LeftApplicationMenuDown;
	public bool RightApplicationMenuDown;

	void Awake () {

		Instance = this;
	}

	void Update () {

		Left.localPosition = InputTracking.GetLocalPosition (VRNode.LeftHand);
		Left.localRotation = InputTracking.GetLocalRotation (VRNode.LeftHand);
		Right.localPosition = InputTracking.GetLocalPosition (VRNode.RightHand);
		Right.localRotation = InputTracking.GetLocalRotation (VRNode.RightHand);

		float left = Input.GetAxis ("LeftTrigger");
		float right = Input.GetAxis ("RightTrigger");
		// Each edge flag compares the new pull with last frame's x, so these lines must run before
		// x is overwritten: 0 then 0.5 sets Down, 0.5 then 1 sets neither, 1 then 0 sets Up.
		LeftTriggerDown = LeftTriggerAxis.x == 0 && left > 0;
		LeftTriggerUp = LeftTriggerAxis.x > 0 && left == 0;
		RightTriggerDown = RightTriggerAxis.x == 0 && right > 0;
		RightTriggerUp = RightTriggerAxis.x > 0 && right == 0;
		LeftTriggerAxis.x = left;
		RightTriggerAxis.x = right;

		LeftApplicationMenuDown = Input.GetButtonDown ("LeftApplicationMenu");
		RightApplicationMenuDown = Input.GetButtonDown ("RightApplicationMenu");
	}
}
