/*
 * An interaction trigger on an NPC. When its event starts, it freezes the player's movement and
 * turns the NPC and the player to face each other; when the event ends, it undoes both. Reset
 * fills in inspector defaults for a talk prompt.
 */
using UnityEngine;

[AddComponentMenu("MGUB Event Editor/NPC Event")]
[RequireComponent(typeof(Entity))]
public class NPCEvent : InteractiveTrigger
{
	Entity NPCEntity;

	void Awake()
	{
		NPCEntity = GetComponent<Entity>();
	}

	void Reset()
	{
		// Inspector defaults: a looping "Talk" interaction with a 2 m range, raised 0.5 m, over a
		// 180-degree view.
		interactionName = "Talk";
		automaticMovementDeactivation = true;
		activationDistance = 2f;
		activationOffset = new Vector3(0f, 0.5f, 0f);
		angularView = 180.0f;
		looping = true;
	}

	public override void OnEventStart()
	{
		base.OnEventStart();
		if (automaticMovementDeactivation && ThirdPersonController.main != null)
		{
			// Movement is disabled before the heads turn, so the player cannot walk away mid-turn.
			new SceneEvent.Action(this){type = SceneEvent.Action.types.enable_movement, boolValue1 = false}.Execute();
			new SceneEvent.Action(this){type = SceneEvent.Action.types.look_at_character, entity1 = NPCEntity}.Execute();
			// The player's entity is pointed at the NPC's head transform.
			new SceneEvent.Action(this){type = SceneEvent.Action.types.look_at, entity1 = ThirdPersonController.main.entity, transform1 = NPCEntity.head}.Execute();
		}
	}

	public override void OnEventEnd()
	{
		base.OnEventEnd();
		// The same guard as at start, so restoring pairs with the earlier freeze.
		if (automaticMovementDeactivation && ThirdPersonController.main != null)
		{
			new SceneEvent.Action(this){type = SceneEvent.Action.types.enable_movement, boolValue1 = true}.Execute();
			new SceneEvent.Action(this){type = SceneEvent.Action.types.stop_looking, entity1 = NPCEntity}.Execute();
			new SceneEvent.Action(this){type = SceneEvent.Action.types.stop_looking, entity1 = ThirdPersonController.main.entity}.Execute();
		}
	}

	public Entity GetEntity()
	{
		return NPCEntity;
	}
}
