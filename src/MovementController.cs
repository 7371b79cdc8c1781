/*
 * Shared helpers for AI movement subclasses: they choose a target from a list, remember where it
 * was last seen through line-of-sight casts, measure distance to it, wander, and set a crouch
 * flag. The fields target, targetController, lastTargetPosition, addVec, randNum and distance
 * persist between calls, so the helpers work together across frames. realAddVec is read here but
 * assigned by none of these methods.
 */
using UnityEngine;

public class MovementController : MonoBehaviour
{
	[HideInInspector]
	public Entity entity;

	public bool automaticCrouch = false;

	protected Transform target;
	protected MovementController targetController;
	protected Vector3 lastTargetPosition = new Vector3();
	protected float distance = 0f;
	public static int mask = -13825;
	protected Vector3 addVec = new Vector3();
	protected Vector3 realAddVec = new Vector3();
	protected float randNum = 0f;

    protected virtual void GenRandNum()
	{

	}

	protected void UpdateDistance()
	{
		if (target != null)
		{
			// Aims at the target shifted by half of realAddVec, or, while the entity has a look
			// target, 0.3 m ahead along this object's forward.
			var targetCenter = target.transform.position + realAddVec / 2f;

			if (entity != null && entity.lookingTarget != null)
			{
				targetCenter = target.transform.position + transform.forward * 0.3f;
			}

			// Flattening to this object's height makes the distance horizontal only.
			targetCenter = new Vector3(targetCenter.x, transform.position.y, targetCenter.z);
			distance = Vector3.Distance(targetCenter, transform.position);
			// Beyond 1 the distance is squared, so 2 m reads as 4; below 1 it stays linear, where
			// squaring would shrink it.
			if (distance > 1f)
			{
				distance *= distance;
			}
		}
	}

	protected void MoveTowardsPlayer(Transform[] targets, float widenessFactor)
	{
		// With an empty array, Random.Range(0, 0) returns 0; the length check below guards the
		// actual access.
		int newTarget = Random.Range(0, targets.Length);
		bool calm = !ScriptedScene.talking;
		if (GameInputManager.main != null)
		{
			calm = calm && GameInputManager.main.isControllable;
		}

		if (widenessFactor < 0.1)
		{
			widenessFactor = 0.1f;
		}
		// The offset chance is Random.value > 0.5 / w: w = 1 gives 50%, and any w ≤ 0.5 gives
		// none; the offset spans ±w in x and z.
		if ((Random.value > 0.5f / widenessFactor) && calm)
		{
			addVec = new Vector3((Random.value - 0.5f) * 2f, 0f, (Random.value - 0.5f) * 2f) * widenessFactor;
		}
		else
		{
			addVec = new Vector3(0f, 0f, 0f);
		}

		if (targets.Length > 0 && targets[0] != null)
		{
			if (calm)
			{
				randNum = Random.Range(0.5f, 2f);
				var targetController = targets[newTarget].GetComponent<MovementController>();
				var targetCenter = targets[newTarget].position + new Vector3(0f, 1f, 0f);
				if (targetController != null && targetController.entity != null)
				{
					targetCenter = targetController.entity.head.position;
				}
				// Switches only to a target whose head, or a point 1 m above it, is visible from
				// this entity's head.
				if (!Physics.Linecast(entity.head.position, targetCenter, mask))
				{
					this.target = targets[newTarget];
					this.targetController = this.target.GetComponent<MovementController>();
				}
			}
			else
			{
				// While not calm, the first entry is always chosen.
				this.target = targets[0];
				this.targetController = this.target.GetComponent<MovementController>();
			}
		}
	}

	protected void CheckPath()
	{
		if (target != null)
		{
			var targetCenter = target.position + new Vector3(0f, 1f, 0f);
			RaycastHit hit = new RaycastHit();

			if (targetController != null)
			{
				targetCenter = targetController.entity.head.position;
			}

			// Tries the offset point first and then the plain target; if neither is visible, the
			// previous position is kept as the last known one.
			if (entity.parameters.following && !Physics.Linecast(entity.head.position, (targetCenter + realAddVec), out hit, mask))
			{
				lastTargetPosition = target.position + realAddVec;
			}
			else if (entity.parameters.following && !Physics.Linecast(entity.head.position, targetCenter, out hit, mask))
			{
				lastTargetPosition = target.position;
			}
		}
	}

	protected void MoveRandomly()
	{
		// randNum lies in -1..1.
		randNum = ((Random.value - 0.5f) * 2f);
		if (!entity.fighting && entity.isAlive())
		{
			// Picks a point within a 10 m square centred on this object.
			lastTargetPosition = transform.position + new Vector3(Random.Range(-5f, 5f), 0f, Random.Range(-5f, 5f));
		}
		addVec = new Vector3(0f, 0f, 0f);
	}

	protected void AutomaticCrouch(Animator animator)
	{
		bool crouching = false;
		if (automaticCrouch)
		{
			if (entity == null || !entity.fighting)
			{
				// Any other collider within 0.33 m of a point 0.85 m up triggers crouching.
				foreach (Collider col in Physics.OverlapSphere((transform.position + new Vector3(0f, 0.85f, 0f)), 0.33f, mask, QueryTriggerInteraction.Ignore))
				{
					if (col.gameObject != this.gameObject)
					{
						crouching = true;
						break;
					}
				}
			}
		}

		// Written every call, so the flag clears once the space is free or automaticCrouch is off.
		animator.SetBool("Crouching", crouching);
	}
}
