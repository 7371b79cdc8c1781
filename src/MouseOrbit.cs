/*
 * A third-person orbit camera that, each LateUpdate, turns stick or mouse input into pitch (x) and
 * yaw (y). It places itself behind the target at the set distance, pulls in in front of obstacles
 * found by three line casts, and eases its field of view. ReceiveInput stores the input and zeroes
 * it while the camera is not controllable or the game is paused. When a controller is set, it adds
 * lift while airborne or swimming, a speed-driven sway, and a fixed shoulder offset while
 * fighting. While returningFactor is below 1, position and rotation glide back slowly. Quake feeds
 * a static shake amplitude shared by every instance.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MouseOrbit : MonoBehaviour
{
	public Transform target;
	public ThirdPersonController controller;
	public float distance = 1.0f;
	public Vector3 offset = Vector3.zero;
	public Vector3 fightingOffset = new Vector3(0.4f, 0f, -0.1f);
	[HideInInspector]
	public Quaternion rotation;
	bool wasControllable = false;
	bool bloomEnabled = true;

	public bool firstView;
	Vector3 lastPosition;
	Quaternion lastRotation;

	[HeaderAttribute("Parameters")]
	public bool isControllable = true;
	[HideInInspector]
	public float xSpeed;
	[HideInInspector]
	public float ySpeed;
	[HideInInspector]
	public float returningFactor = 1.0f;
	float cameraCollisionTime = 1.0f;
	Vector2 input = new Vector2();
	float x;
	float y;
    private Camera cam;

	Vector3 localPos;
	Transform startTarget;
	float swimmingHeight;
	bool wasUsingHDev;

	void Awake()
	{
		// Unparenting makes the camera move only in world space, so a parent's motion no longer
		// carries it.
		transform.parent = null;
		// Saved sensitivities default to 250 and 120 degrees per second at full input.
		xSpeed = PlayerPrefs.GetFloat("MouseSpeedX", 250);
		ySpeed = PlayerPrefs.GetFloat("MouseSpeedY", 120);
		// Seeding pitch and yaw from the starting orientation stops the first LateUpdate from
		// snapping the view.
		RecalculateXY(transform.eulerAngles);
		cam = GetComponent<Camera>();
		if (target != null)
		{
			localPos = transform.position - target.position;
		}
		wasControllable = isControllable;
		if (target != null)
		{
			startTarget = target;
		}
		// quakeAmount is static, so waking any camera also clears shake that was requested
		// earlier.
		quakeAmount = 0f;
	}

	public void ReceiveInput(Vector2 i)
	{
		if (isControllable && !PauseMenu.paused)
		{
			input = i;
		}
		else
		{
			input = Vector2.zero;
		}
	}

	void LateUpdate()
	{
		if (target == null || PauseMenu.paused)
		{
			return;
		}

		// Vertical input is negated, so a positive input.y lowers x and tilts the view up; pitch
		// is then held to -30..60.
		x += ySpeed * -1f * input.y * Time.unscaledDeltaTime;
		if (x < -30)
		{
			x = -30;
		}
		else if (x > 60)
		{
			x = 60;
		}
		y += xSpeed * input.x * Time.unscaledDeltaTime;
		// Smoothing at rate 24 gives t of about 0.4 per frame at 60 fps.
		rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(x, y, 0), Time.unscaledDeltaTime * 24);

		if (returningFactor < 1)
		{
			// The rate uses returningFactor cubed, so 0.6 gives 0.216 × 32 ≈ 6.9 per second, much
			// slower than normal tracking.
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(x, y, 0), Time.unscaledDeltaTime * 32 * returningFactor * returningFactor * returningFactor);
		}
		else
		{
			transform.rotation = rotation;
		}

		// This grows by 3 per second after the last obstruction and feeds delta, so the position
		// eases faster the longer the view stays clear.
		cameraCollisionTime += Time.unscaledDeltaTime * 3f;

		Vector3 position;

		float groundedDistanceFactor = 0f;
		float movementSpeed = 0f;

		if (controller != null)
		{
			if (controller.groundedY < controller.transform.position.y)
			{
				if (controller.entity != null && !controller.entity.swimming)
				{
					// The factor is negative when airborne, so the camera sinks by half the height
					// above ground; 1 m up lowers it 0.5 m.
					groundedDistanceFactor = (controller.groundedY - controller.transform.position.y) / 2f;
				}
			}
			movementSpeed = controller.moveSpeed;
			if (controller.entity != null && controller.entity.swimming)
			{
				swimmingHeight = Mathf.Lerp(swimmingHeight, 0.2f, Time.deltaTime * 3f);

				// A negative speed flips the sway, runs the bob phase backwards and subtracts from
				// delta, which slows position smoothing while swimming.
				movementSpeed *= -1f;
			}
			else
			{
				swimmingHeight = Mathf.Lerp(swimmingHeight, 0f, Time.deltaTime * 3f);
			}
		}

		if (wasUsingHDev)
		{
			returningFactor = 0.6f;
		}

		// The bob phase advances 4 radians per second per unit of speed, capped at 8 per second
		// from speed 2 upward.
		if (movementSpeed >= 2f)
		{
			oscill += Time.deltaTime * 8f;
		}
		else
		{
			oscill += Time.deltaTime * 4f * movementSpeed;
		}

		// Sway is cos(oscill) sideways and cos(2·oscill) vertically, scaled by 0.015 × speed, so
		// at speed 2 it reaches 0.03 m.
		position = target.position + transform.TransformDirection(offset) + new Vector3(0f, groundedDistanceFactor + swimmingHeight, 0f) + ((rotation) * new Vector3(Mathf.Cos(oscill) * movementSpeed * 0.015f, Mathf.Cos(oscill * 2f) * movementSpeed * 0.015f, (distance * -1)));
		float delta = 1f + cameraCollisionTime;

		if (controller != null)
		{
			delta += movementSpeed;
			if (controller.entity != null && controller.entity.fighting)
			{
				// While fighting, a fixed smoothing rate and the shoulder offset replace the bob,
				// lift and speed effects.
				delta = 1f;
				position = target.position + transform.TransformDirection(fightingOffset) + ((rotation) * new Vector3(0f, 0f, (distance * -1)));
			}
		}

		// nPos points 0.14 m from the camera back toward the target; nPosR swaps its x and z to
		// probe to either side.
		Vector3 nPos = Quaternion.LookRotation(position - target.position) * new Vector3(0f, 0f, -0.14f);
		Vector3 nPosR = new Vector3(nPos.z, nPos.y, nPos.x);

		RaycastHit hit;
		int layerMask = -328193;
		// Short-circuiting keeps the first cast that hits, trying the centre probe first and then
		// the two side probes.
		if (Physics.Linecast(target.position, position + nPos, out hit, layerMask) || Physics.Linecast(target.position, position + nPosR, out hit, layerMask) || Physics.Linecast(target.position, position - nPosR, out hit, layerMask))
		{
			// The camera is placed 0.14 m from the hit toward the target so it does not clip the
			// surface.
			position = hit.point + nPos;
			cameraCollisionTime = 0f;
		}

		// The offset from the target is eased at 6 × delta per second; for example, delta 1 at 60
		// fps gives t 0.1.
		localPos = Vector3.Lerp(transform.position - target.position, position - target.position, Time.unscaledDeltaTime * 6f * delta);
		if (returningFactor < 1)
		{
			transform.position = Vector3.Slerp(transform.position, position, Time.unscaledDeltaTime * 32 * returningFactor * returningFactor * returningFactor);

			// At 0.6 this adds (0.4 × 3 + 0.1) / 3 ≈ 0.43 per second; once it reaches 1, the
			// direct placement branch takes over.
			returningFactor += ((1f - returningFactor) * 3f + 0.1f) / 3f * Time.unscaledDeltaTime;
		}
		else
		{
			transform.position = localPos + target.position;
		}

		if (quakeAmount > 0f)
		{
			// Shake decays by one unit per second of scaled time, so Quake(0.5) shrinks to nothing
			// over half a second.
			quakeAmount -= Time.deltaTime;
		}
		else if (quakeAmount < 0f)
		{
			quakeAmount = 0f;
		}

		transform.position += QuakeVector();

		if (controller != null)
		{
			// FOV is 60, plus 5 per unit of speed above 2, plus 12 when returningFactor exceeds
			// 0.9; speed 4 at the default factor gives 82.
			float newFov = 60f;
			if (controller.moveSpeed > 2f)
			{
				newFov += (controller.moveSpeed - 2f) * 5f;
			}
			if (returningFactor > 0.9f)
			{
				newFov += 12f;
			}
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, newFov, Time.unscaledDeltaTime * 5f);
		}

		if ((isControllable == true && Application.isFocused) && !PauseMenu.paused)
		{
			Cursor.lockState = CursorLockMode.Locked;
		}
		else
		{
			Cursor.lockState = CursorLockMode.None;
		}
		wasControllable = isControllable;
	}

	public void ForceRotation()
	{
		// Snaps to the stored pitch and yaw without smoothing.
		rotation = Quaternion.Euler(x, y, 0f);
		transform.rotation = rotation;
	}

	public void ForceRotation(Quaternion nr)
	{
		// Roll is dropped, and x and y are re-derived so the next LateUpdate does not swing back
		// to the old angles.
		rotation = Quaternion.Euler(nr.eulerAngles.x, nr.eulerAngles.y, 0f);
		transform.rotation = rotation;
		RecalculateXY(rotation.eulerAngles);
	}

	public void ForceRotation(float nx, float ny)
	{
		x = nx;
		y = ny;
		ForceRotation();
	}

	public Vector2 GetRotation()
	{
		return new Vector2(x, y);
	}

	public void OnDisable()
	{
		UpdateLastPosition();
	}

	public void OnEnable()
	{
		UpdateLastPosition();
	}

	public void UpdateLastPosition()
	{
		lastPosition = transform.position;
		lastRotation = transform.rotation;
	}

	public void RecalculateXY(Vector3 eulerAngles)
	{
		x = eulerAngles.x;
		// eulerAngles come back as 0..360; wrapping to -180..180 turns 350 into -10, so the
		// -30..60 pitch clamp works.
		while (x > 180f)
		{
			x -= 360f;
		}
		while (x < -180f)
		{
			x += 360f;
		}
		y = eulerAngles.y;
		while (y > 180f)
		{
			y -= 360f;
		}
		while (y < -180f)
		{
			y += 360f;
		}
	}

	public void RotateTowards(Vector3 pos)
	{
		if (target != null)
		{
			// With a target, the view aims from the shoulder point; each call moves only 9 ×
			// deltaTime of the way, so it must repeat every frame to converge.
			Quaternion targetRotation = Quaternion.LookRotation(pos - (target.position + transform.TransformDirection(fightingOffset)));
			rotation = Quaternion.Lerp(rotation, targetRotation, Time.unscaledDeltaTime * 9f);
			transform.rotation = rotation;
			RecalculateXY(rotation.eulerAngles);
		}
		else
		{
			Quaternion targetRotation = Quaternion.LookRotation(pos - transform.position);
			rotation = Quaternion.Lerp(rotation, targetRotation, Time.unscaledDeltaTime * 9f);
			transform.rotation = rotation;
			RecalculateXY(rotation.eulerAngles);
		}
	}

	public void UpdateCharacter()
	{

	}

	public void UpdateCameraSensitivity(float sx, float sy)
	{
		xSpeed = sx;
		ySpeed = sy;
	}

    static float quakeAmount = 0f;
    float oscill = 0f;

    public static void Quake(float amount)
	{
		// Keeps the stronger shake, so a weaker request never cuts a larger one short.
		if (amount > quakeAmount)
		{
			quakeAmount = amount;
		}
	}

	public static void StopQuake()
	{
		quakeAmount = 0f;
	}

	public static Vector3 QuakeVector()
	{
		// Random offset within a sphere of radius quakeAmount; it is zero once the amount reaches
		// 0.
		return Random.insideUnitSphere * quakeAmount;
	}
}
