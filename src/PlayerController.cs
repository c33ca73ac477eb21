/*
 * Moves a player rig by applying forces to its Rigidbody, from keyboard or joystick axes or from
 * ViveController trigger pulls. It also toggles a miniature mode that shrinks the model nearest
 * the camera and places it in front of the viewer, and it handles screenshots, recentering, scene
 * reload and quit. Awake prefixes the input names, Start places the rig at the start transform,
 * FixedUpdate applies trigger-driven force and Update handles axis input and the mode toggle.
 * Entering miniature mode stores the model's pose and ScaleChange in fields, and leaving it reads
 * them back, so the two branches must stay paired.
 */
using UnityEngine;
using UnityEngine.VR;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Collections;

public class PlayerController : MonoBehaviour {

	//Zooming
	float movementRate = 0.0f;
	Vector3 originalPos;
	Quaternion originalRot;
	Transform selectedModel;
	/// <summary>
	/// Recomputed each time miniature mode is entered, before it is ever read, so this initial
	/// value is replaced before any scale change uses it.
	/// </summary>
	float ScaleChange=16.0f;
	/// <summary>
	/// True means walking at full scale; false means the model in selectedModel is shrunk and can
	/// be moved.
	/// </summary>
	public bool isActualSize = true;

	//Movement
	float walkSpeed = 2.0f;
	float runMultiplier = 3.0f;
	float currentMultiplier = 1.0f;
	float inputX;
	float inputY;

	//---------------------------------------------------------------- Input strings ---
	internal string InputController;
	/// <summary>
	/// Input Manager names; SetControllerType prepends a controller code to each, e.g. "k" + "Zoom"
	/// gives "kZoom".
	/// </summary>
	internal string InputZoom="Zoom";
	internal string InputNext="Next";
	internal string InputPrevious="Previous";
	internal string InputAction="Action";
	internal string InputMoveHorizontal="MoveHorizontal";
	internal string InputMoveVertical="MoveVertical";
	internal string InputReset="Reset";
	internal string InputOrientation="Orientation";
	internal string InputRun="Run";
	internal string InputLookVertical="LookVertical";
	internal string InputLookHorizontal="LookHorizontal";
	internal string InputTimeForward="TimeForward";
	internal string InputTimeBackward="TimeBackward";

	Rigidbody _rigidbody;

	[SerializeField] private Transform models;
	[SerializeField] private Transform startPosition;
	[SerializeField] private float movementSpeed=0.5f;

	//------------------------------------------------------------------- Set up ------



	void Awake () {

		// Recenter the VR face tracking.
		InputTracking.Recenter ();

		_rigidbody = GetComponent<Rigidbody> ();

		// Runs in Awake so the prefixed names exist before the first Update reads any axis.
		SetControllerType("k"); //Default to Keyboard controller for movement

	}
	
	void Start () {

		MovePlayer(startPosition);
	}

	//------------------------------------------------------------------- Main --------
	
	internal void FixedUpdate () {

		// Trigger movement runs only when a ViveController instance exists and the rig is at full
		// scale. Both triggers may add force in the same step.
		if(ViveController.Instance && isActualSize)
		{
			//ViveController Movement
			if(ViveController.Instance.LeftTriggerAxis.x>0)
			{
				movementRate = ViveController.Instance.LeftTriggerAxis.x;
				// A fully pulled trigger triples speed: 1.0 * 0.5 * 3 = 1.5, while a 0.8 pull
				// gives 0.8 * 0.5 = 0.4.
				if(movementRate==1.0f)
					movementRate*=movementSpeed*3;
				else
					movementRate*=movementSpeed;
					
				// Low drag while a trigger is held lets the rig accelerate. With fixed steps of
				// 0.02, a full pull adds forward * 100 * 1.5 * 0.02 = 3 per step.
				_rigidbody.drag = 0.5f;
					
				_rigidbody.AddForce(ViveController.Instance.Left.forward*100*movementRate*Time.deltaTime);
			}
			if(ViveController.Instance.RightTriggerAxis.x>0)
			{
				movementRate = ViveController.Instance.RightTriggerAxis.x;
				if(movementRate==1.0f)
					movementRate*=movementSpeed*3;
				else
					movementRate*=movementSpeed;
					
				_rigidbody.drag = 0.5f;
					
				_rigidbody.AddForce(ViveController.Instance.Right.forward*100*movementRate*Time.deltaTime);
			}
			
			// With both triggers released, drag rises to 5 so the rig slows to a stop.
			if(ViveController.Instance.RightTriggerAxis.x==0 && ViveController.Instance.LeftTriggerAxis.x==0)
			{
				_rigidbody.drag = 5.0f;
			}
		}

	}
	
	void Update () {

		//Take a screenshot
		if (Input.GetKeyDown (KeyCode.P)) {
			StartCoroutine (TakeScreenshot ());
		}

		inputX = Input.GetAxis(InputMoveHorizontal);
		inputY = Input.GetAxis(InputMoveVertical);

		if(isActualSize)
		{
			// Normal player movement
			float mmod = (inputX!=0 && inputY!=0)?.7071f:1.0f;

			if(Input.GetAxis(InputRun)!=0)
				mmod*=runMultiplier;


			// With the default values this is 2 * 1 * 100 = 200. FixedUpdate also writes this
			// field, but this line resets it every frame before it is used here.
			movementRate = (walkSpeed*currentMultiplier)*100;

			if(inputX!=0.0f || inputY!=0.0f)
			{
				Vector3 direction = new Vector3(inputX*mmod, 0,inputY*mmod);

				// The direction is turned into camera space, so forward follows the gaze. The
				// deltaTime/fixedDeltaTime factor scales the force by the frame's share of a
				// physics step, e.g. 200 * 0.0167 / 0.02 ≈ 167 at 60 fps.
				_rigidbody.AddForce(Camera.main.transform.TransformDirection(direction)*(movementRate*Time.deltaTime/Time.fixedDeltaTime));

			}

			//Rotating with joystick
			transform.RotateAround (Camera.main.transform.position, Vector3.up, (Input.GetAxis(InputLookHorizontal) * Time.deltaTime * (30f)));		

			//Looking up and down with joystick
			Vector3 dir = Vector3.up*Input.GetAxis(InputLookVertical)*Time.deltaTime*(30f)*(movementRate);
			// The look-vertical axis lifts or lowers the rig instead of pitching the view, with a
			// force of axis * deltaTime * 30 * movementRate.
			_rigidbody.AddForce(Camera.main.transform.TransformDirection(dir));	
				
		}
		else
		{
			//If the user is holding a miniature in miniature mode
			//Move it with the joystick
			selectedModel.position+=Camera.main.transform.TransformDirection(new Vector3(-inputX * Time.deltaTime, -(Input.GetAxis(InputLookVertical) * Time.deltaTime * 0.2f),-inputY * Time.deltaTime));
				
			//Rotate the model about the root with the joystick
			selectedModel.Rotate(0f, 0f,-Input.GetAxis(InputLookHorizontal) * Time.deltaTime * 30f);

			// Pressing a trigger parents the model to that controller so it follows the hand.
			// Releasing either trigger returns it under models.
			if(ViveController.Instance && ViveController.Instance.RightTriggerDown)
				selectedModel.parent = ViveController.Instance.Right;
			if(ViveController.Instance && ViveController.Instance.LeftTriggerDown)
				selectedModel.parent = ViveController.Instance.Left;
			if(ViveController.Instance && (ViveController.Instance.RightTriggerUp || ViveController.Instance.LeftTriggerUp))
			{	
				if(models!=null)
					selectedModel.parent = models;
			}


		}

		//Toggle between miniature mode and 1:1 mode
		if(models!=null)
		{
			// Any of these inputs flips the mode: an application-menu press, the zoom button or
			// any mouse button.
			if((ViveController.Instance && (ViveController.Instance.LeftApplicationMenuDown||ViveController.Instance.RightApplicationMenuDown))
		    	||Input.GetButtonDown (InputZoom)||Input.GetMouseButtonDown(0)||Input.GetMouseButtonDown(1)||Input.GetMouseButtonDown(2))
			{
				isActualSize = !isActualSize;
					
				if(isActualSize)
				{
					// Restores the pose saved on entry and undoes the shrink with the same
					// ScaleChange.
					selectedModel.position = originalPos;
					selectedModel.rotation = originalRot;
					selectedModel.localScale*=ScaleChange;
			   		selectedModel=null;
					QualitySettings.shadowDistance *= ScaleChange;
				}
				else
				{
					Vector3 cameraPosition = Camera.main.transform.position;
					// Starts from the first child, so models needs at least one child, then keeps
					// whichever child is closest to the camera.
					selectedModel = models.GetChild(0);
							
					foreach(Transform model in models)
					{
					        if(Vector3.Distance(model.position, cameraPosition) < Vector3.Distance(selectedModel.position, cameraPosition))
					            selectedModel = model;						
					}

					float maxDis = 0.0f;
					float currentSize = 0.0f;
					MeshRenderer[] rs = selectedModel.GetComponentsInChildren<MeshRenderer>();
					foreach(MeshRenderer r in rs)
					{
						currentSize = r.bounds.size.magnitude;
						if(currentSize>=maxDis)
						{
							maxDis=currentSize;
						}
					}

					// The scale factor is three quarters of the largest renderer's bounds
					// diagonal. For example, a largest diagonal of 40 gives 30, so the model
					// shrinks to 1/30 and its diagonal becomes about 1.33.
					ScaleChange = maxDis*0.75f;
					originalPos = selectedModel.position;
					originalRot = selectedModel.rotation;
					selectedModel.localScale/=ScaleChange;

					// Measured again after shrinking, keeping the extents of the first renderer
					// with the largest diagonal.
					Vector3 maxExtent = Vector3.zero;
					maxDis = 0.0f;
					rs = selectedModel.GetComponentsInChildren<MeshRenderer>();
					foreach(MeshRenderer r in rs)
					{
						currentSize = r.bounds.size.magnitude;
						if(currentSize>maxDis)
						{
							maxDis=currentSize;
							maxExtent = r.bounds.extents;
						}

					}

					// Places the model half a unit in front of the camera, then lowers it by that
					// renderer's vertical half-size.
					selectedModel.position = Camera.main.transform.position+Camera.main.transform.forward*0.5f;
					selectedModel.localPosition-=new Vector3(0.0f,maxExtent.y,0.0f);
								
					QualitySettings.shadowDistance/=ScaleChange;
				}
			}
		}
		//-- End miniature mode code ---
		
		//Recenter
		if(Input.GetButtonDown(InputOrientation))
		{
			InputTracking.Recenter();
		}

		//Reset
		if(Input.GetButtonDown(InputReset))
		{
			// Reloads the first scene in the build, which discards all state.
			SceneManager.LoadScene(0);
		}

		//Quit
		if(Input.GetButtonDown("Quit")) 
			Application.Quit();


	}

	//-------------------------------------- Screenshot ----------------------
	private IEnumerator TakeScreenshot()
	{
		// Uses the first free name from "Screenshot 001.png" to "Screenshot 999.png" in the folder
		// above the data path. If all 999 exist, no screenshot is taken.
		string fileFormat = "Screenshot {0:000}.png";
		int resWidth = Camera.main.pixelWidth;
		if (VRDevice.isPresent) {
			// Doubles the capture width when a VR device is present.
			resWidth *= 2;
		}
		int resHeight = Camera.main.pixelHeight;

		// Find a file name the doesn't already exist
		for (int i = 1; i < 1000; i++) {
			string fileName = string.Format(fileFormat, i);
			if (!File.Exists(Application.dataPath + "\\..\\" + fileName)) {
				// Place the camera in the preview mode
				bool isShowing = VRSettings.showDeviceView;
				VRSettings.showDeviceView = true;
				RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
				Camera.main.targetTexture = rt;
				float originalFOV = Camera.main.fieldOfView;
				if (VRDevice.isPresent) {
					// The default field of view in WebGL VR does not match the rendered image size ratio and makes trees pop
					Camera.main.fieldOfView = 70;
				}

				// Waits one frame and then for the end of the next, so the device-view and
				// field-of-view changes take effect before capture.
				yield return null;
				yield return new WaitForEndOfFrame();

				// Grab the screenshot
				Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
				// Renders the camera into rt and copies it into the texture while rt is active.
				// Both targets are then cleared so normal rendering resumes.
				Camera.main.Render();
				RenderTexture.active = rt;
				screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
				Camera.main.targetTexture = null;
				RenderTexture.active = null;

				Destroy(rt);

				// Encode the screenshot into PNG and write to a png file.
				byte[] bytes = screenShot.EncodeToPNG();
				File.WriteAllBytes(Application.dataPath + "\\..\\" + fileName, bytes);

				// Clean up
				DestroyObject(screenShot);

				// Return back to the original state
				VRSettings.showDeviceView = isShowing;
				if (VRDevice.isPresent) {
					Camera.main.fieldOfView = originalFOV;
				}
				yield break;
			}
		}
	}

	//------------------------------------ Set Control Type - Including Inputs - END Adding ---------

	internal void SetControllerType(string controllerType){
		
		// Each call prepends to the current values, so every call adds another prefix.
		InputController = controllerType;
		InputZoom=InputController+InputZoom;
		InputAction=InputController+InputAction;
		InputNext=InputController+InputNext;
		InputPrevious=InputController+InputPrevious;
		InputTimeForward=InputController+InputTimeForward;
		InputTimeBackward=InputController+InputTimeBackward;
		InputMoveHorizontal=InputController+InputMoveHorizontal;
		InputMoveVertical=InputController+InputMoveVertical;
		InputReset=InputController+InputReset;
		InputOrientation=InputController+InputOrientation;
		InputRun=InputController+InputRun;
		InputLookVertical=InputController+InputLookVertical;
		InputLookHorizontal=InputController+InputLookHorizontal;

	}
	
	/// <summary>
	/// Moves the camera to the target's position and yaw while the player is temporarily parented
	/// under it. The original hierarchy is then restored with the camera as the player's child.
	/// </summary>
	internal void MovePlayer(Transform targetTransform) {
		
		Transform oldParent = transform.parent;
		GameObject tmp = new GameObject();
		Transform targetTransformCopy = tmp.transform;
		Transform camera = Camera.main.transform;
		
		targetTransformCopy.position = targetTransform.position;
		// Only yaw is copied, so the rig stays level even if the target is tilted.
		targetTransformCopy.rotation = Quaternion.Euler(0, targetTransform.rotation.eulerAngles.y, 0);
		targetTransformCopy.localScale = targetTransform.localScale;

		camera.SetParent (null);
		transform.SetParent (camera);
		
		// The temporary object sits at the scene root, so its parent is null and the local values
		// copied below equal its world pose.
		camera.SetParent(targetTransformCopy.parent);
		camera.localPosition = targetTransformCopy.localPosition;
		camera.localRotation = targetTransformCopy.localRotation;
		camera.localScale = targetTransformCopy.localScale;
		
 		// Removes any pitch or roll the player picked up from the camera.
 		transform.localRotation = Quaternion.Euler (0, transform.localRotation.eulerAngles.y, 0);
		
 		transform.SetParent (oldParent);
		
		camera.SetParent(transform);
 		Destroy(tmp);
	}
}
