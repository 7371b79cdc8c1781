/*
 * Drives one character in a Unity scene: it keeps the character's stats in a Parameters object,
 * moves and turns it during fights, eases the head toward a look target, fakes breathing by
 * scaling chest bones, swaps outfits and animator controllers, and raises stats on level-up. Start
 * caches the animator, the head and chest bones and the saved outfit, then sets up the first
 * experience goal for party members. Update reads fighting, battleMotion and HP each frame to
 * drive movement, stamina, MP and animator flags. LateUpdate runs after animation to override the
 * head and chest poses, then clamps HP, stamina and MP through CheckMax. Other scripts steer the
 * entity through public fields and calls such as Aim, GetAngry and LevelUp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Entity : MonoBehaviour
{
    /// <summary>
    /// A serializable stat block; because it is a class, parametersLink can make two entities hold
    /// the same instance, so a change made through either shows up in both.
    /// </summary>
    [System.Serializable]
    public class Parameters
    {
        /// <summary>
        /// Both HP fields default to the outer class's private defaultCurrentHP constant (512),
        /// which a nested class is allowed to read.
        /// </summary>
        [Header("HP")]
        public int currentHP = defaultCurrentHP;
        public int maxHP = defaultCurrentHP;
        /// <summary>
        /// Each Buff field multiplies the matching maximum; CheckMax caps the current value at the
        /// rounded product, e.g. maxHP 512 with maxHPBuff 1.5 caps currentHP at 768.
        /// </summary>
        public float maxHPBuff = 1.0f;

        [Header("Stamina")]
        public int currentStamina;
        public int maxStamina = 100;
        public float maxStaminaBuff = 1.0f;

        [Header("MP")]
        public int currentMP = 20;
        public int maxMP = 20;
        public float maxMPBuff = 1.0f;

        [Header("Parameters")]
        public int force = 20;
        public int defence = 20;
        public int magic = 20;
        public int magicDefence = 20;
        public int agility = 20;
        public int aim = 20;
        public int evasion = 20;

        public float fireBuff = 1f;
        public float iceBuff = 1f;
        public float thunderBuff = 1f;
        public float earthBuff = 1f;
        public float darknessBuff = 1f;
        public float lightBuff = 1f;

        [Header("Party related")]
        public int level = 1;
        public bool following = true;
        public bool canUseSwords = true;
        public bool canUseGuns = true;
        public bool canUseHDev = true;
        public List<string> licensedAbilities = new List<string>();

        [HideInInspector] public int outfit = 0;
        [HideInInspector] public int affection = 0;
        [HideInInspector] public float availableEXP = 0f;
        [HideInInspector] public float nextLevelEXP = 0f;
        [HideInInspector] public string key = "";
        [HideInInspector] public string weaponID = "";
        [HideInInspector] public int weaponAmmo = -1;
        [HideInInspector] public string lastSwordID = "";
        [HideInInspector] public bool replacePosRot = false;
        [HideInInspector] public Vector3 pos = Vector3.zero;
        [HideInInspector] public Quaternion rot = Quaternion.identity;

        /// <summary>
        /// Reports the maximum pools and base stats, not the current HP, MP or stamina.
        /// </summary>
        public override string ToString()
        {
            return "HP: " + maxHP +
                " MP: " + maxMP +
                " Stamina: " + maxStamina +
                " Force: " + force +
                " Defence: " + defence +
                " Magic: " + magic +
                " Magic defence: " + magicDefence +
                " Agility: " + agility +
                " Aim: " + aim +
                " Evasion: " + evasion;
        }

        /// <summary>
        /// The same ten values in the same order as ToString, separated by semicolons with a
        /// trailing one, e.g. "512; 20; 100; 20; 20; 20; 20; 20; 20; 20;" for the default values.
        /// </summary>
        public string ToCsv()
        {
            return maxHP +
                "; " + maxMP +
                "; " + maxStamina +
                "; " + force +
                "; " + defence +
                "; " + magic +
                "; " + magicDefence +
                "; " + agility +
                "; " + aim +
                "; " + evasion +
                ";";
        }
    }

    /// <summary>
    /// The live stats of this entity; Start replaces this with parametersLink's instance when a
    /// link is set.
    /// </summary>
    [HideInInspector] public Parameters parameters;
    /// <summary>
    /// Stat targets for level 100; LevelUp moves each chosen stat part of the way from parameters
    /// toward these values.
    /// </summary>
    [HideInInspector] public Parameters maxedParameters;
    [HideInInspector] public Entity parametersLink;

    public string charName = "???";

    [Header("A = party")]
    [Tooltip("space = not fighting\nA = party\nB = AI vs A & C & D\nC = AI vs B & D\nD = AI vs A & B & C")]
    public string team = "";

    public List<Emotion.types> emotions = new List<Emotion.types>();

    [HideInInspector] public int enemyIdentifier = -1;

    [Header("Party related")]
    public List<string> techniques = new List<string>();

    public Color representativeColor = Color.white;

    public bool canChangeWeapon = true;

    public bool checkForOutfits = false;
    /// <summary>
    /// -1 means no outfit is tracked yet; Start sets 0 (original clothes) when checkForOutfits is
    /// on, and ChangeOutfit stores the index after each change that succeeds.
    /// </summary>
    int currentOutfitIndex = -1;
    /// <summary>
    /// Cached by Start and restored when ChangeOutfit goes back to index 0.
    /// </summary>
    Avatar originalAvatar;

    Vector3 originalSwordBackPosition;
    Quaternion originalSwordBackRotation;

    [Header("Other fields")]
    public Texture2D icon;
    public bool persistent = false;

    public float swimHeight = 0.75f;

    [HideInInspector] public bool swimming = false;
    bool usingHDev = false;

    public int quickHitAnimation = -1;

    public MovementController controller;
    public CharacterController collider;

    bool replaceWeapon = false;
    float weaponChangeTime = 0f;

    public bool canDie = true;

    [HideInInspector] public bool multiplayer = false;

    [HideInInspector] public bool fighting = false;
    /// <summary>
    /// The previous frame's fighting value; Update compares against it to run its entry and exit
    /// steps once, then stores the current value at the end of the frame.
    /// </summary>
    bool wasFighting = false;

    [HideInInspector] public int playerID = -1;

    public Transform head;
    /// <summary>
    /// Set in Start to the head's third ancestor; while it is null, LateUpdate skips the breathing
    /// effect.
    /// </summary>
    Transform chest;
    /// <summary>
    /// The rest local position of the chest's parent, used as the base that the breathing offset is
    /// added to.
    /// </summary>
    Vector3 chestLocalPos;
    public float getHitAnimationFraction = 40f;
    public float breathIntensity = 1f;
    float breathSpeed = 1f;
    /// <summary>
    /// Start randomizes this together with breathTime, so characters don't breathe in step.
    /// </summary>
    float baseBreathSpeed = 2f;
    float breathTime = 0f;

    [HideInInspector] public Transform lookingTarget;
    Transform oldLookingTarget;
    /// <summary>
    /// Restarts at 0 when the look target changes and rises toward 1; it scales the head smoothing
    /// rate, so a new target is eased in.
    /// </summary>
    float lookFactor;

    [HideInInspector] public RuntimeAnimatorController originalRealtimeAnimator;
    public RuntimeAnimatorController battleRealtimeAnimator;

    [HideInInspector] public AnimatorStateInfo currentState;

    [HideInInspector] public Coroutine scriptedMovement;
    [HideInInspector] public Object scriptedMovementScene;

    /// <summary>
    /// The desired movement, written by other scripts during a fight; Update eases currentMotion
    /// toward it and zeroes it outside fights.
    /// </summary>
    [HideInInspector] public Vector3 battleMotion;
    [HideInInspector] public bool actionCompleted;
    [HideInInspector] public bool forceShowSword = false;

    Entity aimingEntity;
    float aimingEntityDistance;
    Coroutine action;
    bool physicalAttack = false;
    Entity attackingEntity;

    Vector3 currentMotion = Vector3.zero;
    Quaternion smoothedHeadRotation;

    /// <summary>
    /// randomMotion feeds the animator's Movement X and Y parameters while fighting; all three
    /// fields are reset outside fights.
    /// </summary>
    Vector2 trueRandomMotion = Vector2.zero;
    Vector2 randomMotion = Vector2.zero;
    float randomMotionTime = 1f;

    Vector2 randomLookDirection = new Vector2(0, 0);
    protected Quaternion startHeadRotation;

    protected Animator animator;

    [HideInInspector] public bool protecting = false;
    [HideInInspector] public bool shooting = false;
    bool leftMF = false;

    public bool customFlag1 = false;
    public bool customFlag2 = false;

    /// <summary>
    /// Countdown timers in seconds; because mpTime starts at 2, the first MP point outside a fight
    /// comes after two seconds and each later one after five.
    /// </summary>
    float shootTime;
    float shootRecoil;
    float aimingTime;
    float backwards;
    float staminaTime;
    float mpTime = 2f;

    const int defaultCurrentHP = 512;

    //Layers ids:
    //9 Characters Third Person
    //10 Characters First Person

    private void Start()
    {
        // Linking copies the reference, not the values, so from here on this entity reads and
        // writes the linked entity's Parameters.
        if (parametersLink != null)
        {
            parameters = parametersLink.parameters;
        }
        fighting = false;
        animator = GetComponent<Animator>();
        currentState = new AnimatorStateInfo();
        // The party check below compares team with "A", so upper-casing lets a lowercase value
        // from the inspector match.
        if (team.Length > 0)
        {
            team = team.ToUpper();
        }
        if (animator != null)
        {
            originalRealtimeAnimator = animator.runtimeAnimatorController;

            currentState = animator.GetCurrentAnimatorStateInfo(0);

            originalAvatar = animator.avatar;
        }
        if (head != null)
        {
            startHeadRotation = head.localRotation;
            // Five ancestors are required because the chest is the third one, and the breathing
            // code also moves the chest's parent and scales its grandparent.
            if (head.parent != null && head.parent.parent != null && head.parent.parent.parent != null && head.parent.parent.parent.parent != null && head.parent.parent.parent.parent.parent != null)
            {
                chest = head.parent.parent.parent;
                chestLocalPos = chest.parent.localPosition;
                baseBreathSpeed = Random.Range(1.8f, 2.2f);
                breathTime = Random.Range(-10f, 10f);
            }
        }
        if (collider == null)
        {
            collider = GetComponent<CharacterController>();
        }
        if (controller == null)
        {
            controller = GetComponent<MovementController>();
        }

        aimingEntity = null;
        oldLookingTarget = lookingTarget;
        wasFighting = fighting;

        protecting = false;
        shooting = false;
        actionCompleted = false;
        enemyIdentifier = -1;
        forceShowSword = false;

        // A party member still at level 1 with no goal set gets its first threshold,
        // NeededExpToLevel(1) = 50 experience.
        if (parameters.level <= 1 && parameters.nextLevelEXP <= 0f && team == "A")
        {
            parameters.nextLevelEXP = NeededExpToLevel(1);
        }

        // Marking the original clothes as worn first means ChangeOutfit hides them under the "Old
        // clothes" tag instead of destroying them.
        if (checkForOutfits)
        {
            currentOutfitIndex = 0;
            if (parameters.outfit != 0)
            {
                ChangeOutfit(parameters.outfit);
            }
        }
    }

    /// <summary>
    /// Runs the battle loop while fighting and the idle loop otherwise; wasFighting lets each
    /// branch do its entry or exit work once.
    /// </summary>
    private void Update()
    {
        if (fighting)
        {
            // On the first fighting frame Aiming is cleared; further down it is set again from the
            // current speed.
            if (!wasFighting)
            {
                if (animator != null)
                {
                    animator.SetBool("Aiming", false);
                }
            }

            // Regains one stamina point every 0.5 seconds, two per second; the upper cap is
            // applied by CheckMax in LateUpdate.
            staminaTime -= Time.deltaTime;
            if (staminaTime <= 0d)
            {
                parameters.currentStamina++;
                staminaTime = 0.5f;
            }

            // A downed entity stops moving and shooting, loses its stamina and has its collider
            // turned off.
            if (parameters.currentHP <= 0)
            {
                battleMotion = Vector3.zero;
                shooting = false;
                parameters.currentStamina = 0;
                collider.enabled = false;
            }

            // Eases toward battleMotion at a rate of 7 per second, so at 60 fps a sudden change is
            // about 11% applied after one frame.
            currentMotion = Vector3.Lerp(currentMotion, battleMotion, Time.deltaTime * 7f);
            // Above 0.2 the entity turns toward its motion; when nearly still it turns toward its
            // target, flattened to the horizontal plane so the body does not tilt.
            if (currentMotion.magnitude > 0.2)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(currentMotion), 10f * Time.deltaTime);
            }
            else
            {
                if (aimingEntity != null && parameters.currentHP > 0 && aimingEntity != this)
                {
                    Vector3 h = aimingEntity.transform.position - transform.position;
                    h = new Vector3(h.x, 0f, h.z);
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(h), 7f * Time.deltaTime);
                }
            }
            if (collider != null)
            {
                if (collider.enabled)
                {
                    // Only half of the motion vector is applied as velocity, and gravity is added
                    // each frame, which keeps pushing the controller down.
                    collider.Move((currentMotion / 2f + Physics.gravity) * Time.deltaTime);
                }
            }

            if (animator != null)
            {
                animator.SetFloat("Speed", currentMotion.magnitude);
                animator.SetFloat("Movement X", randomMotion.x);
                animator.SetFloat("Movement Y", randomMotion.y);
                // Aiming is on whenever speed is below 1, so the pose switches to aiming as the
                // entity slows down.
                if (currentMotion.magnitude >= 1f)
                {
                    animator.SetBool("Aiming", false);
                }
                else
                {
                    animator.SetBool("Aiming", true);
                }
            }

            usingHDev = false;
        }
        else
        {
            // On the first frame after a fight, Aiming is cleared, a downed entity's collider
            // stays off and the target is dropped.
            if (wasFighting)
            {
                if (animator != null)
                {
                    animator.SetBool("Aiming", false);
                }
                if (parameters.currentHP <= 0)
                {
                    collider.enabled = false;
                }
                aimingEntity = null;
            }
            // MP comes back only outside fights, while alive and while the pause menu is closed:
            // one point every five seconds, then clamped by CheckMax.
            if (parameters.currentHP > 0 && !PauseMenu.paused)
            {
                mpTime -= Time.deltaTime;
            }
            if (mpTime <= 0d)
            {
                parameters.currentMP++;
                mpTime = 5.0f;
                CheckMax();
            }

            // Outside fights all battle movement decays to zero and stamina is held at 0 with a
            // 0.1 second timer, so the first stamina point comes 0.1 seconds into the next fight.
            battleMotion = Vector3.zero;
            currentMotion = Vector3.Lerp(currentMotion, Vector3.zero, Time.deltaTime * 7f);
            trueRandomMotion = Vector2.zero;
            randomMotion = Vector2.zero;
            randomMotionTime = 2f;

            protecting = false;
            shooting = false;

            parameters.currentStamina = 0;
            staminaTime = 0.1f;

            if (animator != null && animator.enabled)
            {
                animator.SetBool("UsingHDev", usingHDev);
            }
        }
        if (animator != null && animator.enabled)
        {
            // Dead is raised only when canDie is set, so an entity that cannot die keeps its
            // normal animations at 0 HP.
            animator.SetBool("Dead", parameters.currentHP <= 0 && canDie);
            animator.SetBool("Blocking", protecting && fighting);
        }
        // While fighting, the collider follows HP every frame, so it turns back on once HP rises
        // above 0.
        if (collider != null)
        {
            if (fighting)
            {
                collider.enabled = (parameters.currentHP > 0);
            }
        }

        wasFighting = fighting;
    }

    /// <summary>
    /// Runs after the animator has posed the skeleton, so the head and chest changes made here
    /// override the animation for this frame.
    /// </summary>
    private void LateUpdate()
    {
        float headAngle = 0f;

        if (lookingTarget != oldLookingTarget)
        {
            lookFactor = 0f;
            oldLookingTarget = lookingTarget;
        }
        else
        {
            // At a rate of 7 per second, lookFactor is about 0.71 after ten frames at 60 fps.
            if (lookFactor < 1)
            {
                lookFactor = Mathf.Lerp(lookFactor, 1f, Time.deltaTime * 7f);
            }
        }
        if (lookingTarget != null && head != null)
        {
            headAngle = Vector3.Angle((lookingTarget.position - head.position), transform.forward);
        }

        // The head only tracks targets within 85 degrees of the body's forward direction; beyond
        // that it falls back to the animated pose.
        if (lookingTarget != null && headAngle < 85f && head != null)
        {
            Vector3 targetDirection = lookingTarget.position - head.position;
            // Points the head at the target using its parent's up vector as up, then adds a fixed
            // 34 degree offset to the X Euler angle.
            head.rotation = Quaternion.Euler(Quaternion.LookRotation(targetDirection, head.parent.up).eulerAngles + new Vector3(34, 0, 0));
            // smoothedHeadRotation carries the smoothed head pose across frames. The animator
            // rewrites the head every frame, so blending from the previous pose is what keeps the
            // motion smooth. lookFactor scales the rate, so a new target starts from no blending.
            smoothedHeadRotation = Quaternion.Slerp(smoothedHeadRotation, head.localRotation, Time.deltaTime * 5f * lookFactor);
            head.localRotation = smoothedHeadRotation;
        }
        else if (head != null)
        {
            // With no target, the smoothed pose follows the animator's head pose, or the rest
            // rotation from Start when the animator is off.
            if (animator != null && animator.enabled)
            {
                smoothedHeadRotation = Quaternion.Slerp(smoothedHeadRotation, head.localRotation, Time.deltaTime * 5f * lookFactor);
            }
            else
            {
                smoothedHeadRotation = Quaternion.Slerp(smoothedHeadRotation, startHeadRotation, Time.deltaTime * 5f * lookFactor);
            }
            head.localRotation = smoothedHeadRotation;
        }

        // breath swings between 1 - breathIntensity and 1 + breathIntensity; with an intensity of
        // 1 it runs from 0 to 2.
        if (chest != null)
        {
            if (breathIntensity > 0)
            {
                // Breathing speeds up quickly toward 2.3 in a fight and slows gently back to 1
                // afterwards.
                if (fighting)
                {
                    breathSpeed = Mathf.Lerp(breathSpeed, 2.3f, Time.deltaTime * 2f);
                }
                else
                {
                    breathSpeed = Mathf.Lerp(breathSpeed, 1f, Time.deltaTime * 0.1f);
                }
                breathTime += Time.deltaTime * baseBreathSpeed * breathSpeed;
                float breath = 1.0f + Mathf.Cos(breathTime) * breathIntensity;

                if (usingHDev)
                {
                    breath *= 0.2f;
                }

                // The grandparent widens while the chest narrows by the same amount, e.g. at
                // breath 2 the grandparent's X scale is 1.05 and the chest's is 0.95, and the
                // chest's parent moves up 0.01 and 0.008 along local Z.
                chest.parent.parent.localScale = new Vector3(1.0f + breath * 0.025f, 1.0f, 1.0f + breath * 0.03f);
                chest.localScale = new Vector3(1.0f - breath * 0.025f, 1.0f, 1.0f - breath * 0.03f);
                chest.parent.localPosition = chestLocalPos + new Vector3(0.0f, breath * 0.005f, breath * 0.004f);
            }
        }

        // Clamping every frame brings values that other scripts changed back into range before the
        // next Update.
        CheckMax();
    }

    /// <summary>
    /// Fills in the missing parts of a character: the controller reference, a CharacterController
    /// when none exists, the head, jaw and eye bones found by name, and MouthMovement and
    /// EyeRotation components. Only null references are filled, so values already set are kept.
    /// Start derives the chest from head, so breathing works only if head is set before Start runs.
    /// </summary>
    public void Initialize()
    {
        MovementController mc = gameObject.GetComponent<MovementController>();
        if (controller == null)
        {
            if (mc != null)
            {
                controller = mc;
            }
        }

        CharacterController cc = gameObject.GetComponent<CharacterController>();
        if (cc == null)
        {
            // A new controller gets a capsule 1.2 units tall with radius 0.25, centred at 0.65, so
            // its base sits 0.05 above the object's origin.
            cc = gameObject.AddComponent<CharacterController>();

            cc.slopeLimit = 45f;
            cc.stepOffset = 0.3f;
            cc.skinWidth = 0.08f;
            cc.center = new Vector3(0f, 0.65f, 0f);
            cc.radius = 0.25f;
            cc.height = 1.2f;
        }
        if (collider == null)
        {
            collider = cc;
        }

        if (head == null)
        {
            // With no head assigned, the neck03 bone is used as the head.
            head = RecursiveFindChild(gameObject.transform, "neck03");
        }
        if(head != null)
        {
            Transform jaw = RecursiveFindChild(head, "jaw");
            if (jaw != null)
            {
                MouthMovement mm = jaw.GetComponent<MouthMovement>();
                if (mm == null)
                {
                    mm = jaw.gameObject.AddComponent<MouthMovement>();
                }
                if (mm.head == null)
                {
                    mm.head = head;
                }
            }

            // The left eye carries the EyeRotation; the right eye and the four eyelid bones are
            // wired into it by name.
            Transform eyeL = RecursiveFindChild(head, "eye.L");
            if (eyeL != null)
            {
                EyeRotation er = eyeL.GetComponent<EyeRotation>();
                if(er == null)
                {
                    er = eyeL.gameObject.AddComponent<EyeRotation>();
                }
                if(er.otherEye == null)
                {
                    er.otherEye = RecursiveFindChild(head, "eye.R");
                }
                if(er.entity == null)
                {
                    er.entity = this;
                }
                if(er.upperEyelid1 == null)
                {
                    er.upperEyelid1 = RecursiveFindChild(head, "orbicularis03.L");
                }
                if (er.upperEyelid2 == null)
                {
                    er.upperEyelid2 = RecursiveFindChild(head, "orbicularis03.R");
                }
                if (er.lowerEyelid1 == null)
                {
                    er.lowerEyelid1 = RecursiveFindChild(head, "orbicularis04.L");
                }
                if (er.lowerEyelid2 == null)
                {
                    er.lowerEyelid2 = RecursiveFindChild(head, "orbicularis04.R");
                }
            }
        }

        if (controller is ThirdPersonController)
        {
            gameObject.layer = 9;
        }
        else
        {
            gameObject.layer = 10;
        }
    }

    /// <summary>
    /// A breadth-first search that includes aParent itself, so when names repeat the match nearest
    /// the top wins; it returns null when no transform in the tree has that name.
    /// </summary>
    public static Transform RecursiveFindChild(Transform aParent, string aName)
    {
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue(aParent);
        while (queue.Count > 0)
        {
            var c = queue.Dequeue();
            if (c.name == aName)
                return c;
            foreach (Transform t in c)
                queue.Enqueue(t);
        }
        return null;
    }

    /// <summary>
    /// A breadth-first walk that sets the layer on aParent and on every descendant.
    /// </summary>
    public static Transform RecursiveSetLayer(Transform aParent, int layer)
    {
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue(aParent);
        while (queue.Count > 0)
        {
            var c = queue.Dequeue();
            c.gameObject.layer = layer;
            foreach (Transform t in c)
                queue.Enqueue(t);
        }
        return null;
    }

    //index 0 = original clothes, the rest are alt clothes
    public void ChangeOutfit(int index)
    {
        // Outfit prefabs are loaded from Resources as Outfits/<charName>$<index>, e.g.
        // Outfits/Guard$2 for charName Guard and index 2.
        GameObject outfit = (GameObject)Resources.Load("Outfits/" + charName + "$" + index, typeof(GameObject));

        // Going back to index 0 from another outfit shows the leaf children tagged "Old clothes"
        // again and destroys all other leaf children; children that have children of their own are
        // never touched.
        if(index == 0 && currentOutfitIndex != 0)
        {
            foreach (Transform child in transform)
            {
                if (child.childCount <= 0)
                {
                    if (child.gameObject.CompareTag("Old clothes"))
                    {
                        child.gameObject.SetActive(true);
                    }
                    else
                    {
                        Destroy(child.gameObject);
                    }
                }
            }
            // Restores the avatar cached in Start and rebinds, so the animator maps to this
            // skeleton again.
            if (animator != null)
            {
                animator.avatar = originalAvatar;
                animator.Rebind();
            }
            parameters.outfit = index;
            currentOutfitIndex = index;
        }
        else
        {
            // Every other request, including index 0 while already at 0, needs a prefab with an
            // Entity component; without one nothing changes.
            if (outfit != null)
            {
                Entity outfitEntity = outfit.GetComponent<Entity>();
                if (outfitEntity != null)
                {
                    foreach (Transform child in transform)
                    {
                        if (child.childCount <= 0)
                        {
                            // Leaving the original clothes tags and hides them so that index 0 can
                            // restore them; leaving an alternative outfit destroys its pieces
                            // instead.
                            if (currentOutfitIndex == 0)
                            {
                                child.gameObject.tag = "Old clothes";
                                child.gameObject.SetActive(false);
                            }
                            else
                            {
                                if (!child.gameObject.CompareTag("Old clothes"))
                                {
                                    Destroy(child.gameObject);
                                }
                            }
                        }
                    }
                    foreach (Transform child in outfit.transform)
                    {
                        if (child.childCount <= 0)
                        {
                            // Only the prefab's leaf children are copied under this entity, each
                            // with its local position, rotation and scale.
                            GameObject newObject = Instantiate(child.gameObject, transform);
                            newObject.transform.localPosition = child.localPosition;
                            newObject.transform.localRotation = child.localRotation;
                            newObject.transform.localScale = child.localScale;

                            SkinnedMeshRenderer meshrend = newObject.GetComponent<SkinnedMeshRenderer>();
                            if (meshrend != null)
                            {
                                // Skinned meshes are rebound by bone name to this entity's
                                // skeleton so they deform with its animation; a name that isn't
                                // found leaves that bone slot null and logs an error.
                                Transform[] newBones = new Transform[meshrend.bones.Length];
                                for (int q = 0; q < meshrend.bones.Length; q++)
                                {
                                    string s = meshrend.bones[q].name;
                                    newBones[q] = RecursiveFindChild(transform, s);
                                    if (newBones[q] == null)
                                    {
                                        Debug.LogError("Bone ''" + s + "'' non found!");
                                    }
                                }
                                meshrend.bones = newBones;
                                meshrend.rootBone = RecursiveFindChild(transform, meshrend.rootBone.name);
                            }
                        }
                    }
                    // Takes the avatar from the prefab's animator, when it has one, and rebinds.
                    if (animator != null)
                    {
                        Animator anim = outfitEntity.GetComponent<Animator>();
                        if (anim != null)
                        {
                            animator.avatar = anim.avatar;
                            animator.Rebind();
                        }
                    }
                    parameters.outfit = index;
                    currentOutfitIndex = index;
                }
            }
        }
    }

    /// <summary>
    /// The experience threshold is 50 * level^1.7 rounded to a whole number, e.g. level 1 gives 50
    /// and level 2 gives 162; a result of 0, as for level 0, is raised to 1.
    /// </summary>
    public static float NeededExpToLevel(int level)
    {
        float exp = Mathf.RoundToInt(50f * Mathf.Pow(level, 1.7f));
        if(exp == 0f)
        {
            exp = 1f;
        }
        return exp;
    }

    public void SetAnimator(RuntimeAnimatorController anc)
    {
        animator.runtimeAnimatorController = anc;
    }

    public void SetBattleAnimator()
    {
        if (battleRealtimeAnimator != null)
        {
            if (battleRealtimeAnimator != animator.runtimeAnimatorController)
            {
                animator.SetFloat("Speed", 0f); //Conflicts
                animator.runtimeAnimatorController = battleRealtimeAnimator;
            }
        }
    }

    /// <summary>
    /// Restores the original controller after a 3 second delay through RevertAnimatorCoroutine; the
    /// comparison is made at call time, so each call within that delay starts its own coroutine.
    /// </summary>
    public void RevertAnimator()
    {
        if (originalRealtimeAnimator != null)
        {
            if (originalRealtimeAnimator != animator.runtimeAnimatorController)
            {
                StartCoroutine(RevertAnimatorCoroutine());
            }
        }
    }

    IEnumerator RevertAnimatorCoroutine()
    {
        yield return new WaitForSeconds(3f);

        animator.runtimeAnimatorController = originalRealtimeAnimator;
    }

    public bool IsUsingHDev()
    {
        return usingHDev;
    }

    /// <summary>
    /// Keeps current HP, stamina and MP between 0 and the rounded buffed maximum, e.g. maxStamina
    /// 100 with maxStaminaBuff 1.25 caps stamina at 125; a negative value becomes 0 without the cap
    /// being checked.
    /// </summary>
    void CheckMax()
    {
        if (parameters.currentHP < 0)
        {
            parameters.currentHP = 0;
        }
        else
        {
            if (parameters.currentHP > parameters.maxHP * parameters.maxHPBuff)
            {
                parameters.currentHP = Mathf.RoundToInt(parameters.maxHP * parameters.maxHPBuff);
            }
        }

        if (parameters.currentStamina < 0)
        {
            parameters.currentStamina = 0;
        }
        else
        {
            if (parameters.currentStamina > parameters.maxStamina * parameters.maxStaminaBuff)
            {
                parameters.currentStamina = Mathf.RoundToInt(parameters.maxStamina * parameters.maxStaminaBuff);
            }
        }

        if (parameters.currentMP < 0)
        {
            parameters.currentMP = 0;
        }
        else
        {
            if (parameters.currentMP > parameters.maxMP * parameters.maxMPBuff)
            {
                parameters.currentMP = Mathf.RoundToInt(parameters.maxMP * parameters.maxMPBuff);
            }
        }
    }

    void takeHit(float enemyStrength, int isMagic, string source)
    {
        return;
    }

    void visualTakeHit(float enemyStrength, int isMagic, string source)
    {
        return;
    }

    void jump()
    {
        return;
    }

    public void GetAngry(Entity e, float probability)
    {
        // The target is replaced only when e is null, e is already the target, or the roll falls
        // below probability. Otherwise the current target is kept.
        if (e == null || aimingEntity == e || Random.Range(0.0f, 1.0f) < probability)
        {
            aimingEntity = e;
        }
    }
    /// <summary>
    /// Plays GetHit unless protecting; when the attacker is the current target, the entity first
    /// snaps to face it on the horizontal plane.
    /// </summary>
    public void GetHitAnimation(Entity e)
    {
        if (animator != null)
        {
            if (!protecting)
            {
                if (aimingEntity == e)
                {
                    Vector3 targetPosition = e.transform.position - transform.position;
                    targetPosition = new Vector3(targetPosition.x, 0.0f, targetPosition.z);
                    transform.rotation = Quaternion.LookRotation(targetPosition);
                }
                animator.SetTrigger("GetHit");
            }
        }
    }

    public void Aim(Entity e)
    {
        aimingEntity = e;
    }

    public void ClearAim()
    {
        aimingEntity = null;
    }

    public bool isAlive()
    {
        if (parameters.currentHP <= 0)
        {
            return false;
        }
        else { return true; }
    }

    public void PlayFootstep()
    {
        return;
    }

    public bool IsAiming()
    {
        return (aimingEntity != null);
    }

    public Entity GetAimingEntity()
    {
        return aimingEntity;
    }

    /// <summary>
    /// Raises level to toLevel, or to the next level by default, and moves a seeded random subset
    /// of stats toward maxedParameters; it returns false when toLevel is at or below the current
    /// level or above 100.
    /// </summary>
    public bool LevelUp(int toLevel = -1)
    {
        if (toLevel < 0)
        {
            toLevel = parameters.level + 1;
        }
        else
        {
            if (toLevel <= parameters.level)
            {
                return false;
            }
        }

        int maxLevel = 100;
        float progress;
        // progress is the share of the remaining gap to close, e.g. level 1 to 2 gives 1 / 98 ≈
        // 0.0102, so maxHP 512 with a maxed value of 2000 becomes round(512 + 1488 * 0.0102) =
        // 527. Mathf.Lerp clamps progress at 1, so large jumps near level 100 reach the maxed
        // values.
        if (toLevel < maxLevel)
        {
            progress = (toLevel - parameters.level) / (float)(maxLevel - toLevel);
        }
        else if (toLevel == maxLevel)
        {
            progress = 1;
        }
        else {
            return false;
        }

        // Seeding from charName and toLevel makes the stat picks repeat for the same name and
        // level; it also resets the shared UnityEngine.Random state that other code draws from.
        Random.InitState(charName.GetHashCode() + 100 + toLevel);
        
        // The integer Range excludes its upper bound: mainStat picks HP, defence or magic defence
        // for 0, 1 and 2; otherStat picks HP and force for 0 or magic for 1; mainSpeedOrAim picks
        // force, stamina or agility for -1, 0 and 1; otherSpeedOrAim picks force, aim or evasion.
        // Reaching level 100 raises every stat.
        int mainStat = Random.Range(0, 3);
        int otherStat = Random.Range(0, 2);
        int mainSpeedOrAim = Random.Range(-1, 2);
        int otherSpeedOrAim = Random.Range(-1, 2);

        if(mainStat == 0 || otherStat == 0 || toLevel == maxLevel)
        {
            // Each stat only goes up: the lerped value replaces the current one only when it is
            // larger.
            int HP = Mathf.RoundToInt(Mathf.Lerp(parameters.maxHP, maxedParameters.maxHP, progress));
            if(parameters.maxHP < HP)
            {
                parameters.maxHP = HP;
            }
        }
        if (mainSpeedOrAim == 0 || toLevel == maxLevel)
        {
            int stamina = Mathf.RoundToInt(Mathf.Lerp(parameters.maxStamina, maxedParameters.maxStamina, progress));
            if (parameters.maxStamina < stamina)
            {
                parameters.maxStamina = stamina;
            }
        }
        if(otherStat == 0 || mainSpeedOrAim == -1 || otherSpeedOrAim == -1 || toLevel == maxLevel)
        {
            int force = Mathf.RoundToInt(Mathf.Lerp(parameters.force, maxedParameters.force, progress));
            if (parameters.force < force)
            {
                parameters.force = force;
            }
        }
        if(mainStat == 1 || toLevel == maxLevel)
        {
            int defence = Mathf.RoundToInt(Mathf.Lerp(parameters.defence, maxedParameters.defence, progress));
            if (parameters.defence < defence)
            {
                parameters.defence = defence;
            }
        }
        if(otherStat == 1  || toLevel == maxLevel)
        {
            int magic = Mathf.RoundToInt(Mathf.Lerp(parameters.magic, maxedParameters.magic, progress));
            if (parameters.magic < magic)
            {
                parameters.magic = magic;
            }
        }
        if(mainStat == 2 || toLevel == maxLevel)
        {
            int magicDefence = Mathf.RoundToInt(Mathf.Lerp(parameters.magicDefence, maxedParameters.magicDefence, progress));
            if (parameters.magicDefence < magicDefence)
            {
                parameters.magicDefence = magicDefence;
            }
        }
        if (otherSpeedOrAim == 0 || toLevel == maxLevel)
        {
            int aim = Mathf.RoundToInt(Mathf.Lerp(parameters.aim, maxedParameters.aim, progress));
            if (parameters.aim < aim)
            {
                parameters.aim = aim;
            }
        }
        if (mainSpeedOrAim == 1 || toLevel == maxLevel)
        {
            int agility = Mathf.RoundToInt(Mathf.Lerp(parameters.agility, maxedParameters.agility, progress));
            if (parameters.agility < agility)
            {
                parameters.agility = agility;
            }
        }
        if(otherSpeedOrAim == 1 || toLevel == maxLevel)
        {
            int evasion = Mathf.RoundToInt(Mathf.Lerp(parameters.evasion, maxedParameters.evasion, progress));
            if (parameters.evasion < evasion)
            {
                parameters.evasion = evasion;
            }
        }

        parameters.level = toLevel;

        return true;
    }

    /// <summary>
    /// Plays the clip at the entity's current position through ScriptedScene.
    /// </summary>
    public void PlaySound(AudioClip audioClip)
    {
        ScriptedScene.PlayClipAtPoint(audioClip, transform.position, false, 1);
    }
}
