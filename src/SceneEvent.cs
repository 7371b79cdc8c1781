/*
 * Runs a scripted sequence of actions, such as dialogues, camera and character moves, fades, music
 * and variable changes, once the event's start conditions hold. Update calls Run every frame. Run
 * tests the conditions, may jump to a random block, then calls Action.Execute on one action at a
 * time and moves on when that action's completed flag turns true. Instant actions therefore chain
 * within one frame, while timed ones run as coroutines on the event and flip the flag later.
 * Static fields hold state shared by all events: the one event that blocks others, the single
 * dialogue, camera and music coroutines, and the localization. Dialogue texts live in a per-scene,
 * per-language file whose line N holds the text for dialogue index N, and static helpers write
 * that file, read it back into the actions and renumber clashing indices.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; // For the list
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine.UI;

[AddComponentMenu("DALRETRA Event Editor/Scene Event")]
//This class is the one which implement actions such as appear a character, execute a dialogue, move character and so on. *1
public class SceneEvent : MonoBehaviour {

	//These lists contains all variables used on scene event such as actions list and conditions list.
	public List<SceneEvent.Action> actions = new List<SceneEvent.Action>(); 
	/// <summary>
	/// Every condition must pass in Run before the event starts, and an empty list lets it start as
	/// soon as CanRun allows. The list is not checked when another action starts the event through
	/// StartEvent.
	/// </summary>
	public List<SceneEvent.Condition> conditions = new List<SceneEvent.Condition>();

	//This class represent a condition which if it is true then scene event can be executed.
	[System.Serializable]
	public class Condition {

		//This structure define a type for a possible conditions.
		[System.Serializable]
		public enum types {
			/// <summary>
			/// Test has no case for item_present, fighting, turn_number_equals or
			/// battle_waiting_stage. These fall to its default and count as true before not is
			/// applied.
			/// </summary>
			no_condition = 0, variable_equal_n = 1, variable_greater_n = 2, variable_less_n = 3, item_present = 4, 
			character_active = 5, character_alive = 6, switch_on = 7, main_character_active = 8, hp_under_percentage = 9,
			credits_more_than = 10, fighting = 11, turn_number_equals = 12, battle_waiting_stage = 13
		}
		//The variable which represent type conditions to check.
		public SceneEvent.Condition.types type;

		//This variable if it's true then checking will return the opposite.
		public bool not;

		//Variables used for represent condition parameters:
		// intValue1: used for variable equal, variable greater and variable less
		// intValue2: used for the same thing
		public int intValue1, intValue2;

		/// <summary>
		/// The character_active, character_alive and hp_under_percentage checks cast this to
		/// Entity, so it must hold an Entity for those types.
		/// </summary>
		public Object entity1;

		public string stringValue1 = "";

		//This method check condition and return true if condition encountered. Else it return false.
		public bool Test () {
			bool retValue = false;

			GlobalVariables variables;
			if(GlobalVariables.main != null){
				variables = GlobalVariables.main;
			}else{
				// With no GlobalVariables the result is false even when not is set, because this
				// return comes before the inversion below.
				return false;
			}

			// The variable and switch cases use intValue1 as an index into the GlobalVariables
			// arrays, so it must be a valid index for them.
			switch (type) {
			case types.no_condition :
				retValue = true;
				break;
			case types.variable_equal_n :
				retValue = variables.variables[intValue1] == intValue2;
				break;
			case types.variable_greater_n :
				retValue = variables.variables[intValue1] > intValue2;
				break;
			case types.variable_less_n :
				retValue = variables.variables[intValue1] < intValue2;
				break;
			case types.character_active :
				Entity ent = (Entity)entity1;
				retValue = ent.enabled;
				break;
			case types.character_alive :
				Entity be = (Entity)entity1;
				retValue = be.parameters.currentHP > 0;
				break;
			case types.switch_on :
				retValue = variables.switches[intValue1];
				break;
			case types.main_character_active :
				// True while player input is enabled, which set_active_character, enable_movement
				// and the dialogue code toggle.
				retValue = GameInputManager.main.isControllable;
				break;
			case types.hp_under_percentage :
				Entity e = (Entity)entity1;
				// The threshold is a rounded percentage of maxHP. For example, maxHP 200 with
				// intValue1 25 gives RoundToInt(5000 / 100) = 50, so the check is true when
				// currentHP is below 50.
				retValue = e.parameters.currentHP < Mathf.RoundToInt(e.parameters.maxHP * ((float)intValue1) / 100);
				break;
			case types.credits_more_than :
				retValue = variables.credits > intValue1;
				break;
			default :
				retValue = true;
				break;
			}

			if (not) {
				retValue = !retValue;	
			}

			return retValue;
		}
	}

	//This class represent the action which can be executed on the scene event.
	[System.Serializable]
	public class Action {

		//A reference to a scene. This is not directly serialized , but the scene event is. This because events know their scene
		//so the scene event can be searched (for example when an event is renamed, it will be renamed also on all other events again it).
		public SceneEvent scene;

		//This structure define all possible action types. 
		[System.Serializable]
		public enum types {
			do_nothing = 0, dialogue = 1, look_at = 2, wait = 3, move_character = 4, start_music = 5, fade_music = 6, 
			start_sound = 7, move_camera = 8, fade_in = 9, fade_out = 10, condition_if = 11, active_object = 12, 
			label = 13, go_to_label = 14, change_scene = 15, set_variable = 16, add_to_variable = 17, set_active_character = 18, 
			set_active_characters = 19, animate = 20, rotate_character = 21, instantiate = 22, show_object = 23, add_item = 24, 
			remove_item = 25, add_cash = 26, show_decision = 27, teleport = 28, quake = 29, recover_healt = 30, 
			set_switch = 31, mission_dialogue = 32, enable_movement = 33, look_at_character = 34, stop_looking = 35, 
			restore_camera = 36, call_event = 37, stop_animation = 38, appear_letterboxing = 39, remove_letterboxing = 40,
			fade_to_color = 41, set_variable_to_random = 42, end_event = 43, set_place = 44, set_mission = 45,
			wait_for_action_button = 46, enable_component = 47, message_box = 48, reset_event = 49, set_hp = 50, 
			update_entity_list = 51, update_animator_variable = 52, set_mission_position = 53, change_ambient_light = 54,
			random_block_break = 55, enable_save = 56, enable_rigidbody = 57, call_autosave = 58, add_emotion = 59, 
			remove_emotion = 60, game_over = 61,
		}
		//The variable which contains the type of current action.
		public SceneEvent.Action.types type;

		//This variable inidcate if action execution has been completed (true) or if it's still executing current action (false).
		public bool completed = true;

		//Used for free temporary string value in the case a string is needed.
		public string tempString1 = "";
		/// <summary>
		/// For show_decision, tempString1 holds the question and tempString2 to tempString5 the
		/// choice texts. The dialogue file helpers pair these with intValue2 to intValue6, and
		/// intValue1 is the number of choices.
		/// </summary>
		public string tempString2 = "";
		public string tempString3 = "";
		public string tempString4 = "";
		public string tempString5 = "";

		//Here are all variables which are used by various actions:
		// intValue n: This variable contein an int parameter which depends of the action (I have not write all of them
		//				since it is simple to undertand where it's used :P).
		// floatValue n: the same of intValue n but this time it is a float.
		// boolValue n: the same of intValue n but this time it is a boolean.
		// stringValue n: the same of intValue n but this time it is a string parameter. I know that there is an other method
		//					to doing this: using the parameter's type as "dynamic", but it seems it is not available with
		//					unity (that's a bit shit).
		public int intValue1, intValue2, intValue3, intValue4, intValue5, intValue6;
		public float floatValue1, floatValue2, floatValue3;
		public bool boolValue1, boolValue2, boolValue3;
		/// <summary>
		/// color1 is the fade color for fade_in and fade_out, the start color for fade_to_color
		/// (which ends at color2) and the new ambient light for change_ambient_light.
		/// </summary>
		public Color color1 = Color.black, color2 = Color.black;
		public string stringValue1 = "";
		/// <summary>
		/// For show_decision these are handed to the choice selector, one per choice. add_emotion
		/// and remove_emotion use only emotion1.
		/// </summary>
		public Emotion.types emotion1, emotion2, emotion3, emotion4;

		/// <summary>
		/// show_decision starts event1 to event4 for choices 0 to 3. call_event and condition_if
		/// start event1, and reset_event clears event1's completed flag.
		/// </summary>
		public SceneEvent event1, event2, event3, event4;
		/// <summary>
		/// Usually an Entity. active_object expects a GameObject and enable_component a
		/// MonoBehaviour, and set_active_character checks for a ThirdPersonController before
		/// falling back to the Entity.
		/// </summary>
		public Object entity1;
		public List<SceneEvent.Condition> conditions = new List<SceneEvent.Condition>();
		/// <summary>
		/// When set, vector31 and quaternion1 are read in this transform's local space; when null
		/// they are world values. Sounds, teleports, moves, rotations, camera moves and mission
		/// positions all follow this rule.
		/// </summary>
		public Transform transform1;
		public Vector3 vector31;
		public Quaternion quaternion1;
		public AnimationClip animation1;
		public AudioClip audio1;

		public Texture2D texture1;

		public GlobalVariables.ObjectiveType objectiveType1;

		//Default action constructor which just need the scene event storage as argument.
		public Action (SceneEvent s) {
			scene = s;
		}

		//Clone constructor.
		public Action (SceneEvent s, SceneEvent.Action a) {
			// Copies the parameters into a new action bound to scene s. The conditions list is
			// new, but it holds the same Condition objects as the source, so editing one condition
			// changes both actions.
			scene = s;
			type = a.type;
			intValue1 = a.intValue1;
			intValue2 = a.intValue2;
			intValue3 = a.intValue3;
			intValue4 = a.intValue4;
			intValue5 = a.intValue5;
			intValue6 = a.intValue6;
			floatValue1 = a.floatValue1;
			floatValue2 = a.floatValue2;
			floatValue3 = a.floatValue3;
			boolValue1 = a.boolValue1;
			boolValue2 = a.boolValue2;
			boolValue3 = a.boolValue3;
			tempString1 = a.tempString1;
			tempString2 = a.tempString2;
			tempString3 = a.tempString3;
			tempString4 = a.tempString4;
			tempString5 = a.tempString5;
			stringValue1 = a.stringValue1;
			event1 = a.event1;
			event2 = a.event2;
			event3 = a.event3;
			event4 = a.event4;
			entity1 = a.entity1;
			transform1 = a.transform1;
			vector31 = a.vector31;
			quaternion1 = a.quaternion1;
			animation1 = a.animation1;
			audio1 = a.audio1;
			color1 = a.color1;
			color2 = a.color2;
			conditions = new List<SceneEvent.Condition>(a.conditions);
			texture1 = a.texture1;
			objectiveType1 = a.objectiveType1;
		}

		// **************************************************************************************************************//
		//The most important method, its location and executation is so much important.
		//Take a look to this method to understand how everything is done and how to add new type of actions.
		public void Execute () {

			// The flag is cleared first. Cases that finish at once set it back to true, while
			// cases that start a coroutine leave it false until the coroutine sets it, and Run
			// polls this flag to decide when to advance.
			completed = false;

			if (GlobalVariables.main != null) {
			} else {
				// Without GlobalVariables the action returns still incomplete, so Run does not
				// step past it while its flag stays false.
				return;
			}
			GlobalVariables variables = GlobalVariables.main;

			// ent stays null unless entity1 is an Entity. The character cases below use it without
			// a check, so those types need an Entity there.
			Entity ent = null;
			if (entity1 != null) {
				if (entity1 is Entity) {
					ent = (Entity)entity1;
				}
			}

			switch (type) {

			case types.mission_dialogue :
				{
					ScriptedScene.CheckForCanvas();
					// The text appears as a popup. When boolValue1 is set it also becomes the
					// current mission, stored untranslated, unlike set_mission.
					UIObjectsContainer.ShowPopup(tempString1, "New objective");
					if (boolValue1) {
						variables.mission = tempString1;
					}
					completed = true;
					return;
				}

			case types.dialogue : {
					// Only one dialogue coroutine exists across all events. A new dialogue stops
					// the previous one through the event that started it, because Unity stops a
					// coroutine only through the MonoBehaviour that runs it.
					if(SceneEvent.dialogueCoroutine != null){
						SceneEvent.dialogueCoroutineScene.StopCoroutine(SceneEvent.dialogueCoroutine);
					}
					SceneEvent.dialogueCoroutine = scene.StartCoroutine(scene.StandardDialogue(this));
					SceneEvent.dialogueCoroutineScene = scene;
					return;
			}

			case types.do_nothing :
				completed = true;
				return;

			case types.set_variable :
				variables.variables[intValue1] = intValue2;
				completed = true;
				return;

			case types.add_to_variable :
				variables.variables[intValue1] = variables.variables[intValue1] + intValue2;
				completed = true;
				return;

			case types.set_switch :
				variables.switches[intValue1] = boolValue1;
				completed = true;
				return;

			case types.wait :
				// The Wait coroutine keeps this action incomplete for floatValue1 seconds of
				// scaled time.
				scene.StartCoroutine(scene.Wait(this));
				return;

			case types.set_active_character :
			{
				// The player is toggled through the global input flag; any other entity has its
				// controller component enabled or disabled.
				if(entity1 is ThirdPersonController){
					GameInputManager.main.isControllable = boolValue1;
				}else{
					ent.controller.enabled = boolValue1;
				}
				completed = true;
				return;
			}

			case types.enable_movement :
				EnableMovement(boolValue1);
				completed = true;
				return;

			case types.look_at :
				ent.lookingTarget = transform1;

				// With boolValue1, the entity looks at the target's head instead of its root
				// whenever the target transform carries an Entity.
				if (boolValue1) {
					Entity ledEnt = transform1.GetComponent<Entity>();
					if (ledEnt != null) {
						ent.lookingTarget = ledEnt.head;
					}
				}

				completed = true;
				return;

			case types.look_at_character :
				if (ThirdPersonController.main != null) {
					ent.lookingTarget = ThirdPersonController.main.entity.head;
				}
				completed = true;
				return;

			case types.stop_looking :
				ent.lookingTarget = null;
				completed = true;
				return;

			case types.move_camera :
				// Camera moves follow the same single-coroutine rule as dialogues, so a new move
				// cancels one still in progress.
				if (SceneEvent.cameraMovement != null) {
					SceneEvent.cameraMovementScene.StopCoroutine (SceneEvent.cameraMovement);
				}
				SceneEvent.cameraMovement = scene.StartCoroutine (scene.MoveCamera (this));
				SceneEvent.cameraMovementScene = scene;
				return;

			case types.restore_camera :
				{
					// The static references are cleared as well, so a later move does not try to
					// stop a coroutine that is already gone.
					if (SceneEvent.cameraMovement != null) {
						SceneEvent.cameraMovementScene.StopCoroutine (SceneEvent.cameraMovement);
						SceneEvent.cameraMovement = null;
						SceneEvent.cameraMovementScene = null;
					}

					MouseOrbit mouse;
					Camera cam = Camera.main;
					mouse = cam.GetComponent<MouseOrbit> ();
					// boolValue2 first realigns the orbit angles to the player's current facing
					// before the orbit camera resumes.
					if (boolValue2) {
						if (ThirdPersonController.main != null) {
							mouse.RecalculateXY (ThirdPersonController.main.transform.eulerAngles);
						}
					}

					if (boolValue1) {
						mouse.returningFactor = 0f;
					} else {
						mouse.returningFactor = 1f;
						mouse.ForceRotation ();
					}
					mouse.enabled = true;

					// MoveCamera parents the camera to its anchor transform, so detaching it here
					// hands control back in world space.
					if (cam.transform.parent != null) {
						cam.transform.parent = null;
					}

					completed = true;
					return;
				}

			case types.show_decision : {
					scene.StartCoroutine(scene.ChoiceDialogue(this));
					return;
			}

			case types.move_character : {
					// A move already running on this entity is stopped first. Its animator gets
					// back the controller saved before the move and jumps, with no fade, to the
					// state remembered then, undoing any turn animation override.
					if(ent.scriptedMovement != null){
						((SceneEvent)ent.scriptedMovementScene).StopCoroutine(ent.scriptedMovement);
						Animator animator = ent.GetComponent<Animator>();
						if(animator != null && ent.originalRealtimeAnimator != null){
							animator.runtimeAnimatorController = ent.originalRealtimeAnimator;
							animator.CrossFadeInFixedTime(ent.currentState.fullPathHash,0);
						}
					}
					// The coroutine handle and the event running it are stored on the entity, so a
					// later move, a teleport or EnableMovement can stop it.
					ent.scriptedMovement = scene.StartCoroutine(scene.MoveCharacter(this));
					ent.scriptedMovementScene = scene;
					return;
			}

			case types.rotate_character:{
					scene.StartCoroutine(scene.RotateCharacter(this));
					return;
			}

			case types.animate :
				scene.StartCoroutine(scene.Animate(this));
				return;

			case types.appear_letterboxing :
				scene.StartCoroutine(scene.AppearLetterboxing(this));
				return;

			case types.remove_letterboxing :
				scene.StartCoroutine(scene.RemoveLetterboxing(this));
				return;

			case types.fade_in :
				scene.StartCoroutine(scene.FadeIn(this));
				return;

			case types.fade_out:
				scene.StartCoroutine(scene.FadeOut(this));
				return;

			case types.fade_to_color:
				scene.StartCoroutine(scene.FadeToColor(this));
				return;

			case types.stop_animation:
				scene.StartCoroutine(scene.StopAnimation(this));
				return;

			case types.call_event:{
					// This event is stopped before the target starts. StartEvent only sets
					// running, so the target resumes at its current action on its next Run without
					// testing its own conditions, and only if it is not completed.
					scene.StopEvent();
					if(this.event1 is SubEvent){
						((SubEvent)event1).parent = scene;
					}
					this.event1.StartEvent();
					completed = true;
					return;
			}
			case types.change_scene :
				// The next level name is stored globally, and the UI container's coroutine
				// performs the change. This action completes at once.
				variables.nextLevel = stringValue1;
				ScriptedScene.CheckForCanvas();
				UIObjectsContainer main = UIObjectsContainer.main;
				main.StartCoroutine(main.ChangeScene(this));
				completed = true;
				return;

			case types.set_variable_to_random:
				// Unity's integer Random.Range excludes the upper bound, so intValue2 = 1 and
				// intValue3 = 4 store 1, 2 or 3.
				variables.variables[intValue1] = Random.Range(intValue2, intValue3);
				completed = true;
				return;

			case types.end_event:
				// StopEvent resets the event to its first action and marks it completed unless
				// looping is set; OnEventEnd is then the hook for subclasses.
				scene.StopEvent();
				scene.OnEventEnd();
				completed = true;
				return;

			case types.condition_if:
				// All conditions must pass, and an empty list counts as all true. When any
				// condition fails, nothing happens and the event continues with the next action.
				bool allTrue = true;
				for (int i = 0; i < this.conditions.Count; i++) {
					if (!this.conditions[i].Test()) {
						allTrue = false;
						break;
					}
				}
				if(allTrue){
					// When true, either another event is started (this one stops, as in
					// call_event) or, with no event1, execution jumps to the label named by
					// stringValue1.
					if(this.event1 != null){
						scene.StopEvent();
						if(this.event1 is SubEvent){
							((SubEvent)event1).parent = scene;
						}
						this.event1.StartEvent();
					}else{
						// GoToLabel moves currentAction to the label and sets goingToLabel, which
						// tells Run to execute the action at that index next instead of stepping
						// past it.
						scene.GoToLabel(this.stringValue1);
					}
				}
				completed = true;
				return;

			case types.label :
				// A label does nothing; it only marks a jump target that GoToLabel finds by
				// stringValue1.
				completed = true;
				return;

			case types.go_to_label :
				scene.GoToLabel(this.stringValue1);
				completed = true;
				return;

			case types.set_place :
				variables.place = this.stringValue1;
				completed = true;
				return;

			case types.set_mission:
				variables.mission = GlobalVariables.Translate(this.stringValue1);
				completed = true;
				return;

			case types.start_music :
				// Music changes also share one static coroutine, so starting or fading music
				// cancels a change still in progress.
				if(SceneEvent.musicChange != null){
					SceneEvent.musicChangeScene.StopCoroutine(SceneEvent.musicChange);
				}
				SceneEvent.musicChange = scene.StartCoroutine(scene.StartMusic(this));
				SceneEvent.musicChangeScene = scene;
				return;

			case types.fade_music :
				if(SceneEvent.musicChange != null){
					SceneEvent.musicChangeScene.StopCoroutine(SceneEvent.musicChange);
				}
				SceneEvent.musicChange = scene.StartCoroutine(scene.FadeMusic(this));
				SceneEvent.musicChangeScene = scene;
				return;

			case types.start_sound :
				Vector3 pos;
				// The sound is placed at vector31, relative to transform1 when one is given.
				if(transform1 != null){
					pos = transform1.TransformPoint(this.vector31);
				}else{
					pos = this.vector31;
				}
				AudioSource source = ScriptedScene.PlayClipAtPoint(this.audio1, pos, false);
				// With boolValue1, the audio source is parented to transform1 so the sound follows
				// it.
				if(boolValue1 && transform1 != null){
					source.transform.SetParent(transform1);
				}
				completed = true;
				return;

			case types.active_object :
				if (entity1 is GameObject) {
					GameObject obj = (GameObject)entity1;
					obj.SetActive(boolValue1);
				}
				completed = true;
				return;

			case types.set_active_characters :
			{
				// Any entity whose controller is a ThirdPersonController sets player input to
				// boolValue1. When boolValue1 is true, every entity also stops looking at its
				// target.
				Entity[] entities = GameObject.FindObjectsOfType<Entity>();
				for(int e = 0; e < entities.Length; e++){
					if(entities[e].controller != null && entities[e].controller is ThirdPersonController){
						GameInputManager.main.isControllable = boolValue1;
					}
					if(boolValue1){
						entities[e].lookingTarget = null;
					}
				}
				completed = true;
				return;
			}

			case types.instantiate :
				completed = true;
				return;

			case types.show_object :
				completed = true;
				return;

			case types.add_cash :
				variables.credits = variables.credits + intValue1;
				// Credits never go below zero. For example, 30 credits with intValue1 -50 gives
				// -20, which is clamped to 0.
				if (variables.credits < 0) {
					variables.credits = 0;
				}
				completed = true;
				return;

			case types.teleport : 
				{
					// Any scripted move on the entity is stopped, its animator is restored, and
					// residual battle motion and controller movement are zeroed, so nothing
					// carries the entity away from the new spot.
					if(ent.scriptedMovement != null){
						((SceneEvent)ent.scriptedMovementScene).StopCoroutine(ent.scriptedMovement);
						ent.scriptedMovement = null;
						ent.scriptedMovementScene = null;
						Animator animator = ent.GetComponent<Animator>();
						if(animator != null && ent.originalRealtimeAnimator != null){
							animator.runtimeAnimatorController = ent.originalRealtimeAnimator;
							animator.CrossFadeInFixedTime(ent.currentState.fullPathHash,0);
						}
					}
					ent.battleMotion = Vector3.zero;
					
					ThirdPersonController thirdPersonController = ent.GetComponent<ThirdPersonController>();
					if(thirdPersonController != null){
						thirdPersonController.Stop();
					}

					Transform ltrans = ent.transform;
					if(transform1 != null){

						ltrans.position = transform1.TransformPoint(vector31);
						ltrans.rotation = transform1.rotation * quaternion1;
					}else{
						ltrans.position = vector31;
						ltrans.rotation = quaternion1;
					}

					// boolValue1 keeps only the heading: the forward vector's height is dropped
					// and the rotation rebuilt from it, so pitch and roll from quaternion1 are
					// discarded.
					if(boolValue1){
						Vector3 direction = ltrans.forward;
						direction.y = 0;
						direction.Normalize();
						ltrans.rotation = Quaternion.LookRotation(direction);
					}
					completed = true;
					return;
				}

			case types.quake :
				scene.StartCoroutine(scene.Quake(this));
				return;

			case types.recover_healt:
				// Each stat is raised to max times buff only when it is below that value, so a
				// higher value is left alone. For example, maxHP 100 with maxHPBuff 1.2 sets
				// currentHP to 120.
				if(ent.parameters.currentHP < ent.parameters.maxHP * ent.parameters.maxHPBuff){
					ent.parameters.currentHP = Mathf.RoundToInt(ent.parameters.maxHP * ent.parameters.maxHPBuff);
				}
				if(ent.parameters.currentStamina < ent.parameters.maxStamina * ent.parameters.maxStaminaBuff){
					ent.parameters.currentStamina = Mathf.RoundToInt(ent.parameters.maxStamina * ent.parameters.maxStaminaBuff);
				}
				if(ent.parameters.currentMP < ent.parameters.maxMP * ent.parameters.maxMPBuff){
					ent.parameters.currentMP = Mathf.RoundToInt(ent.parameters.maxMP * ent.parameters.maxMPBuff);
				}
				completed = true;
				return;

			case types.wait_for_action_button:
				scene.StartCoroutine(scene.WaitForActionButton(this));
				return;

			case types.enable_component:
				// The cast requires entity1 to be a MonoBehaviour for this type.
				MonoBehaviour component = (MonoBehaviour)entity1;
				component.enabled = boolValue1;
				completed = true;
				return;

			case types.message_box:
				scene.StartCoroutine(scene.MessageBox(this));
				return;

			case types.reset_event:
				// Clearing the target's completed flag lets its Run start it again once its
				// conditions and CanRun allow.
				this.event1.completed = false;
				completed = true;
				return;

			case types.set_hp:
				ent.parameters.currentHP = intValue1;
				completed = true;
				return;

			case types.update_animator_variable:{
					try{
						// intValue1 selects the parameter kind: 0 sets the bool boolValue1, 1 the
						// integer intValue2 and 2 the float floatValue1, each under the name in
						// stringValue1.
						Animator animator = ent.GetComponent<Animator>();
						if(intValue1 == 0){
							animator.SetBool(this.stringValue1, boolValue1);
						}
						if(intValue1 == 1){
							animator.SetInteger(this.stringValue1, intValue2);
						}
						if(intValue1 == 2){
							animator.SetFloat(this.stringValue1, floatValue1);
						}
					}catch(System.Exception){
						Debug.LogError("Animation parameter \"" + this.stringValue1 + "\" is not valid!");
					}
					
					completed = true;
					return;
			}

			case types.set_mission_position :
				// The position stays at zero when the objective type is none. A radius is kept
				// only for area objectives.
				Vector3 pos2 = new Vector3();
				if(this.objectiveType1 != GlobalVariables.ObjectiveType.none){
					if(this.transform1 != null){
						pos2 = transform1.TransformPoint(this.vector31);
					}else{
						pos2 = vector31;
					}
				}

				float radius = 0;
				if(this.objectiveType1 == GlobalVariables.ObjectiveType.area){
					radius = this.floatValue1;
				}

				variables.objectiveType = this.objectiveType1;
				variables.objectivePosition = pos2;
				variables.objectiveRadius = radius;
				// The active scene name is stored alongside the objective, so the position is tied
				// to the scene it was set in.
				variables.objectiveScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

				completed = true;
				return;

			case types.change_ambient_light :
				RenderSettings.ambientLight = this.color1;
				completed = true;
				return;

			case types.random_block_break:
				// Reaching a break ends the event, so each random block runs from its start index
				// up to the next break marker.
				scene.StopEvent();
				scene.OnEventEnd();
				completed = true;
				return;

			case types.enable_save:
				variables.canSave = boolValue1;
				// The active scene name is recorded together with the save flag.
				variables.saveDeactivationScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
				completed = true;
				return;

			case types.add_emotion:{
					List<Emotion.types> ems = ThirdPersonController.main.entity.emotions;
					// The emotion is added only if the player entity does not already have it, so
					// the list holds no duplicates.
					if(!ems.Contains(emotion1)){
						ems.Add(emotion1);
					}
					completed = true;
					return;
			}

			case types.remove_emotion:{
					List<Emotion.types> ems = ThirdPersonController.main.entity.emotions;
					if(ems.Contains(emotion1)){
						ems.Remove(emotion1);
					}
					completed = true;
					return;
			}

			case types.game_over:{
					// Sets the player entity's HP to zero and completes at once.
					ThirdPersonController.main.entity.parameters.currentHP = 0;

					completed = true;
					return;
			}

			// Types with no case here, such as update_entity_list, enable_rigidbody and
			// call_autosave, complete at once with no effect.
			default :
				completed = true;
				return;

			}
		}
	}

	//This variable is used internally to know which action is currently executed.
	protected int currentAction = 0;

	//This variable contain a return value which indicate if action is still executing or not.
	protected bool running = false;

	// This variable is true while the event is jumping to a label
	protected bool goingToLabel;

	// This variable is true when the next action has to be executed
	protected bool execNextAction = true;

	// Public variable to set if this event blocks the other events while running
	public bool lonelyRunning = true;

	// Stored the action indexes on which random blocks start
	private List<int> randomBlockBreaks;

	// Stored the last random blocks executed, to avoid repeating them
	private List<int> lastRandomBlocks = new List<int>();

	// Public reference to execution.
	public static SceneEvent scriptRunning = null;

	// Public property used to call the end action for map change
	public bool canBeInterrupted = false;

	// Public variable to set if an event start automatically after another end
	public bool looping = false;

	// Stored the last modified event to speed up update dialogues text method
	public static SceneEvent lastModified = null;

	// Store if the event is completed!
	protected bool completed = false;

	// Reset the flag so the dialogues text are loaded again
	void Awake () {
		// Clearing the static flag on every event lets the first Start of a loaded scene reload
		// dialogue texts from the file.
		updated = false;
	}

	//*2 - This method is called once the object (in this case an event) starts working. Here there is the check about dialogues text */
	void Start () {
		// GetDialoguesText sets the flag, so only the first event to start in a scene reads the
		// file.
		if (!updated) {
			GetDialoguesText();
		}
	}

	public bool IsCompleted() {
		return completed;
	}

	void Update () {
		// Run is polled each frame; it does nothing while the event is completed.
		Run ();
	}

	public bool CanRun() {
		// A new start is allowed only when this event is idle, no scene is loading, and either
		// this event does not block others, no blocking event runs, or the running one can be
		// interrupted.
		if (!running) {
			if (!lonelyRunning || scriptRunning == null || scriptRunning.canBeInterrupted) {
				if (!SceneEvent.loading) {
					return true;
				}
			}
		}
		return false;
	}

	public void Run () {
		// The loop repeats within one frame while the event runs, is not completed and the last
		// action finished, so a chain of instant actions executes in a single Update. It stops on
		// the first action that waits.
		do{
			// If it is not completed
			if(!completed){
				if (this.CanRun ()) {
					// This block runs only for a fresh start. When StartEvent already set running,
					// CanRun is false, so conditions, OnEventStart and random block selection are
					// all skipped.
					running = true;
					// Check if the conditions are ok
					for (int c = 0; c < this.conditions.Count; c++) {
						// A failing condition cancels the start and resets the counters, and the
						// test is repeated on the next Run.
						if (!this.conditions [c].Test ()) {
							running = false;
							currentAction = 0;
							this.execNextAction = true;
							break;
						}
					}
					if (running) {
						// An interruptible event that is running is stopped, so this one takes
						// over.
						if(scriptRunning != null && scriptRunning.canBeInterrupted){
							scriptRunning.StopEvent();
						}
						this.OnEventStart();
						currentAction = 0;
						// The block starts are built once and cached: index 0, plus the index
						// after each random_block_break. For example, actions A, B, break, C, D,
						// break, E give starts 0, 3 and 6.
						if(this.randomBlockBreaks == null){
							this.randomBlockBreaks = new List<int>();
							randomBlockBreaks.Add(0);
							for(int b = 0; b < actions.Count; b++){
								if(actions[b].type == Action.types.random_block_break){
									randomBlockBreaks.Add(b + 1);
								}
							}
						}
						// More than one start means at least one break, so the event begins at a
						// randomly chosen block instead of at 0.
						if(randomBlockBreaks.Count > 1){
							int maxRandom = 0;

							// maxRandom sets how many recent picks are excluded. Two or three
							// blocks exclude 1, four or five exclude count - 2, six to ten exclude
							// count - 3, and more exclude count - 4.
							if(randomBlockBreaks.Count > 10){
								maxRandom = randomBlockBreaks.Count - 4;
							}else if(randomBlockBreaks.Count > 5){
								maxRandom = randomBlockBreaks.Count - 3;
							}else if(randomBlockBreaks.Count > 2){
								maxRandom = randomBlockBreaks.Count - 2;
							}else{
								maxRandom = randomBlockBreaks.Count - 1;
							}

							// One oldest pick is dropped per start, so the history settles at
							// maxRandom entries before each new pick. With two blocks this makes
							// them alternate.
							if(lastRandomBlocks.Count > maxRandom){
								lastRandomBlocks.RemoveAt(0);
							}

							// The pick is rolled again until it is not in the recent history, then
							// recorded.
							int sel = Random.Range(0, randomBlockBreaks.Count);
							for(int l = 0;(lastRandomBlocks.Contains(sel) ||  l > 100); l++){
								sel = Random.Range(0, randomBlockBreaks.Count);
							}
							currentAction = randomBlockBreaks[sel];
							lastRandomBlocks.Add(sel);
						}
					}
				}
			
				// Run event
				if (running) {

					// If event is going to label, it will never check if current action is completed just to avoid problems
					this.goingToLabel = false;

					// If all action are gone just stop it
					if (currentAction >= actions.Count) {
						this.StopEvent();
						this.OnEventEnd();
						return;
					}
				
					// Execute first action!
					if (this.execNextAction)
					{
						// Each action is executed only once. Later passes only poll its completed
						// flag until it turns true.
						this.actions[this.currentAction].Execute();
						this.execNextAction = false;
					}
				
					// Perform next action when current action is completed, or just increase the action counter if
					// it is going to a label
					if (!this.goingToLabel) {
						if (this.actions [this.currentAction].completed) {
							this.currentAction++;
							this.execNextAction = true;
						}
					} else {
						// Forces the action at the jumped-to index to run in the same frame's
						// loop.
						this.execNextAction = true;
					}
				}
			}
			
			if (this.lonelyRunning && this.running) {
				// While a blocking event runs, it is published as the one that stops others in
				// CanRun.
				scriptRunning = this;
			}
		}while(running && !this.completed && this.execNextAction);
	}

	// Return true if the event is running
	public bool IsRunning () {
		return running;
	}

	// Update the list which contains all dialogues into a text file

	// Stored if the texts are already been updated
	public static bool updated = false;
	// Stored the used localization
	public static string localization = "English";
	// Stored the localizations available
	public static List<string> localizations = null;
	// Stored the index of the localization
	public static int localizationIndex = 0;
	// Stored the coroutine used for changing camera
	private static Coroutine cameraMovement = null;
	// Stored the class on which the camera is moved (because the coroutine is static)
	private static SceneEvent cameraMovementScene = null;
	// Stored the coroutine used for changing music
	private static Coroutine musicChange = null;
	// Stored the class on which the music is moved (because the coroutine is static)
	private static SceneEvent musicChangeScene = null;
	/// <summary>
	/// A single dialogue coroutine is shared by all events, together with the event that runs it,
	/// so a new dialogue can stop the previous one.
	/// </summary>
	private static Coroutine dialogueCoroutine = null;
	private static SceneEvent dialogueCoroutineScene = null;

	/// <summary>
	/// The audio mixer is loaded once on first voice playback and then reused for the Voice group.
	/// </summary>
	private static UnityEngine.Audio.AudioMixer mixer = null;

	/// <summary>
	/// While true, CanRun refuses to start any event.
	/// </summary>
	public static bool loading = false;

	/// <summary>
	/// Collects every dialogue text into a lines array indexed by dialogue index, then writes the
	/// file, one line per index up to the highest used. Indices must stay below 99999 to fit the
	/// array.
	/// </summary>
	public static void UpdateDialoguesText () {
		if (updated) {
			return;
		}
		SceneEvent[] all = (SceneEvent[])Object.FindObjectsOfType (typeof(SceneEvent));
		int maxDialogIndex = 0;
		int lastModifiedIndex = -1;
		string[] lines = new string[99999];
		for (int i = 0; i < all.Length; i++) {
			// The last modified event is skipped here and processed after all others. Since the
			// first action to claim an index keeps it, clashes are resolved by renumbering that
			// event's actions rather than others'.
			if (lastModified == null || (lastModified != null && all[i] != lastModified)) {
				for (int j = 0; j < all[i].actions.Count; j++) {
					maxDialogIndex = UpdateAction(all, lines, maxDialogIndex, i, j);
				}
			} else {
				lastModifiedIndex = i;
			}
		}
		if (lastModified != null && lastModifiedIndex >= 0) {
			for (int j = 0; j < all[lastModifiedIndex].actions.Count; j++) {
				maxDialogIndex = UpdateAction(all, lines, maxDialogIndex, lastModifiedIndex, j);
			}
		}
		string fileDoc = "";
		for (int i = 0; i <= maxDialogIndex; i++) {
			string line;
			if (lines[i] != null) {
				line = lines[i];
			} else {
				line = "";
			}
			// Newlines become <br> so each text fits on one file line, and line i stays paired
			// with index i; gaps are written as empty lines.
			line = line.Replace("\n", "<br>").Replace("\r", "");
			line = line.Trim();
			if (i > 0) {
				fileDoc += "\n";
			}
			fileDoc = fileDoc + line;
		}

		// A file of two characters or fewer is not written, which leaves an existing file
		// untouched when there are almost no texts.
		if (fileDoc.Length > 2) {
			StreamWriter sw = new StreamWriter ("Assets/Resources/" + DialogsFile () + ".fnt", false);
			sw.Write (fileDoc);
			sw.Close ();
		}
		lastModified = null;

		updated = true;
	}

	/// <summary>
	/// Swaps two dialogue indices: the first dialogue slot holding from receives to, and the first
	/// holding to receives from. The events owning those actions are returned without duplicates,
	/// and texts are then reloaded from the file using the new indices.
	/// </summary>
	public static List<SceneEvent> ReplaceDialogueIndex(int from, int to) {

		List<SceneEvent> retValue = new List<SceneEvent>();

		// A negative index returns an empty list and changes nothing.
		if (from < 0 || to < 0) {
			return retValue;
		}

		SceneEvent[] allEvents = (SceneEvent[])Object.FindObjectsOfType(typeof(SceneEvent));
		SceneEvent.Action aF = null;
		SceneEvent.Action aT = null;

		for (int i = 0; i < allEvents.Length; i++) {
			for (int j = 0; j < allEvents[i].actions.Count; j++) {
				// Dialogues and mission dialogues keep their index in intValue1.
				if (allEvents[i].actions[j].type == SceneEvent.Action.types.dialogue || allEvents[i].actions[j].type == SceneEvent.Action.types.mission_dialogue) {
					if (allEvents[i].actions[j].intValue1 == from && aF == null) {
						aF = allEvents[i].actions[j];
						aF.intValue1 = to;
					}else if (allEvents[i].actions[j].intValue1 == to && aT == null) {
						aT = allEvents[i].actions[j];
						aT.intValue1 = from;
					}
				}
				// Decisions keep their indices in intValue2 to intValue6, and each slot is checked
				// against both values.
				if (allEvents[i].actions[j].type == SceneEvent.Action.types.show_decision) {
					if (allEvents[i].actions[j].intValue2 == from && aF == null) {
						aF = allEvents[i].actions[j];
						aF.intValue2 = to;
					}else if (allEvents[i].actions[j].intValue2 == to && aT == null) {
						aT = allEvents[i].actions[j];
						aT.intValue2 = from;
					}
					if (allEvents[i].actions[j].intValue3 == from && aF == null) {
						aF = allEvents[i].actions[j];
						aF.intValue3 = to;
					}else if (allEvents[i].actions[j].intValue3 == to && aT == null) {
						aT = allEvents[i].actions[j];
						aT.intValue3 = from;
					}
					if (allEvents[i].actions[j].intValue4 == from && aF == null) {
						aF = allEvents[i].actions[j];
						aF.intValue4 = to;
					}else if (allEvents[i].actions[j].intValue4 == to && aT == null) {
						aT = allEvents[i].actions[j];
						aT.intValue4 = from;
					}
					if (allEvents[i].actions[j].intValue5 == from && aF == null) {
						aF = allEvents[i].actions[j];
						aF.intValue5 = to;
					}else if (allEvents[i].actions[j].intValue5 == to && aT == null) {
						aT = allEvents[i].actions[j];
						aT.intValue5 = from;
					}
					if (allEvents[i].actions[j].intValue6 == from && aF == null) {
						aF = allEvents[i].actions[j];
						aF.intValue6 = to;
					}else if (allEvents[i].actions[j].intValue6 == to && aT == null) {
						aT = allEvents[i].actions[j];
						aT.intValue6 = from;
					}
				}
			}
		}

		if (aF != null) {
			retValue.Add(aF.scene);
		}
		if (aT != null && !retValue.Contains(aT.scene)) {
			retValue.Add(aT.scene);
		}

		// Clearing the flag forces GetDialoguesText to read the file again, so the swapped actions
		// take the texts at their new indices.
		updated = false;
		GetDialoguesText ();
		return retValue;
	}

	// Update the action
	public static int UpdateAction (SceneEvent[] allEvents, string[] lines, int maxDialogIndex, int i, int j) {
		// Mission dialogues and mission's ones are like dialogues
		if (allEvents[i].actions[j].type == SceneEvent.Action.types.dialogue || allEvents[i].actions[j].type == SceneEvent.Action.types.mission_dialogue) {
			// A slot already filled earlier in this pass means a clash, so the action first gets
			// the lowest free index from NewDialogueIndex, and its text is written there.
			if (lines[allEvents[i].actions[j].intValue1] != null && lines[allEvents[i].actions[j].intValue1] != "") {
				SceneEvent.NewDialogueIndex(allEvents[i].actions[j], 0);
			}
			lines[allEvents[i].actions[j].intValue1] = allEvents[i].actions[j].tempString1;
			if (allEvents[i].actions[j].intValue1 > maxDialogIndex) {
				maxDialogIndex = allEvents[i].actions[j].intValue1;
			}
		}
		if (allEvents[i].actions[j].type == SceneEvent.Action.types.show_decision) {
			// Each decision slot goes through the same clash check, pairing intValue2 to intValue6
			// with tempString1 to tempString5.
			if (lines[allEvents[i].actions[j].intValue2] != null && lines[allEvents[i].actions[j].intValue2] != "") {
				SceneEvent.NewDialogueIndex(allEvents[i].actions[j], 1);
			}
			lines[allEvents[i].actions[j].intValue2] = allEvents[i].actions[j].tempString1;
			if (allEvents[i].actions[j].intValue2 > maxDialogIndex) {
				maxDialogIndex = allEvents[i].actions[j].intValue2;
			}
			
			if (lines[allEvents[i].actions[j].intValue3] != null && lines[allEvents[i].actions[j].intValue3] != "") {
				SceneEvent.NewDialogueIndex(allEvents[i].actions[j], 2);
			}
			lines[allEvents[i].actions[j].intValue3] = allEvents[i].actions[j].tempString2;
			if (allEvents[i].actions[j].intValue3 > maxDialogIndex) {
				maxDialogIndex = allEvents[i].actions[j].intValue3;
			}
			
			if (lines[allEvents[i].actions[j].intValue4] != null && lines[allEvents[i].actions[j].intValue4] != "") {
				SceneEvent.NewDialogueIndex(allEvents[i].actions[j], 3);
			}
			lines[allEvents[i].actions[j].intValue4] = allEvents[i].actions[j].tempString3;
			if (allEvents[i].actions[j].intValue4 > maxDialogIndex) {
				maxDialogIndex = allEvents[i].actions[j].intValue4;
			}
			
			if (lines[allEvents[i].actions[j].intValue5] != null && lines[allEvents[i].actions[j].intValue5] != "") {
				SceneEvent.NewDialogueIndex(allEvents[i].actions[j], 4);
			}
			lines[allEvents[i].actions[j].intValue5] = allEvents[i].actions[j].tempString4;
			if (allEvents[i].actions[j].intValue5 > maxDialogIndex) {
				maxDialogIndex = allEvents[i].actions[j].intValue5;
			}
			
			if (lines[allEvents[i].actions[j].intValue6] != null && lines[allEvents[i].actions[j].intValue6] != "") {
				SceneEvent.NewDialogueIndex(allEvents[i].actions[j], 5);
			}
			lines[allEvents[i].actions[j].intValue6] = allEvents[i].actions[j].tempString5;
			if (allEvents[i].actions[j].intValue6 > maxDialogIndex) {
				maxDialogIndex = allEvents[i].actions[j].intValue6;
			}
		}
		return maxDialogIndex;
	}

	// Get the dialogues from the text files and update the scene event actions
	public static bool GetDialoguesText () {
		// Reads the dialogue file once per load and copies each line into every action slot that
		// uses that line's index. It returns true when any text differed from what was stored.
		if (updated) {
			return false;
		}
		if(Application.isPlaying){
			// In play mode GlobalVariables is ensured first, so DialogsFile can read the current
			// localization from it.
			ScriptedScene.CheckForGlobalVariables();
		}
		bool changed = false;
		// A missing file returns false and leaves the flag unset, so a later call tries again.
		TextAsset txt = (TextAsset)Resources.Load (DialogsFile(), typeof(TextAsset));
		if (txt == null) {
			return false;
		}
		// "\r\n" is tried first, so CRLF and LF files give the same rows. Empty lines never
		// overwrite text.
		string[] lines = Regex.Split (txt.text, "\r\n|\n|\r");
		SceneEvent[] all = (SceneEvent[])Object.FindObjectsOfType (typeof(SceneEvent));
		for (int li = 0; li < lines.Length; li++) {
			for (int i = 0; i < all.Length; i++) {
				for (int j = 0; j < all [i].actions.Count; j++) {
					if (all [i].actions [j].type == SceneEvent.Action.types.dialogue || all [i].actions [j].type == SceneEvent.Action.types.mission_dialogue) {
						if (all [i].actions [j].intValue1 == li) {
							// <br> is turned back into newlines, reversing what
							// UpdateDialoguesText wrote.
							lines [li] = lines [li].Replace ("<br>", "\n");
							if (lines [li] != null && lines [li] != "") {
								if (all [i].actions [j].tempString1 != lines [li]) {
									changed = true;
								}
								all [i].actions [j].tempString1 = lines [li];
							}
						}
					}
					if (all [i].actions [j].type == SceneEvent.Action.types.show_decision) {
						if (all [i].actions [j].intValue2 == li) {
							lines [li] = lines [li].Replace ("<br>", "\n");
							if (lines [li] != null && lines [li] != "") {
								if (all [i].actions [j].tempString1 != lines [li]) {
									changed = true;
								}
								all [i].actions [j].tempString1 = lines [li];
							}
						}
						if (all [i].actions [j].intValue3 == li) {
							lines [li] = lines [li].Replace ("<br>", "\n");
							if (lines [li] != null && lines [li] != "") {
								if (all [i].actions [j].tempString2 != lines [li]) {
									changed = true;
								}
								all [i].actions [j].tempString2 = lines [li];
							}
						}
						if (all [i].actions [j].intValue4 == li) {
							lines [li] = lines [li].Replace ("<br>", "\n");
							if (lines [li] != null && lines [li] != "") {
								if (all [i].actions [j].tempString3 != lines [li]) {
									changed = true;
								}
								all [i].actions [j].tempString3 = lines [li];
							}
						}
						if (all [i].actions [j].intValue5 == li) {
							lines [li] = lines [li].Replace ("<br>", "\n");
							if (lines [li] != null && lines [li] != "") {
								if (all [i].actions [j].tempString4 != lines [li]) {
									changed = true;
								}
								all [i].actions [j].tempString4 = lines [li];
							}
						}
						if (all [i].actions [j].intValue6 == li) {
							lines [li] = lines [li].Replace ("<br>", "\n");
							if (lines [li] != null && lines [li] != "") {
								if (all [i].actions [j].tempString5 != lines [li]) {
									changed = true;
								}
								all [i].actions [j].tempString5 = lines [li];
							}
						}
					}
				}
			}
		}
		updated = true;
		return changed;
	}

	//This method write a help file for translators in the Locale folder
	public static void WriteHelpFile() {
		// Runs only outside play mode. It writes Assets/Locale/<localization>/<scene>.txt, listing
		// numbered, speaker-tagged dialogue lines for translators.
		if(Application.isPlaying){
			return;
		}

		TextAsset dialTxt = (TextAsset)Resources.Load(SceneEvent.DialogsFile(), typeof(TextAsset));
		if(dialTxt == null){
			return;
		}

		// Splitting on \r\n before \n or \r keeps file rows aligned with dialogue indices for
		// either line ending.
		string[] dialogs = Regex.Split(dialTxt.text, "\r\n|\n|\r");
		// Path to output folder
        string path = Application.dataPath + "/Locale/" + SceneEvent.localization;
        UnityEngine.SceneManagement.Scene sce = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        string nPath = path + "/" + sce.name + ".txt";
        if (!Directory.Exists(path)) {
        	Directory.CreateDirectory(path);
        }

        // Delete previous file if exist!
        if (File.Exists(nPath)) {
            File.Delete(nPath);
        }
		
		StreamWriter sw = new StreamWriter(nPath, false);
		HashSet<string> wroteDialogues = new HashSet<string>();

		SceneEvent[] all = (SceneEvent[])Object.FindObjectsOfType(typeof(SceneEvent));
		for (int li = 0; li < dialogs.Length; li++) {

			for (int i = 0; i < all.Length; i++) {

				for (int j = 0; j < all [i].actions.Count; j++) {

					// The speaker is empty when entity1 is not an Entity, and such actions are not
					// written below.
					string speaker = "";
					if (all[i].actions[j].entity1 is Entity) {
						speaker = ((Entity)all[i].actions[j].entity1).charName;
					}
					// The key is speaker plus text, lowercase, so repeated lines by the same
					// speaker are written once. The key is recorded only where a line is written.
					string chk = (speaker + dialogs[li]).ToLower().Trim();

					if (!wroteDialogues.Contains(chk)) {
						
						// Only plain dialogues and decision questions (intValue2) are listed;
						// mission dialogues and choice texts are not.
						if (all[i].actions[j].type == SceneEvent.Action.types.dialogue && all[i].actions[j].intValue1 == li ) {
								
								dialogs[li] = dialogs[li].Replace ("<br>", "\n");
								if (dialogs[li] != null && dialogs[li] != "" && all[i].actions[j].entity1 is Entity) {
									// Each entry shows the 1-based line number, the speaker name
									// and the text, for example "• 5 (Name): text" for index 4.
									sw.WriteLine("• " + (li+1) + " (" + ((Entity)all[i].actions[j].entity1).charName + "): " + dialogs[li]);
									wroteDialogues.Add(chk);
								}
							
						}

						if (all [i].actions [j].type == SceneEvent.Action.types.show_decision && all [i].actions [j].intValue2 == li) {
							
							dialogs [li] = dialogs[li].Replace ("<br>", "\n");
							if (dialogs [li] != null && dialogs [li] != "" && all[i].actions[j].entity1 is Entity) {
								sw.WriteLine("• " + (li+1) + " (" + ((Entity)all[i].actions[j].entity1).charName + "): " + dialogs[li]);
								wroteDialogues.Add(chk);
							}
							
						}
					}
				}
			}
		}
		sw.Close ();
	}

	//It generate a new index for this dialog
	public static void NewDialogueIndex (SceneEvent.Action a, int index = 0) {
		// The slot is first set to 0, then given the lowest index that no dialogue, mission
		// dialogue or decision slot uses.
		switch (index) {
		case 0 :
			a.intValue1 = 0;
			break;
		case 1 :
			a.intValue2 = 0;
			break;
		case 2 :
			a.intValue3 = 0;
			break;
		case 3 :
			a.intValue4 = 0;
			break;
		case 4 :
			a.intValue5 = 0;
			break;
		case 5 :
			a.intValue6 = 0;
			break;
		}

		SceneEvent[] allEvents = (SceneEvent[])Object.FindObjectsOfType (typeof(SceneEvent));
		// When the action belongs to a loaded event, index 0 is then found in use by the action
		// itself. For example, with indices 1, 2 and 4 taken elsewhere, the slot gets 3. If no
		// index below 99999 is free, it stays 0.
		for (int m = 0; m < 99999; m++) {
			bool contained = false;
			for (int i = 0; i < allEvents.Length; i++) {
				for (int j = 0; j < allEvents[i].actions.Count; j++) {
					if (allEvents[i].actions[j].type == SceneEvent.Action.types.dialogue || allEvents[i].actions[j].type == SceneEvent.Action.types.mission_dialogue) {
						if (allEvents[i].actions[j].intValue1 == m) {
							contained = true;
							break;
						}
					}
					if (allEvents[i].actions[j].type == SceneEvent.Action.types.show_decision) {
						if (allEvents[i].actions[j].intValue2 == m || allEvents[i].actions[j].intValue3 == m || allEvents[i].actions[j].intValue4 == m || allEvents[i].actions[j].intValue5 == m || allEvents[i].actions[j].intValue6 == m) {
							contained = true;
							break;
						}
					}
				}
				if (contained) {
					break;
				}
			}
			if (!contained) {
				switch (index) {
				case 0 :
					a.intValue1 = m;
					break;
				case 1 :
					a.intValue2 = m;
					break;
				case 2 :
					a.intValue3 = m;
					break;
				case 3 :
					a.intValue4 = m;
					break;
				case 4 :
					a.intValue5 = m;
					break;
				case 5 :
					a.intValue6 = m;
					break;
				}
				break;
			}
		}
	}

	public static string DialogsFile () {
		// Returns "Text/<language>/<scene name>", a path under Resources without extension, which
		// UpdateDialoguesText writes and the loaders read.
		UnityEngine.SceneManagement.Scene sce = UnityEngine.SceneManagement.SceneManager.GetActiveScene ();
		string loc = "";
		if (GlobalVariables.main != null) {

			// When GlobalVariables exists, its language also updates the static localization that
			// the voice lookups use.
			loc = GlobalVariables.main.localizzation;
			SceneEvent.localization = loc;

		} else {
			loc = SceneEvent.localization;
		}

		return "Text/" + loc + "/" + sce.name;
	}

	//*1 - This method manage the event on which dialogue are showed, it add the next texts and stop the event at 
	// the end of it and set completed as true */
	IEnumerator StandardDialogue (Action a) {
		// Shows one dialogue line: it fades the text in, plays an optional voice, waits for a
		// press or a timeout, fades out, then marks the action completed and releases the shared
		// dialogue slot.
		a.completed = false;
		
		ScriptedScene.CheckForCanvas ();
		GameObject UIDialogue = UIObjectsContainer.main.UIDialogue;
				
		float alpha = 0;
		float t = 0;
				
		bool pressedEnter = false;
				
		Text text = UIDialogue.transform.Find ("Text").GetComponent<Text> ();
		RawImage divider = UIDialogue.transform.Find ("Divider").GetComponent<RawImage> ();
		Text name = UIDialogue.transform.Find ("Name").GetComponent<Text> ();
		RawImage enterIcon = UIDialogue.transform.Find("Enter").GetComponent<RawImage>();
		text.text = a.tempString1;
		name.text = "";
		Entity ent = null;
		
		if (a.entity1 != null) {
			ent = (Entity)a.entity1;
			name.text = ent.charName;
		}
				
		PauseMenu.AddToLog(text.text, name.text);
				

		UnityEngine.SceneManagement.Scene sce = UnityEngine.SceneManagement.SceneManager.GetActiveScene ();
		// The voice clip is looked up by the 1-based dialogue number under the current language
		// and falls back to English. For example, index 4 in scene S loads Dub/<language>/S/5.
		AudioClip voice = (AudioClip)Resources.Load ("Dub/" + localization + "/" + sce.name + "/" + (a.intValue1+1), typeof(AudioClip));
		AudioSource voiceSource = null;
		if(voice == null){
			voice = (AudioClip)Resources.Load ("Dub/English/" + sce.name + "/" + (a.intValue1+1), typeof(AudioClip));
		}
		if (voice != null) {
			// The voice plays from the speaker's head when there is one; the added source is
			// destroyed after the clip's length. Otherwise it plays at the camera position.
			if(ent != null && ent.head != null){
				voiceSource = ent.head.gameObject.AddComponent<AudioSource>();
				voiceSource.clip = voice;
				voiceSource.volume = 1;
				voiceSource.Play();
				Destroy(voiceSource, voice.length);
			}else{
				voiceSource = ScriptedScene.PlayClipAtPoint(voice, Camera.main.transform.position, false, 1f);
			}
			if(SceneEvent.mixer == null){
				SceneEvent.mixer = Resources.Load ("MasterMixer") as UnityEngine.Audio.AudioMixer;
			}
			if(SceneEvent.mixer != null){
				voiceSource.outputAudioMixerGroup = SceneEvent.mixer.FindMatchingGroups("Voice")[0];
			}
		}
		bool hasToPressEnter = true;

		if (ThirdPersonController.main != null) {
			// A press is required only while player input is off and the player is not fighting;
			// otherwise the line advances by time.
			hasToPressEnter = !GameInputManager.main.isControllable && !ThirdPersonController.main.entity.fighting;
		}else{
			hasToPressEnter = !GameInputManager.main.isControllable;
		}

		// The reading time is one second per six characters, so a 60-character line gives 10
		// seconds.
		float dialogueTime = (float)a.tempString1.Length / 6;

		// boolValue1 lets the event continue at once while the line is still on screen.
		if (a.boolValue1) {
			a.completed = true;
		}
		
		// The loop fades in at 5 per second, which takes 0.2 seconds, until closed. It then fades
		// out at 3 per second and ends once alpha drops below zero.
		while (alpha >= 0 || !pressedEnter) {
			t += Time.deltaTime;
			if (!pressedEnter) {
				alpha += Time.deltaTime * 5;
				if (alpha > 1) {
					alpha = 1;
				}
			} else {
				alpha -= Time.deltaTime * 3;
				if(voiceSource != null){
					voiceSource.volume = alpha;
				}
			}

			text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
					
			if (name.text != "") {
				divider.color = new Color (divider.color.r, divider.color.g, divider.color.b, alpha);
			}

			name.color = new Color (name.color.r, name.color.g, name.color.b, alpha);
			
			// The enter icon appears only when a press is required and there is no voice. It fades
			// from 0 to 1 as alpha goes from 0.5 to 1.
			if(alpha >= 0.5f && !pressedEnter && hasToPressEnter && voice == null){
				enterIcon.color = new Color(enterIcon.color.r, enterIcon.color.g, enterIcon.color.b, (alpha - 0.5f) * 2);
			}else{
				enterIcon.color = new Color(enterIcon.color.r, enterIcon.color.g, enterIcon.color.b, 0);
			}
					
			if (GameInputManager.actionButtonDown || GameInputManager.skipping) {
				// Presses in the first half second are ignored. Accepted presses are consumed so
				// the next waiting action does not see the same press.
				if (t > 0.5f) {
					pressedEnter = true;
					GameInputManager.actionButtonDown = false;
				}
			}

			// With a voice, the line closes 0.1 seconds before the clip ends, once the text is
			// almost fully visible.
			if (voice != null && t > (voice.length - 0.1f) && alpha > 0.9f) {
				pressedEnter = true;
			}

			// Without a required press, the line closes after the reading time. Without a voice it
			// closes after twice the reading time in any case.
			if (!hasToPressEnter && t > dialogueTime) {
				pressedEnter = true;
			}

			if (voice == null && t > (dialogueTime * 2)) {
				pressedEnter = true;
			}

			// Stopping the event closes the line, so the coroutine does not outlive it.
			if(!this.running){
				pressedEnter = true;
			}
					
			yield return null;
					
		}

		if (voiceSource != null) {
			Destroy(voiceSource);
		}

		a.completed = true;
		SceneEvent.dialogueCoroutine = null;
		SceneEvent.dialogueCoroutineScene = null;
		yield break;
	}

	//*1 - This method manage the choice dialogue which shows a text and a few decisions */
	IEnumerator ChoiceDialogue (Action a) {
		// Shows a question like StandardDialogue, then the choice selector. The branch event
		// matching the chosen button is started, stopping this event.
		a.completed = false;

		// If the player could move, movement is turned off for the choice and restored at the end.
		bool controllableMainChar = GameInputManager.main.isControllable;

		if(controllableMainChar){
			EnableMovement(false);
		}

		Camera cam = Camera.main;
		MouseOrbit mo = cam.GetComponent<MouseOrbit> ();
		ScriptedScene.CheckForCanvas ();
		GameObject UIDialogue = UIObjectsContainer.main.UIDialogue;
		
		ChoiceSelector selector = UIObjectsContainer.main.ChoiceSelector;
		selector.alpha = 0;
		selector.enabled = true;

		// intValue1 is the number of choices. Texts for the third and fourth buttons are set only
		// when there are more than two or three choices.
		selector.selectionsNumber = a.intValue1;
		selector.selectedButton = 0;
		selector.texts[0].text = a.tempString2;
		selector.texts[1].text = a.tempString3;
		selector.texts[2].text = "";
		selector.SetEmotions(new Emotion.types[]{a.emotion1, a.emotion2, a.emotion3, a.emotion4});
		if (selector.selectionsNumber > 2) {
			selector.texts[2].text = a.tempString4;
		}
		selector.texts[3].text = "";
		if (selector.selectionsNumber > 3) {
			selector.texts[3].text = a.tempString5;
		}
		int selected = 0;
		
		float alpha = 0;
		float t = 0;
		
		bool pressedEnter = false;
		
		Text text = UIDialogue.transform.Find ("Text").GetComponent<Text> ();
		RawImage divider = UIDialogue.transform.Find ("Divider").GetComponent<RawImage> ();
		Text name = UIDialogue.transform.Find ("Name").GetComponent<Text> ();
		RawImage enterIcon = UIDialogue.transform.Find("Enter").GetComponent<RawImage>();
		float dialogueTime = (float)a.tempString1.Length / 6;
		text.text = a.tempString1;
		name.text = "";
		Entity ent = null;
		if (a.entity1 != null) {
			ent = (Entity)a.entity1;
			name.text = ent.charName;
		}

		PauseMenu.AddToLog(text.text, name.text);
				
		
		UnityEngine.SceneManagement.Scene sce = UnityEngine.SceneManagement.SceneManager.GetActiveScene ();
		// The voice is keyed by the question's index in intValue2, plus one, with the same English
		// fallback.
		AudioClip voice = (AudioClip)Resources.Load ("Dub/" + localization + "/" + sce.name + "/" + (a.intValue2+1), typeof(AudioClip));
		AudioSource voiceSource = null;
		if(voice == null){
			voice = (AudioClip)Resources.Load ("Dub/English/" + sce.name + "/" + (a.intValue2+1), typeof(AudioClip));
		}
		if (voice != null) {


			if(ent != null && ent.head != null){
				voiceSource = ent.head.gameObject.AddComponent<AudioSource>();
				voiceSource.clip = voice;
				voiceSource.volume = 1;
				voiceSource.Play();
				Destroy(voiceSource, voice.length);
			}else{
				voiceSource = ScriptedScene.PlayClipAtPoint(voice, Camera.main.transform.position, false);
			}
			if(SceneEvent.mixer == null){
				SceneEvent.mixer = Resources.Load ("MasterMixer") as UnityEngine.Audio.AudioMixer;
			}
			if(SceneEvent.mixer != null){
				voiceSource.outputAudioMixerGroup = SceneEvent.mixer.FindMatchingGroups("Voice")[0];
			}
		}

		// The orbit camera is frozen during the choice and set back to its previous enabled state
		// afterwards.
		bool camEn = mo.enabled;
		mo.enabled = false;

		t = 0;
		// The first stage waits until the question is fully shown and closed.
		while (alpha < 1 || !pressedEnter) {
			t += Time.deltaTime;
			alpha += Time.deltaTime * 5;
			if (alpha > 1) {
				alpha = 1;
			}
			
			text.color = new Color (text.color.r, text.color.g, text.color.b, alpha);
			
			if (name.text != "") {
				divider.color = new Color (divider.color.r, divider.color.g, divider.color.b, alpha);
			}
			
			name.color = new Color (name.color.r, name.color.g, name.color.b, alpha);		

			if(alpha >= 0.5f && !pressedEnter){
				enterIcon.color = new Color(enterIcon.color.r, enterIcon.color.g, enterIcon.color.b, (alpha - 0.5f) * 2);
			}else{
				enterIcon.color = new Color(enterIcon.color.r, enterIcon.color.g, enterIcon.color.b, 0);
			}

			// A positive floatValue1 closes the question after that many seconds, whatever the
			// input. Otherwise a press, the voice ending or the reading time closes it.
			if(a.floatValue1 <= 0){
				if (GameInputManager.actionButtonDown || GameInputManager.skipping) {
					if (alpha > 0.5f) {
						pressedEnter = true;
						GameInputManager.actionButtonDown = false;
					}
				}

				if (voice != null && t > (voice.length  - 0.1f) && alpha > 0.9f) {
					pressedEnter = true;
				}
				
				if (voice == null && t > dialogueTime) {
					pressedEnter = true;
				}
			}else{
				if(t >= a.floatValue1){
					pressedEnter = true;
				}
			}
			
			yield return null;
			
		}
		
		if(voiceSource != null){
			Destroy(voiceSource);
		}

		alpha = 0;
		pressedEnter = false;

		// A stale click is cleared, so one made before the buttons appear is not taken as a
		// choice.
		GameInputManager.clicking = false;
		
		while (alpha >= 0 || !pressedEnter) {
			t += Time.deltaTime;
			if (!pressedEnter) {
				alpha += Time.deltaTime * 5;
				if (alpha > 1) {
					alpha = 1;
				}
			} else {
				alpha -= Time.deltaTime * 1;
				if(voiceSource != null){
					voiceSource.volume = alpha;
				}
			}
			
			// In this stage the question text stays visible and fades only after a choice, at 1
			// per second, together with the selector.
			if(pressedEnter){
				text.color = new Color (text.color.r, text.color.g, text.color.b, alpha);
				
				if (name.text != "") {
					divider.color = new Color (divider.color.r, divider.color.g, divider.color.b, alpha);
				}

				name.color = new Color (name.color.r, name.color.g, name.color.b, alpha);		
			}

			if(alpha >= 0.5f && !pressedEnter){
				enterIcon.color = new Color(enterIcon.color.r, enterIcon.color.g, enterIcon.color.b, (alpha - 0.5f) * 2);
			}else{
				enterIcon.color = new Color(enterIcon.color.r, enterIcon.color.g, enterIcon.color.b, 0);
			}
			
			if (GameInputManager.actionButtonDown || GameInputManager.clicking) {
				// A choice is accepted only once the selector is fully visible, after half a
				// second, and when CheckEmotion allows that button. The chosen button is then
				// tinted and the input consumed.
				if (alpha > 0.99f) {
					if (selector.selectedButton >= 0 && t > 0.5f) {
						if (selector.CheckEmotion(selector.selectedButton)) {
							pressedEnter = true;
							selector.images [selector.selectedButton].color = new Color (0.2f, 0.6f, 1f);
							selected = selector.selectedButton;
							GameInputManager.actionButtonDown = false;
							GameInputManager.clicking = false;
						}
					}
				}
			}
			
			selector.alpha = alpha;
			
			yield return null;
		}

		if(voiceSource != null){
			Destroy(voiceSource);
		}

		selector.alpha = 0;
		mo.enabled = camEn;

		if(controllableMainChar){
			EnableMovement(true);
		}

		// The action is completed before a branch starts. Choices without an event just let this
		// event continue.
		a.completed = true;
		if(selected == 0){
			if(a.event1 != null){
				StopEvent();
				if(a.event1 is SubEvent){
					((SubEvent)a.event1).parent = a.scene;
				}
				a.event1.StartEvent();
			}
		}
		if(selected == 1){
			if(a.event2 != null){
				StopEvent();
				if(a.event2 is SubEvent){
					((SubEvent)a.event2).parent = a.scene;
				}
				a.event2.StartEvent();
			}
		}
		if(selected == 2){
			if(a.event3 != null){
				StopEvent();
				if(a.event3 is SubEvent){
					((SubEvent)a.event3).parent = a.scene;
				}
				a.event3.StartEvent();
			}
		}
		if(selected == 3){
			if(a.event4 != null){
				StopEvent();
				if(a.event4 is SubEvent){
					((SubEvent)a.event4).parent = a.scene;
				}
				a.event4.StartEvent();
			}
		}
		
		yield break;
	}

	//*1 - This method will simple wait for a time and then set completed as true */
	IEnumerator Wait (Action a) {
		// Uses scaled time, so a zero time scale pauses the wait.
		a.completed = false;
		yield return new WaitForSeconds (a.floatValue1);
		a.completed = true;
		yield break;
	}

	//*1 - This method wait for action button to be pressed then set completed as true */
	IEnumerator WaitForActionButton (Action a) {
		a.completed = false;
		bool wait = true;
		while (wait) {
			// The press is consumed, so the next waiting action needs a new one.
			if (GameInputManager.actionButtonDown) {
				GameInputManager.actionButtonDown = false;
				wait = false;
			} else {
				yield return null;
			}
		}
		a.completed = true;
		yield break;
	}

	//*1 - This method move the main camera */
	IEnumerator MoveCamera (Action a) {
		// Moves the camera to vector31 and quaternion1 (local to transform1 when set) over
		// floatValue1 seconds, with an optional delay and field of view. boolValue1 makes the
		// event wait for the move.
		a.completed = false;
		
		if (a.floatValue3 > 0) {
			if (!a.boolValue1) {
				a.completed = true;
			}
			yield return new WaitForSeconds (a.floatValue3);
		}
		
		Camera cam = Camera.main;
		
		MouseOrbit mo = cam.GetComponent<MouseOrbit> ();
		// In first-person view the player's move direction is first aligned with the camera, so
		// the player faces where the camera looked when control returns.
		if (ThirdPersonController.main != null && mo.firstView && mo.enabled == true) {
			Vector3 direction = cam.transform.forward;
			direction.y = ThirdPersonController.main.transform.forward.y;
			ThirdPersonController.main.moveDirection = direction.normalized;
			mo.firstView = false;
			mo.UpdateCharacter ();
			mo.firstView = true;
		}
		mo.enabled = false;
		
		Vector3 originalPosition;
		Quaternion originalRotation;
		if (a.transform1 != null) {
			// The start pose is taken in transform1's space, matching the local values the camera
			// has once it is parented below.
			originalPosition = a.transform1.InverseTransformPoint(cam.transform.position);
			originalRotation =  Quaternion.Inverse(a.transform1.rotation) * cam.transform.rotation;
		}else{
			originalPosition = cam.transform.position;
			originalRotation = cam.transform.rotation;
		}
		float originalFov = cam.fieldOfView;
		if (a.transform1 != null) {
			cam.transform.parent = a.transform1;
			if (a.floatValue1 > 0) {
				if (!a.boolValue1) {
					a.completed = true;
				}
				float t = 0;
				// The loop runs one extra second past floatValue1. The Lerp arguments clamp at 1,
				// so the path target stays at the end pose while the per-frame smoothing settles
				// the camera onto it.
				while (t < (a.floatValue1 + 1)) {

					cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, Vector3.Lerp (originalPosition, a.vector31, t / a.floatValue1), Time.deltaTime * 5);
					cam.transform.localRotation = Quaternion.Slerp (cam.transform.localRotation, Quaternion.Slerp (originalRotation, a.quaternion1, t / a.floatValue1), Time.deltaTime * 5);

					if (a.floatValue2 > 0) {
						cam.fieldOfView = Mathf.Lerp (cam.fieldOfView, Mathf.Lerp (originalFov, a.floatValue2, t / a.floatValue1), Time.deltaTime * 5);
					}
					t += Time.deltaTime;
					if (t >= a.floatValue1) {
						a.completed = true;
					}
					yield return null;
				}
				a.completed = true;
			}else{
				// A duration of zero or less jumps to the pose directly.
				a.completed = true;
				cam.transform.localPosition = a.vector31;
				cam.transform.localRotation = a.quaternion1;
				if (a.floatValue2 > 0) {
					cam.fieldOfView = a.floatValue2;
				}
			}
		} else {
			cam.transform.parent = null;
			if (a.floatValue1 > 0) {
				if (!a.boolValue1) {
					a.completed = true;
				}
				float t = 0;
				while (t < (a.floatValue1 + 1)) {

					cam.transform.position = Vector3.Lerp (cam.transform.position, Vector3.Lerp (originalPosition, a.vector31, t / a.floatValue1), Time.deltaTime * 9);
					cam.transform.rotation = Quaternion.Slerp (cam.transform.rotation, Quaternion.Slerp (originalRotation, a.quaternion1, t / a.floatValue1), Time.deltaTime * 9);

					if (a.floatValue2 > 0) {
						cam.fieldOfView = Mathf.Lerp (cam.fieldOfView, Mathf.Lerp (originalFov, a.floatValue2, t / a.floatValue1), Time.deltaTime * 9);
					}
					t += Time.deltaTime;
					if (t >= a.floatValue1) {
						a.completed = true;
					}
					yield return null;
				}
				a.completed = true;
			}else{
				a.completed = true;
				cam.transform.position = a.vector31;
				cam.transform.rotation = a.quaternion1;
				if (a.floatValue2 > 0) {
					cam.fieldOfView = a.floatValue2;
				}
			}
		}
		// Clears the shared references once the move ends.
		cameraMovement = null;
		cameraMovementScene = null;
		yield break;
	}

	public virtual void OnEventStart(){

	}

	public virtual void OnEventEnd(){
		
	}

	//*1 - This method move a character in the scene */
	IEnumerator MoveCharacter (Action a) {

		// Walks entity1 to the target: an optional turn animation and rotation come first, then a
		// position tween that eases in and drives the Speed animator parameter. boolValue1 allows
		// vertical movement, boolValue2 makes the event wait and boolValue3 skips turning.
		Entity ent = (Entity)a.entity1;
		Animator animator = ent.GetComponent<Animator>();
		Transform transform = ent.transform;
		CharacterController controller = ent.GetComponent<CharacterController>();

		Quaternion startRot = transform.rotation;

		Vector3 target;
		if(a.transform1 != null){
			target = a.transform1.TransformPoint(a.vector31);
		}else{
			target = a.vector31;
		}
		// Unless boolValue1 is set, the target keeps the entity's height, so the move stays on its
		// current level.
		if (!a.boolValue1) {
			target.y = transform.position.y;
		}

		Vector3 tarDir = target - transform.position;

		float angle = Vector3.Angle(tarDir, transform.forward);
		float dir =  ScriptedScene.AngleDir(transform.forward, tarDir, transform.up);
				
		bool turningAnimation = false;

		// The entity's own controller and state are saved once, before any override, so later
		// restores return to them.
		if(animator != null && ent.originalRealtimeAnimator == null){
			ent.originalRealtimeAnimator = animator.runtimeAnimatorController;
			ent.currentState = animator.GetCurrentAnimatorStateInfo(0);
		}

		// Turns of more than 5 degrees play turn_left or turn_right through the CustomAnimation
		// slot of a fresh override controller. That controller is built on the base controller,
		// even when the current one is already an override.
		if (angle > 5 && !a.boolValue3) {
			turningAnimation = true;
			AnimationClip turn;

			if(dir > 0){
				turn = (AnimationClip)Resources.Load("Animations/turn_left");
			}else{
				turn = (AnimationClip)Resources.Load("Animations/turn_right");
			}

			if(animator != null){

				RuntimeAnimatorController oldAnimator = animator.runtimeAnimatorController;
				var overrideController = oldAnimator as AnimatorOverrideController;
				if(overrideController != null){
					oldAnimator = overrideController.runtimeAnimatorController;
				}
				
				AnimatorOverrideController customAnimationController = new AnimatorOverrideController();
				customAnimationController.runtimeAnimatorController = oldAnimator;
				customAnimationController["CustomAnimation"] = turn;
				animator.runtimeAnimatorController = customAnimationController;
				animator.CrossFadeInFixedTime("CustomAnimation",0.2f);
			}
		}
		
		if (!a.boolValue2) {
			a.completed = true;
		}

		float time = 0;

		if (!a.boolValue3) {

			Vector3 targetEulerAngles = Quaternion.LookRotation (tarDir.normalized).eulerAngles;
			targetEulerAngles = new Vector3(targetEulerAngles.x, targetEulerAngles.y + a.floatValue2, targetEulerAngles.z);
			// Turning lasts 0.007 seconds per degree, so 90 degrees takes 0.63 seconds.
			// floatValue2 adds a yaw offset to the final facing.
			while (time < angle * 0.007) {
					
				time += Time.deltaTime;

				transform.rotation = Quaternion.Lerp (transform.rotation, Quaternion.Lerp (startRot, Quaternion.Euler(targetEulerAngles), time / (angle * 0.007f)), Time.deltaTime * 12);

					
				yield return null;
			}

			if(animator != null){
				animator.CrossFadeInFixedTime(ent.currentState.fullPathHash,0.2f);
			}

			transform.rotation = Quaternion.Euler(targetEulerAngles);
		}
		
		float dist = Vector3.Distance (transform.position, target);
		Vector3 startPos = transform.position;
		time = 0;
		float anSpeed = 0;
		// floatValue1 is the speed. The walk lasts dist times 0.5 / speed, plus 0.3 seconds, so 10
		// units at speed 2 take 2.8 seconds.
		while (time < (dist * (0.5f/a.floatValue1)) + 0.3f) {

			float inc;
			if(time > 1){
				inc = 1;
			}else if(time < 0.01f){
				inc = 0.01f;
			}else{
				inc = time;
			}
			// Time advances by the square root of elapsed time, clamped to 0.01..1, so movement
			// eases in during the first second and runs at full rate after it.
			time += Time.deltaTime * Mathf.Sqrt(inc);

			float rememberY = transform.position.y;
			Vector3 newPos = Vector3.Lerp (startPos, target, time / (dist * (0.5f/a.floatValue1)));
			
			if (!a.boolValue1) {
				newPos.y = rememberY;
			}
			
			// Animation speed heads toward speed squared above 1, toward 1 between 0.5 and 1, and
			// toward the square root of twice the speed below that. It falls to 0 in the last 0.1
			// seconds.
			if (time < (dist * (0.5f / a.floatValue1)) - 0.1f) {
				if (a.floatValue1 > 1) {
					anSpeed = Mathf.Lerp(anSpeed, a.floatValue1 * a.floatValue1, Time.deltaTime * 5);
				} else if (a.floatValue1 > 0.5f && a.floatValue1 <= 1) {
					anSpeed = Mathf.Lerp(anSpeed, 1, Time.deltaTime * 5);
				} else {
					anSpeed = Mathf.Lerp(anSpeed, Mathf.Sqrt(a.floatValue1 * 2), Time.deltaTime * 5);
				}
			} else {
				anSpeed = Mathf.Lerp(anSpeed, 0, Time.deltaTime * 7);				
			}

			if(animator != null && Time.deltaTime != 0){
				animator.SetFloat("Speed",anSpeed);
				if(ent.controller is ThirdPersonController){
					animator.SetFloat("Movement Y", anSpeed);
				}
			}

			if(controller != null){
				// With a CharacterController the step is scaled by the ease factor. Grounded moves
				// add a gravity push so the character stays on the floor.
				Vector3 aux = (newPos - ent.transform.position) * inc;
				if(!a.boolValue1){
					aux += (Physics.gravity * Time.deltaTime) * 10;
				}
				controller.Move(aux);
			}else{
				transform.position = Vector3.Lerp(transform.position, newPos, Time.deltaTime * 5);
			}

			yield return null;
		}

		if(animator != null){
			animator.SetFloat("Speed",0);
			if(ent.controller is ThirdPersonController){
				animator.SetFloat("Movement Y",0);
			}
		}

		// After a turn, the original controller is restored and the current state replayed at its
		// normalized time, so the animation continues without a jump.
		if(animator != null && turningAnimation){
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			animator.runtimeAnimatorController = ent.originalRealtimeAnimator;
			animator.Play(state.fullPathHash, 0, state.normalizedTime);
		}
		
		a.completed = true;
				
		// Clearing the entity's references tells later moves that nothing is running on it.
		ent.scriptedMovement = null;
		ent.scriptedMovementScene = null;
		yield break;
	}

	//*1 - This method rotate a character in the scene */
	IEnumerator RotateCharacter (Action a) {
		
		// Turns entity1 toward the target with the same timing and turn animation as
		// MoveCharacter, without moving it.
		Entity ent = (Entity)a.entity1;
		Animator animator = ent.GetComponent<Animator>();
		Transform transform = ent.transform;

		Quaternion startRot = transform.rotation;

		Vector3 target;
		if(a.transform1 != null){
			target = a.transform1.TransformPoint(a.vector31);
		}else{
			target = a.vector31;
		}
		if (!a.boolValue1) {
			target.y = transform.position.y;
		}
		Vector3 tarDir = target - transform.position;
		float angle = Vector3.Angle(tarDir, transform.forward);
		float dir =  ScriptedScene.AngleDir(transform.forward, tarDir, transform.up);
		
		if(animator != null && ent.originalRealtimeAnimator == null){
			ent.originalRealtimeAnimator = animator.runtimeAnimatorController;
			ent.currentState = animator.GetCurrentAnimatorStateInfo(0);
		}

		if (angle > 5 && !a.boolValue3) {
			AnimationClip turn;
			
			if(dir > 0){
				turn = (AnimationClip)Resources.Load("Animations/turn_left");
			}else{
				turn = (AnimationClip)Resources.Load("Animations/turn_right");
			}

			if(animator != null){
				RuntimeAnimatorController oldAnimator = animator.runtimeAnimatorController;
				var overrideController = oldAnimator as AnimatorOverrideController;
				if(overrideController != null){
					oldAnimator = overrideController.runtimeAnimatorController;
				}
				
				AnimatorOverrideController customAnimationController = new AnimatorOverrideController();
				customAnimationController.runtimeAnimatorController = oldAnimator;
				customAnimationController["CustomAnimation"] = turn;
				animator.runtimeAnimatorController = customAnimationController;
				animator.CrossFadeInFixedTime("CustomAnimation",0.2f);
			}
		}

		if (!a.boolValue2) {
			a.completed = true;
		}
		
		float time = 0;
		
		while (time < angle * 0.007) {
			
			time += Time.deltaTime;

			transform.rotation = Quaternion.Lerp (transform.rotation, Quaternion.Lerp (startRot, Quaternion.LookRotation (tarDir.normalized), time / (angle * 0.007f)), Time.deltaTime * 12);
			
			
			yield return null;
		}

		if(animator != null && !a.boolValue3){
			animator.CrossFadeInFixedTime(ent.currentState.fullPathHash,0.2f);
		}

		transform.rotation =  Quaternion.LookRotation (tarDir.normalized);
		
		if(animator != null && !a.boolValue3){
			// Waits for the crossfade back to finish before swapping the controller back.
			yield return new WaitForSeconds(0.2f);
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			animator.runtimeAnimatorController = ent.originalRealtimeAnimator;
			animator.Play(state.fullPathHash, 0, state.normalizedTime);
		}
		a.completed = true;
		yield break;
	}

	//*1 - This method launch an animation to a character reading from her script or from the animation */
	IEnumerator Animate (Action a) {
		// Plays animation1 on entity1 through the CustomAnimation override slot, or on a legacy
		// Animation component when there is no Animator. With floatValue1 above 0, the Animator is
		// returned to its saved state after that many seconds.
		Entity ent = (Entity)a.entity1;
		Animator animator = ent.GetComponent<Animator>();
		Animation anim = ent.GetComponent<Animation>();

		if(animator != null && ent.originalRealtimeAnimator == null){
			ent.originalRealtimeAnimator = animator.runtimeAnimatorController;
			ent.currentState = animator.GetCurrentAnimatorStateInfo(0);
		}

		if (animator != null) {

			RuntimeAnimatorController oldAnimator = animator.runtimeAnimatorController;
			var overrideController = oldAnimator as AnimatorOverrideController;
			if(overrideController != null){
				oldAnimator = overrideController.runtimeAnimatorController;
			}

			AnimatorOverrideController customAnimationController = new AnimatorOverrideController();
			customAnimationController.runtimeAnimatorController = oldAnimator;
			customAnimationController["CustomAnimation"] = a.animation1;
			animator.runtimeAnimatorController = customAnimationController;

			float fadeTime = a.floatValue2;
			// The fade time is kept at 0.004 seconds or more, so a zero setting still crossfades.
			if(fadeTime < 0.004){
				fadeTime = 0.004f;
			}

			animator.CrossFadeInFixedTime("CustomAnimation",fadeTime);
			if(!a.boolValue1){
				a.completed = true;
			}
			
			if (a.floatValue1 > 0) {
				yield return new WaitForSeconds (a.floatValue1);
				if(animator != null){
					animator.CrossFadeInFixedTime(ent.currentState.fullPathHash,fadeTime);
					yield return new WaitForSeconds(fadeTime);
					AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
					animator.runtimeAnimatorController = ent.originalRealtimeAnimator;
					animator.Play(state.fullPathHash, 0, state.normalizedTime);
				}
			}
		} else if (anim != null) {
			
			// A legacy clip is added under its own name the first time, so Play can find it.
			if(anim.GetClip(a.animation1.name) == null){
				anim.AddClip(a.animation1, a.animation1.name);
			}
			anim.Play(a.animation1.name);
			if(!a.boolValue1){
				a.completed = true;
			}else{
				if (a.floatValue1 > 0) {
					yield return new WaitForSeconds (a.floatValue1);
				}
			}
		}else{
			Debug.LogError("No animator found!");
		}
		a.completed = true;
		yield break;
	}

	//*1 - This one stop an animation which player an entity */
	IEnumerator StopAnimation (Action a) {
		// Crossfades entity1 back to the state saved before its scripted animation, over
		// floatValue1 seconds (at least 0.004), then restores its original controller.
		Entity ent = (Entity)a.entity1;
		float fadeTime = a.floatValue1;
		if(fadeTime < 0.004){
			fadeTime = 0.004f;
		}

		Animator animator = ent.GetComponent<Animator>();
		if (animator != null) {


			animator.CrossFadeInFixedTime(ent.currentState.fullPathHash,fadeTime);
			yield return new WaitForSeconds(fadeTime);
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			animator.runtimeAnimatorController = ent.originalRealtimeAnimator;
			animator.Play(state.fullPathHash, 0, state.normalizedTime);
		}
		a.completed = true;
		yield break;
	}

	//*1 - This one walk gradually creates black bars at the edges of the screen */
	IEnumerator AppearLetterboxing (Action a) {
		ScriptedScene.CheckForCanvas ();
		GameObject top = UIObjectsContainer.main.LetterboxTopBlack;
		GameObject bottom = UIObjectsContainer.main.LetterboxBottomBlack;
		
		RectTransform topTransform = top.GetComponent<RectTransform> ();
		RectTransform bottomTransform = bottom.GetComponent<RectTransform> ();
		
		// The action completes at once. Both bars share one scale, which approaches 1 over one
		// second of smoothing and is then set exactly.
		a.completed = true;
		float t = 0;
		while (t < 1) {
			t += Time.deltaTime;
			topTransform.localScale = new Vector3 (1, Mathf.Lerp (topTransform.localScale.y, 1, Time.deltaTime * 5), 1);
			bottomTransform.localScale = topTransform.localScale;
			yield return null;
		}
		topTransform.localScale = new Vector3 (1, 1, 1);
		bottomTransform.localScale = topTransform.localScale;
		yield break;
	}

	//*1 - This one walk gradually removes black bars at the edges of the screen */
	IEnumerator RemoveLetterboxing (Action a) {
		ScriptedScene.CheckForCanvas ();
		GameObject top = UIObjectsContainer.main.LetterboxTopBlack;
		GameObject bottom = UIObjectsContainer.main.LetterboxBottomBlack;
		RectTransform topTransform = top.GetComponent<RectTransform> ();
		RectTransform bottomTransform = bottom.GetComponent<RectTransform> ();
		// The action completes at once, and the bars shrink to zero height the same way.
		a.completed = true;
		float t = 0;
		while (t < 1) {
			t += Time.deltaTime;
			topTransform.localScale = new Vector3 (1, Mathf.Lerp (topTransform.localScale.y, 0, Time.deltaTime * 5), 1);
			bottomTransform.localScale = topTransform.localScale;
			yield return null;
		}
		topTransform.localScale = new Vector3 (1, 0, 1);
		bottomTransform.localScale = topTransform.localScale;
		yield break;
	}

	/// <summary>
	/// Fades the full-screen color from opaque to clear over floatValue1 seconds of unscaled time,
	/// so it runs while the game is paused. boolValue1 makes the event wait.
	/// </summary>
	IEnumerator FadeIn(Action a){
		
		ScriptedScene.CheckForCanvas();
		if(!a.boolValue1){
			a.completed = true;
		}
		// Right after a level loads, the fade waits 0.2 seconds before starting.
		if(Time.timeSinceLevelLoad < 0.2f){
			yield return new WaitForSeconds(0.2f);
		}
		GameObject fade = UIObjectsContainer.main.Fade;
		RawImage fi = fade.GetComponent<RawImage>();
		float t = 0;
		// With a duration of zero or less the loop is skipped and the color jumps straight to its
		// end value; FadeOut and FadeToColor behave the same way.
		while( t < a.floatValue1){
			t += Time.unscaledDeltaTime;
			fi.color = new Color(a.color1.r, a.color1.g, a.color1.b, 1 - (t / a.floatValue1));
			
			
			yield return null;
		}
		fi.color = new Color(a.color1.r, a.color1.g, a.color1.b, 0);
		a.completed = true;
		yield break;
		
	}

	/// <summary>
	/// Fades the full-screen color from clear to opaque with color1, over floatValue1 unscaled
	/// seconds.
	/// </summary>
	IEnumerator FadeOut(Action a){
		
		ScriptedScene.CheckForCanvas();
		GameObject fade = UIObjectsContainer.main.Fade;
		RawImage fi = fade.GetComponent<RawImage>();
		if(!a.boolValue1){
			a.completed = true;
		}
		float t = 0;
		while( t < a.floatValue1){
			t += Time.unscaledDeltaTime;
			fi.color = new Color(a.color1.r, a.color1.g, a.color1.b, t / a.floatValue1);
			yield return null;
		}
		fi.color = new Color(a.color1.r, a.color1.g, a.color1.b, 1);
		a.completed = true;
		yield break;
		
	}

	/// <summary>
	/// Blends the full-screen color from color1 to color2 over floatValue1 unscaled seconds.
	/// </summary>
	IEnumerator FadeToColor(Action a){
		
		ScriptedScene.CheckForCanvas();
		GameObject fade = UIObjectsContainer.main.Fade;
		RawImage fi = fade.GetComponent<RawImage>();
		if(!a.boolValue1){
			a.completed = true;
		}
		float t = 0;
		while( t < a.floatValue1){
			t += Time.unscaledDeltaTime;
			fi.color = Color.Lerp(a.color1, a.color2, t / a.floatValue1);
			yield return null;
		}
		fi.color = a.color2;
		a.completed = true;
		yield break;
		
	}

	public static void ResetStaticVars() {

		// Statics outlive scene loads in Unity, so the shared coroutine handles, the blocking
		// event and the flags are cleared here together.
		SceneEvent.scriptRunning = null;
		SceneEvent.updated = false;
		SceneEvent.cameraMovement = null;
		SceneEvent.cameraMovementScene = null;
		SceneEvent.musicChange = null;
		SceneEvent.musicChangeScene = null;
		SceneEvent.dialogueCoroutine = null;
		SceneEvent.dialogueCoroutineScene = null;
		SceneEvent.loading = false;
	}

	/// <summary>
	/// Plays audio1 on the main camera's AudioSource at volume floatValue2. A different clip fades
	/// out the current one over floatValue1 seconds, then starts the new one at full volume
	/// (boolValue2) or fades it in. The same clip only fades to the new volume.
	/// </summary>
	IEnumerator StartMusic(Action a){

		
		if(!a.boolValue1){
			a.completed = true;
		}

		AudioSource cameraMusicSource = Camera.main.GetComponent<AudioSource>();

		float targetVolume = a.floatValue2;
		if(cameraMusicSource.clip == null || cameraMusicSource.clip != a.audio1){
			if (a.floatValue1 > 0) {

				if(cameraMusicSource.clip != null){
					float startVolume = cameraMusicSource.volume;
					float time = 0;
					while(time < a.floatValue1){
						time += Time.unscaledDeltaTime;
						cameraMusicSource.volume = Mathf.Lerp(startVolume, 0, time / a.floatValue1);
						yield return null;
					}
				}
				
				cameraMusicSource.Stop();
				cameraMusicSource.clip = a.audio1;
				if(a.boolValue2){
					cameraMusicSource.volume = targetVolume;
				}else{
					cameraMusicSource.volume = 0;
				}
				cameraMusicSource.Play();

				if(!a.boolValue2){
					float time = 0;
					while(time < a.floatValue1){
						time += Time.unscaledDeltaTime;
						cameraMusicSource.volume = Mathf.Lerp(0, targetVolume, time / a.floatValue1);
						yield return null;
					}
				}

			}else{
				cameraMusicSource.Stop();
				cameraMusicSource.clip = a.audio1;
				cameraMusicSource.volume = targetVolume;
				cameraMusicSource.Play();
			}
		}else{
			if (a.floatValue1 > 0) {

				if(cameraMusicSource.clip != null){
					float startVolume = cameraMusicSource.volume;
					float time = 0;
					while(time < a.floatValue1){
						time += Time.unscaledDeltaTime;
						cameraMusicSource.volume = Mathf.Lerp(startVolume, targetVolume, time / a.floatValue1);
						yield return null;
					}
				}else{
					cameraMusicSource.volume = targetVolume;
				}

			}else{
				cameraMusicSource.volume = targetVolume;
			}
		}

		a.completed = true;
		SceneEvent.musicChange = null;
		SceneEvent.musicChangeScene = null;
	}

	IEnumerator FadeMusic(Action a){


		if(!a.boolValue1){
			a.completed = true;
		}

		// Fades the camera music to silence over floatValue1 unscaled seconds and then clears its
		// clip. A zero duration clears it at once.
		AudioSource cameraMusicSource = Camera.main.GetComponent<AudioSource>();
		if(cameraMusicSource.clip != null){

			if (a.floatValue1 > 0) {
				float startVolume = cameraMusicSource.volume;
				float time = 0;
				while(time < a.floatValue1){
					time += Time.unscaledDeltaTime;
					cameraMusicSource.volume = Mathf.Lerp(startVolume, 0, time / a.floatValue1);
					yield return null;
				}

				cameraMusicSource.clip = null;
			}else{
				cameraMusicSource.clip = null;
			}
		}


		a.completed = true;
		SceneEvent.musicChange = null;
		SceneEvent.musicChangeScene = null;
	}

	public void StartEvent () {
		// Only sets running, so the next Run continues from the current action and skips condition
		// checks and random block selection.
		this.running = true;
	}

	public void StopEvent () {
		// Resets to the first action. Without looping the event is marked completed, so Run
		// ignores it until reset_event clears the flag.
		currentAction = 0;
		if(!looping){
			completed = true;
		}
		running = false;
		this.execNextAction = true;
		// The blocking slot is released only when this event holds it through lonelyRunning.
		if (this.lonelyRunning) {
			SceneEvent.scriptRunning = null;
		}
	}

	void OnDrawGizmosSelected () {
		this.DrawDefaultGizmos ();
	}

	// Draw gizmos for editor
	public void DrawDefaultGizmos () {
		// Draws editor gizmos for the actions' destinations: yellow arrows for character moves,
		// magenta arrows for rotations, blue frustums for camera poses and axis crosses for
		// teleports.
		int i = 0;
		Color backupCol = Gizmos.color;

		Dictionary<Transform, Vector3> characterPathStart = new Dictionary<Transform, Vector3>();

		for (i = 0; i < actions.Count; i++) {
			if (actions [i].type == Action.types.move_character) {
				if (actions [i].entity1 != null) {
					Vector3 end;
					if (actions[i].transform1 != null) {
						end = actions[i].transform1.TransformPoint(actions[i].vector31) + new Vector3 (0, 0.5f, 0);
					} else {
						end = actions [i].vector31 + new Vector3(0, 0.5f, 0);
					}
					Entity active = (Entity)actions [i].entity1;
	                Vector3 start = active.transform.position;
					// Later moves of the same entity start from the end of that entity's first
					// move, not from its current position.
					if (characterPathStart.ContainsKey(active.transform)) {
						start = characterPathStart[active.transform] - new Vector3(0, 0.5f, 0);
					}else{
						characterPathStart.Add(active.transform, end);
					}
	                Quaternion lookRot = Quaternion.LookRotation(end - start - new Vector3(0, 0.5f, 0));
	                Gizmos.color = Color.yellow;
					Gizmos.DrawLine (start + new Vector3(0, 0.5f, 0), end);
	                Gizmos.DrawLine (end, end + lookRot * new Vector3 (-0.2f, 0, -0.2f));
	                Gizmos.DrawLine (end, end + lookRot * new Vector3 (0.2f, 0, -0.2f));
				}
			}
			if (actions [i].type == Action.types.rotate_character) {
				if (actions [i].entity1 != null) {

					Vector3 end;
					if (actions[i].transform1 != null) {
						end = actions[i].transform1.TransformPoint(actions[i].vector31) + new Vector3(0, 0.5f, 0);
					} else {
						end = actions [i].vector31 + new Vector3(0, 0.5f, 0);
					}
					Vector3 start = ((Entity)actions[i].entity1).transform.position;
					Quaternion lookRot = Quaternion.LookRotation(end - start - new Vector3(0, 0.5f, 0));
					end = start + (lookRot * new Vector3(0, 0, 0.5f)) + new Vector3(0, 0.5f, 0);
					Gizmos.color = Color.magenta;
					Gizmos.DrawLine (start + new Vector3(0, 0.5f, 0), end);
					Gizmos.DrawLine (end, end + lookRot * new Vector3 (-0.2f, 0, -0.2f));
					Gizmos.DrawLine (end, end + lookRot * new Vector3 (0.2f, 0, -0.2f));
				}
			}
			if (actions [i].type == Action.types.move_camera) {
				Vector3 position;
				Quaternion rotation;
				if ( actions[i].transform1 != null) {
					position = actions[i].transform1.TransformPoint(actions[i].vector31);
					rotation = actions[i].transform1.rotation * actions[i].quaternion1;
				} else {
					position = actions[i].vector31;
					rotation = actions[i].quaternion1;
				}
				float fov = actions[i].floatValue2;
				// A field of view of 0 means the move keeps the camera's field of view, so the
				// frustum is drawn at 60 degrees with a 16:9 aspect.
				if (fov == 0) {
					fov = 60;
				}
				Matrix4x4 tmp = Gizmos.matrix;
				Gizmos.matrix = Matrix4x4.TRS( position, rotation, Vector3.one );
				Gizmos.color = new Color(0.0f, 0.55f, 0.8f);
				Gizmos.DrawFrustum (Vector3.zero, fov, 0.5f, 0.05f, 1.77777f);                
				Gizmos.matrix = tmp;
			}
			if (actions [i].type == Action.types.teleport) {
				Vector3 position;
				Quaternion rotation;
				if ( actions[i].transform1 != null) {
					position = actions[i].transform1.TransformPoint(actions[i].vector31);
					rotation = actions[i].transform1.rotation * actions[i].quaternion1;
				} else {
					position = actions[i].vector31;
					rotation = actions[i].quaternion1;
				}
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine (position, position + (rotation) * new Vector3(0, 0, 0.5f));
				Gizmos.color = Color.magenta;
				Gizmos.DrawLine (position, position + (rotation) * new Vector3(0, 0.5f, 0));
				Gizmos.DrawLine (position, position + (rotation) * new Vector3(0.5f, 0, 0));
				Gizmos.DrawLine (position, position + (rotation) * new Vector3(0, 0, -0.5f));
				Gizmos.DrawLine (position, position + (rotation) * new Vector3(0, -0.5f, 0));
				Gizmos.DrawLine (position, position + (rotation) * new Vector3(-0.5f, 0, 0));
			}
		}

		Gizmos.color = backupCol;
	}

	public void GoToLabel (string s) {
		int i;
		for (i = 0; i < actions.Count; i++) {
			// Labels match without regard to case. The loop does not stop at a match, so the last
			// matching label wins.
			if (actions [i].type == Action.types.label && actions [i].stringValue1.ToLower() == s.ToLower()) {
				currentAction = i;
				goingToLabel = true;
			}
		}
		// goingToLabel is cleared by Run before each execution, so this reports only a search in
		// that same pass that found nothing.
		if (!goingToLabel) {
			Debug.LogError ("Lable ''" + s + "'' not found");
		}
	}

	IEnumerator MessageBox(Action a){
		// Shows a translated message box with an optional image, waits for a press using unscaled
		// time and then hides it.
		a.completed = false;

		ScriptedScene.CheckForCanvas ();
		GameObject UIDialogue = UIObjectsContainer.main.messageBox.gameObject;
		UIDialogue.SetActive(true);
		
		float alpha = 0;
		float t = 0;
		
		bool pressedEnter = false;
		
		Text text = UIObjectsContainer.main.messageBoxText;
		Text title = UIObjectsContainer.main.messageBoxTitle;
		RawImage image = UIObjectsContainer.main.messageBoxImage;
		text.text = GlobalVariables.Translate(a.tempString2);
		// When the body text starts with &wdesc_, the title is shown as written, without
		// translation.
		if(!a.tempString2.StartsWith("&wdesc_")){
			title.text = GlobalVariables.Translate(a.tempString1);
		}else{
			title.text = a.tempString1;
		}
		image.enabled = a.texture1 != null;
		if(a.texture1 != null){
			image.texture = a.texture1;
		}
		
		PauseMenu.AddToLog(text.text, title.text);
		
		while (alpha >= 0 || !pressedEnter) {
			t += Time.unscaledDeltaTime;
			if (!pressedEnter) {
				alpha += Time.unscaledDeltaTime * 5;
				if (alpha > 1) {
					alpha = 1;
				}
			} else {
				alpha -= Time.unscaledDeltaTime * 3;
			}
			UIObjectsContainer.main.messageBox.alpha = alpha;
			
			if (GameInputManager.actionButtonDown || GameInputManager.skipping) {
				if (alpha > 0.5f) {
					pressedEnter = true;
					GameInputManager.actionButtonDown = false;
				}
			}
			
			yield return null;
			
		}
		UIDialogue.SetActive(false);
		a.completed = true;
		yield break;
	}

	IEnumerator Quake(Action a) {
		a.completed = false;

		// boolValue1 lets the event continue at once. The camera is shaken every frame for
		// floatValue2 seconds with floatValue1, and boolValue2 stops the shake afterwards.
		if(a.boolValue1){
			a.completed = true;
		}

		float t = 0;
		while(t < a.floatValue2){
			t += Time.deltaTime;
			MouseOrbit.Quake(a.floatValue1);
			yield return null;
		}
		if(a.boolValue2){
			MouseOrbit.StopQuake();
		}
		a.completed = true;
		yield break;
	}

	public static void EnableMovement(bool enable) {
		if (ThirdPersonController.main != null) {
			Entity ent = ThirdPersonController.main.entity;
			// Turning movement back on also stops any scripted move on the player and restores its
			// animator, so input does not fight the coroutine.
			if (ent.scriptedMovement != null && enable) {
				((SceneEvent)ent.scriptedMovementScene).StopCoroutine (ent.scriptedMovement);
				Animator animator = ent.GetComponent<Animator> ();
				if (animator != null && ent.originalRealtimeAnimator != null) {
					animator.runtimeAnimatorController = ent.originalRealtimeAnimator;
					animator.CrossFadeInFixedTime (ent.currentState.fullPathHash, 0);
				}
			}
		}
		
		GameInputManager.main.isControllable = enable;
	}
}
