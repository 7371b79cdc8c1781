using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class CharacterTests : WorldTest
{
    // Five bones above the head "neck03", and the face under it.
    static Entity Rig(string name)
    {
        var e = new GameObject(name).AddComponent<Entity>();
        e.charName = name;
        Transform t = e.transform;
        // t is reassigned to each new bone, so the six names form one chain; with the 0.25 step
        // from Bone, neck03 ends 1.5 above the rig's root (6 × 0.25).
        foreach (string bone in "Armature hips spine chest neck neck03".Split(' '))
        {
            t = Bone(t, bone);
        }
        // These hang directly under neck03 as siblings, 1.75 above the root; the tests reach them
        // by name through Find.
        foreach (string bone in "jaw eye.L eye.R orbicularis03.L orbicularis03.R orbicularis04.L orbicularis04.R".Split(' '))
        {
            Bone(t, bone);
        }
        return e;
    }

    static Transform Bone(Transform parent, string name)
    {
        var b = new GameObject(name).transform;
        // The object is parented before its local offset is set, so the 0.25 step up is measured
        // from the parent's pose, whatever world pose SetParent kept.
        b.SetParent(parent);
        b.localPosition = new Vector3(0, 0.25f, 0);
        return b;
    }

    static Transform Find(Component c, string name)
    {
        // As the search test shows, RecursiveFindChild can return the start transform itself and
        // prefers a direct child over a deeper one with the same name.
        return Entity.RecursiveFindChild(c.transform, name);
    }

    static float Turn(Quaternion a)
    {
        // With one argument this measures the turn away from identity, which is the rest local
        // rotation of every bone built by Bone.
        return Turn(a, Quaternion.identity);
    }

    static float Turn(Quaternion a, Quaternion b)
    {
        // The w of the relative quaternion is cos(θ/2), so θ = 2·acos(|w|) radians, and times
        // 180/π that is acos·360/π. Abs treats q and −q as one rotation, and Min(1, ...) keeps
        // rounding from pushing acos out of range. For example, a 90° turn gives w ≈ 0.7071, acos
        // = π/4, and π/4 × 360/π = 90.
        return (float)(System.Math.Acos(System.Math.Min(1, Mathf.Abs((Quaternion.Inverse(a) * b).w))) * 360 / System.Math.PI);
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        // This passes when the points are closer than tolerance (1e-3 by default). The failure
        // message prints both vectors through Vector3.ToString, which rounds to two decimals, so a
        // failing pair can look equal.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " != " + actual);
    }

    [Fact]
    public void J24_Levelling()
    {
        var s = ExampleScene.Build();
        var twin = ExampleScene.AddCharacter("Ada", new Vector3(3, 0, 0), 0);
        Engine.Step(Frame);
        // Before any levelling the hero needs 50 experience for the next level, while Ada's value
        // is 0.
        Assert.Equal((50f, 0f), (s.hero.parameters.nextLevelEXP, s.ada.parameters.nextLevelEXP));
        Assert.StartsWith("HP: 512 MP: 20 Stamina: 100 Force: 20", s.ada.parameters.ToString());
        // Ada and a second character of the same name get the same maxed values and the same jump
        // to level 50. The CSV comparison after the loop shows the outcome is the same for both,
        // though they are different objects at different positions.
        foreach (Entity e in new[] { s.ada, twin })
        {
            e.maxedParameters = new Entity.Parameters { maxHP = 100, maxStamina = 300, force = 200, defence = 210, magic = 220, magicDefence = 230, agility = 240, aim = 250, evasion = 260 };
            Assert.True(e.LevelUp(50));
        }
        var p = s.ada.parameters;
        Assert.Equal(50, p.level);
        Assert.Equal(twin.parameters.ToCsv(), p.ToCsv());
        // 1 to 50: a stat that grows covers 49 / 50 of its gap.
        int[] before = { 512, 20, 100, 20, 20, 20, 20, 20, 20, 20 }, maxed = { 100, 20, 300, 200, 210, 220, 230, 240, 250, 260 };
        // ToCsv separates values by "; " and ends with ";". The trim comes first, or the last
        // piece keeps its ";" and int.Parse throws.
        int[] now = p.ToCsv().TrimEnd(';').Split("; ").Select(int.Parse).ToArray();
        for (int i = 0; i < 10; i++)
        {
            // Each stat either stays at its start value or moves 49/50 of the way to its maxed
            // value, rounded. For stamina, 100 + 200 × 0.98 = 296. For HP, 512 − 412 × 0.98 =
            // 108.24, which rounds to 108.
            Assert.Contains(now[i], new[] { before[i], Mathf.RoundToInt(Mathf.Lerp(before[i], maxed[i], 49f / 50)) });
        }
        Assert.NotEqual(before, now);
        // LevelUp refuses the current level and levels past 100. LevelUp() with no argument adds
        // one level, and LevelUp(100) goes straight to the cap.
        Assert.False(s.ada.LevelUp(50));
        Assert.False(s.ada.LevelUp(101));
        Assert.True(s.ada.LevelUp() && p.level == 51);
        Assert.True(s.ada.LevelUp(100) && p.level == 100);
        // At level 100 each stat that started below its maxed value reaches it exactly, while HP
        // keeps 512 though its maxed value is 100, and MP stays 20.
        Assert.Equal("512; 20; 300; 200; 210; 220; 230; 240; 250; 260;", p.ToCsv());
        Assert.Equal((162f, 1f), (Entity.NeededExpToLevel(2), Entity.NeededExpToLevel(0)));
    }

    [Fact]
    public void J25_Battle()
    {
        var s = ExampleScene.Build();
        var anim = s.ada.gameObject.AddComponent<Animator>();
        Engine.Step(Frame);
        // After 2 s of fighting, stamina has gone from its start of 100 (see the levelling test)
        // to 4, and the Aiming flag is set on the added Animator.
        s.ada.fighting = true;
        Engine.Run(2f);
        Assert.Equal(4, s.ada.parameters.currentStamina);
        Assert.True(anim.GetBool("Aiming"));
        Vector3 start = s.ada.transform.position;
        // A battle motion of (2, 0, 0) for 1 s must move Ada between 0.5 and 1 along x, turn her
        // to face +x and clear Aiming.
        s.ada.battleMotion = new Vector3(2, 0, 0);
        Engine.Run(1f);
        Assert.InRange(s.ada.transform.position.x - start.x, 0.5f, 1f);
        Assert.True(s.ada.transform.forward.x > 0.95f);
        Assert.False(anim.GetBool("Aiming"));
        s.ada.battleMotion = Vector3.zero;
        // With the motion zeroed, aiming at the hero must bring her within 2° of the hero's
        // direction. y is dropped from that direction, so only the horizontal heading is checked.
        s.ada.Aim(s.hero);
        Engine.Run(2f);
        Vector3 toHero = s.hero.transform.position - s.ada.transform.position;
        Assert.InRange(Vector3.Angle(s.ada.transform.forward, new Vector3(toHero.x, 0, toHero.z)), 0, 2);
        // At zero HP with a motion still set, one frame later the motion is cleared, the collider
        // is disabled, the Dead flag is set and stamina is emptied.
        s.ada.parameters.currentHP = 0;
        s.ada.battleMotion = new Vector3(2, 0, 0);
        Engine.Step(Frame);
        Assert.Equal(Vector3.zero, s.ada.battleMotion);
        Assert.False(s.ada.collider.enabled);
        Assert.True(anim.GetBool("Dead"));
        Assert.Equal(0, s.ada.parameters.currentStamina);
    }

    [Fact]
    public void AimHitAndBattleAnimator()
    {
        var s = ExampleScene.Build();
        var anim = s.ada.gameObject.AddComponent<Animator>();
        // The chained assignments keep references to the start controller and the battle
        // controller, so the swaps below can be checked by reference.
        var original = anim.runtimeAnimatorController = new RuntimeAnimatorController();
        var battle = s.ada.battleRealtimeAnimator = new RuntimeAnimatorController();
        Engine.Step(Frame);
        // A zero duration does not start aiming; a 2 s anger at the hero does. A later GetAngry at
        // Ada herself leaves the hero as the target.
        s.ada.GetAngry(s.hero, 0f);
        Assert.False(s.ada.IsAiming());
        s.ada.GetAngry(s.hero, 2f);
        s.ada.GetAngry(s.ada, 0f);
        Assert.Equal(s.hero, s.ada.GetAimingEntity());
        // Ada starts at identity rotation, facing +z. While she is protecting, GetHitAnimation
        // sets no GetHit flag. Without protection it sets the flag and leaves her facing −z within
        // 0.01.
        s.ada.transform.rotation = Quaternion.identity;
        s.ada.protecting = true;
        s.ada.GetHitAnimation(s.hero);
        Assert.False(anim.GetBool("GetHit"));
        s.ada.protecting = false;
        s.ada.GetHitAnimation(s.hero);
        Assert.True(anim.GetBool("GetHit"));
        Near(new Vector3(0, 0, -1), s.ada.transform.forward, 0.01f);
        s.ada.GetAngry(null, 2f);
        Assert.False(s.ada.IsAiming());
        // Speed is set to 3 first, so the check after SetBattleAnimator shows that the swap leaves
        // Speed reading 0.
        anim.SetFloat("Speed", 3);
        s.ada.SetBattleAnimator();
        Assert.Equal(battle, anim.runtimeAnimatorController);
        Assert.Equal(0, anim.GetFloat("Speed"));
        // RevertAnimator does not switch back at once: the battle controller is still set after
        // 2.9 s and the start one is back after 3.1 s, so the switch falls in between.
        s.ada.RevertAnimator();
        Engine.Run(2.9f);
        Assert.Equal(battle, anim.runtimeAnimatorController);
        Engine.Run(0.2f);
        Assert.Equal(original, anim.runtimeAnimatorController);
    }

    [Fact]
    public void J26_MpOutOfBattle()
    {
        var s = ExampleScene.Build();
        // MP stays 10 until 1.9 s, is 11 at 2.1 s, is still 11 at 6.8 s (1.9 + 0.2 + 4.7) and is
        // 12 at 7.1 s. So the first point arrives between 1.9 and 2.1 s and the second between 6.8
        // and 7.1 s.
        s.ada.parameters.currentMP = 10;
        Engine.Run(1.9f);
        Assert.Equal(10, s.ada.parameters.currentMP);
        Engine.Run(0.2f);
        Assert.Equal(11, s.ada.parameters.currentMP);
        Engine.Run(4.7f);
        Assert.Equal(11, s.ada.parameters.currentMP);
        Engine.Run(0.3f);
        Assert.Equal(12, s.ada.parameters.currentMP);
    }

    [Fact]
    public void NoMpWhilePausedOrDeadAndValuesStayCapped()
    {
        var s = ExampleScene.Build();
        var bob = ExampleScene.AddCharacter("Bob", new Vector3(3, 0, 0), 0);
        // Bob is dead and starts with MP −4; he ends the test with MP 0.
        bob.parameters.currentHP = 0;
        bob.parameters.currentMP = -4;
        var p = s.ada.parameters;
        // Both buffs at 1.5 raise Ada's caps. HP 9999 comes down to 768 = 512 × 1.5. MP 30 is 20 ×
        // 1.5, already at its cap, so it stays 30.
        p.maxMPBuff = p.maxHPBuff = 1.5f;
        p.currentMP = 30;
        p.currentHP = 9999;
        s.hero.parameters.currentMP = 5;
        // The 3 s spent paused count for nothing: the hero's MP is still 5 after them, and 7 after
        // 7.1 s unpaused. That is two points, as the regeneration test gives by 7.1 s.
        PauseMenu.paused = true;
        Engine.Run(3f);
        Assert.Equal(5, s.hero.parameters.currentMP);
        PauseMenu.paused = false;
        Engine.Run(7.1f);
        Assert.Equal(7, s.hero.parameters.currentMP);
        Assert.Equal(0, bob.parameters.currentMP);
        Assert.Equal(30, p.currentMP);
        Assert.Equal(768, p.currentHP);
    }

    [Fact]
    public void J27_HeadAndBreath()
    {
        ExampleScene.Build();
        var e = Rig("Rig");
        // The chained assignment makes neck03 the entity's head. Spine and Armature are the bones
        // whose x scale the breathing check reads.
        Transform head = e.head = Find(e, "neck03"), spine = Find(e, "spine"), armature = Find(e, "Armature");
        var target = new GameObject("Target").transform;
        target.position = new Vector3(1, 2, 3);
        e.lookingTarget = target;
        float low = 2, high = 0;
        // Every frame the spine and Armature x scales add up to 2 to three decimals, so one grows
        // as the other shrinks around 1. Over the 240 frames the spine must swing by more than
        // 0.04.
        for (int i = 0; i < 240; i++)
        {
            Engine.Step(Frame);
            Assert.Equal(2, spine.localScale.x + armature.localScale.x, 3);
            low = System.Math.Min(low, spine.localScale.x);
            high = System.Math.Max(high, spine.localScale.x);
        }
        Assert.True(high - low > 0.04f);
        // The expected head rotation is the look rotation from head to target with 34° more pitch
        // added in Euler angles, and the head must be within 1° of it.
        Quaternion look = Quaternion.Euler(Quaternion.LookRotation(target.position - head.position).eulerAngles + new Vector3(34, 0, 0));
        Assert.InRange(Turn(look, head.rotation), 0, 1);
        // The target is moved behind the rig (z = −3 while the rig faces +z). After 3 s the head
        // is back within 1° of its identity rest rotation.
        target.position = new Vector3(0, 1.5f, -3);
        Engine.Run(3f);
        Assert.InRange(Turn(head.localRotation), 0, 1);
    }

    [Fact]
    public void J28_RigSetup()
    {
        var s = ExampleScene.Build();
        Engine.Step(Frame);
        var e = Rig("Rig");
        // Initialize runs on the new rig and again on the scene's hero. The hero still has a
        // single CharacterController afterwards, so the repeat call adds no second one.
        e.Initialize();
        s.hero.Initialize();
        Engine.Step(Frame);
        var capsule = e.GetComponent<CharacterController>();
        Assert.Equal(capsule, e.collider);
        Assert.Equal((0.65f, 0.25f, 1.2f), (capsule.center.y, capsule.radius, capsule.height));
        Assert.Equal(Find(e, "neck03"), e.head);
        // Initialize wires the face. MouthMovement on the jaw gets the head. EyeRotation on eye.L
        // gets the entity, the right eye, orbicularis03 as upper lids and orbicularis04 as lower
        // lids.
        Assert.Equal(e.head, Find(e, "jaw").GetComponent<MouthMovement>().head);
        var eyes = Find(e, "eye.L").GetComponent<EyeRotation>();
        Assert.Equal(new[] { "eye.R", "orbicularis03.L", "orbicularis03.R", "orbicularis04.L", "orbicularis04.R" },
            new[] { eyes.otherEye, eyes.upperEyelid1, eyes.upperEyelid2, eyes.lowerEyelid1, eyes.lowerEyelid2 }.Select(t => t.name));
        Assert.Equal(e, eyes.entity);
        Assert.Equal((10, 9), (e.gameObject.layer, s.hero.gameObject.layer));
        Assert.Single(s.hero.gameObject.GetComponents<CharacterController>());
    }

    // Prefab "Outfits/Rig$n": a bone "hips" and a leaf mesh skinned to it.
    static Avatar Outfit(int n, string mesh)
    {
        // The prefab carries an Entity, an Animator with its own avatar, a hips bone under
        // Armature, and a mesh object directly under its root skinned to that hips. It is
        // registered as "Outfits/Rig$" + n, which matches the name of the rigs in the outfit test.
        // The avatar is returned so the test can tell when the outfit's avatar was applied.
        var prefab = new GameObject("Outfit" + n);
        prefab.AddComponent<Entity>();
        var avatar = new Avatar();
        prefab.AddComponent<Animator>().avatar = avatar;
        var hips = Bone(Bone(prefab.transform, "Armature"), "hips");
        var skin = new GameObject(mesh).AddComponent<SkinnedMeshRenderer>();
        skin.transform.SetParent(prefab.transform);
        skin.bones = new[] { hips };
        skin.rootBone = hips;
        Resources.Add("Outfits/Rig$" + n, prefab);
        return avatar;
    }

    [Fact]
    public void J29_Outfits()
    {
        ExampleScene.Build();
        var dress = Outfit(1, "Dress");
        var coat = Outfit(2, "Coat");
        Entity[] rigs = { Rig("Rig"), Rig("Rig") };
        var avatar = new Avatar();
        // Both rigs share one avatar and each gets a plain Body child, with outfit checks switched
        // on.
        foreach (Entity r in rigs)
        {
            r.checkForOutfits = true;
            r.gameObject.AddComponent<Animator>().avatar = avatar;
            new GameObject("Body").transform.SetParent(r.transform);
        }
        // Rig 1 starts with outfit 1 set straight in its parameters, and one frame later it
        // already wears a clone of the Dress mesh.
        rigs[1].parameters.outfit = 1;
        var e = rigs[0];
        var animator = e.GetComponent<Animator>();
        Engine.Step(Frame);
        Assert.NotNull(Find(rigs[1], "Dress(Clone)"));
        // Changing to outfit 1 hides and retags Body, remaps the cloned mesh's bones and root bone
        // to the rig's own hips, and applies the outfit's avatar.
        e.ChangeOutfit(1);
        Engine.Step(Frame);
        var body = Find(e, "Body").gameObject;
        Assert.False(body.activeSelf);
        Assert.Equal("Old clothes", body.tag);
        var skin = Find(e, "Dress(Clone)").GetComponent<SkinnedMeshRenderer>();
        Assert.True(skin.bones.Single() == Find(e, "hips") && skin.rootBone == Find(e, "hips"));
        Assert.Equal(dress, animator.avatar);
        // Outfit 2 removes the dress clone, keeps Body hidden and applies the coat's avatar.
        e.ChangeOutfit(2);
        Engine.Step(Frame);
        Assert.Null(Find(e, "Dress(Clone)"));
        Assert.False(body.activeSelf);
        Assert.Equal(coat, animator.avatar);
        // Only outfits 1 and 2 are registered. After asking for 3 and then 0 in the same frame,
        // Body is shown, the coat is gone, the rig's own avatar is back and the stored outfit is
        // 0.
        e.ChangeOutfit(3);
        e.ChangeOutfit(0);
        Engine.Step(Frame);
        Assert.True(body.activeSelf);
        Assert.Null(Find(e, "Coat(Clone)"));
        Assert.Equal(avatar, animator.avatar);
        Assert.Equal(0, e.parameters.outfit);
    }

    [Fact]
    public void J30_Eyes()
    {
        ExampleScene.Build();
        var e = Rig("Rig");
        e.Initialize();
        Transform left = Find(e, "eye.L"), right = Find(e, "eye.R"), lid = Find(e, "orbicularis03.L");
        float moved = 0, blink = 0;
        // Over 420 frames with no target, the left eye must at some point turn more than 2° and
        // the upper lid more than 20°.
        for (int i = 0; i < 420; i++)
        {
            Engine.Step(Frame);
            moved = System.Math.Max(moved, Turn(left.localRotation));
            blink = System.Math.Max(blink, Turn(lid.localRotation));
        }
        Assert.True(moved > 2 && blink > 20);
        // The new target sits at the origin, the default position of a new object. After 1 s the
        // left eye rests within 0.1° of identity and the right eye within 0.1° of a 10° turn about
        // z.
        e.lookingTarget = new GameObject("Target").transform;
        Engine.Run(1f);
        Assert.InRange(Turn(left.localRotation), 0, 0.1f);
        Assert.InRange(Turn(Quaternion.Euler(0, 0, 10), right.localRotation), 0, 0.1f);
    }

    [Fact]
    public void J31_Mouth()
    {
        ExampleScene.Build();
        var e = Rig("Rig");
        e.Initialize();
        Transform jaw = Find(e, "jaw");
        // The jaw's rest is set to 60° about x, so the turns below are measured from there.
        Quaternion rest = jaw.localRotation = Quaternion.Euler(60, 0, 0);
        // This is one second of mono audio at 44100 Hz (44100 samples), every sample 0.5, so the
        // voice stays equally loud while it plays.
        var clip = AudioClip.Create("Voice", 44100, 1, 44100, false);
        clip.SetData(Enumerable.Repeat(0.5f, 44100).ToArray(), 0);
        var voice = e.head.gameObject.AddComponent<AudioSource>();
        voice.clip = clip;
        Engine.Step(Frame);
        voice.Play();
        // 0.9 s into the clip the jaw is 10 to 11° from rest. By 2.4 s the 1 s clip has ended and
        // the jaw is back within 1° of rest.
        Engine.Run(0.9f);
        Assert.InRange(Turn(rest, jaw.localRotation), 10, 11);
        Engine.Run(1.5f);
        Assert.False(voice.isPlaying);
        Assert.InRange(Turn(rest, jaw.localRotation), 0, 1);
    }

    [Fact]
    public void J32_EmotionObjects()
    {
        var s = ExampleScene.Build();
        var go = new GameObject("Aura");
        var renderer = go.AddComponent<MeshRenderer>();
        var particles = go.AddComponent<ParticleSystem>();
        go.AddComponent<ShowBasedOnEmotion>().emotion = Emotion.types.Love;
        // The aura sits on its own object, yet it follows the hero's emotions. Without Love the
        // renderer is off and the particles emit 10 per second. Once the hero has Love the
        // renderer is on and emission drops to 0.
        Engine.Run(4 * Frame);
        Assert.False(renderer.enabled);
        Assert.Equal(10, particles.emission.rateOverTime.constant);
        s.hero.emotions.Add(Emotion.types.Love);
        Engine.Run(4 * Frame);
        Assert.True(renderer.enabled);
        Assert.Equal(0, particles.emission.rateOverTime.constant);
    }

    [Fact]
    public void J40_Star()
    {
        var s = ExampleScene.Build();
        var material = new Material();
        var star = new GameObject("Sun").AddComponent<Star>();
        star.material = material;
        star.temperature = 5200;
        // Euler(0, 90, 0) turns the star's forward from +z to +x, and the mesh is expected on the
        // opposite side, at −x from the camera.
        star.transform.rotation = Quaternion.Euler(0, 90, 0);
        Engine.Step(Frame);
        Transform mesh = star.transform.Find("Star_mesh");
        // With the starting far plane the mesh sits 990 from the camera at scale 30.
        Near(s.camera.transform.position + new Vector3(-990, 0, 0), mesh.position, 0.01f);
        Near(Vector3.one * 30, mesh.localScale);
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.Off, mesh.GetComponent<MeshRenderer>().shadowCastingMode);
        // The emissive red must lie between 255 × 8 = 2040 and 2040 × 1.1025 (1.05²) ≈ 2249, with
        // blue equal to red.
        Color c = star.material.GetColor("_EmissiveColor");
        Assert.InRange(c.r, 255 * 8f, 255 * 8 * 1.1025f);
        Assert.Equal(c.r, c.b);
        // The material handed to the star keeps a zero emissive colour, so star.material now
        // returns a different Material, and the colour went there.
        Assert.Equal(new Color(0, 0, 0, 0), material.GetColor("_EmissiveColor"));
        // Setting farClipPlane to 500 halves both the offset and the scale, to 495 and 15.
        s.camera.farClipPlane = 500;
        Engine.Step(Frame);
        Near(s.camera.transform.position + new Vector3(-495, 0, 0), mesh.position, 0.01f);
        Near(Vector3.one * 15, mesh.localScale);
    }

    [Fact]
    public void J43_ScriptHelpers()
    {
        var parent = new GameObject("Parent").transform;
        parent.position = new Vector3(1, 2, 3);
        // 22050 samples at 44100 Hz make the Step clip 0.5 s long, which sets the lifetimes
        // checked at the end.
        var step = AudioClip.Create("Step", 22050, 1, 44100, false);
        Engine.Step(Frame);
        // This source is played before any MasterMixer resource is registered, so it gets no mixer
        // group. It keeps the given minimum distance 2, with a maximum of 600 and full 3D blend.
        var unrouted = ScriptedScene.PlayClipAtPoint(step, new Vector3(5, 0, 0), false, 2f);
        var mixer = new AudioMixer();
        AudioMixerGroup[] groups = { mixer.AddGroup("Music"), mixer.AddGroup("Menu"), mixer.AddGroup("Sound") };
        Resources.Add("MasterMixer", mixer);
        // With the mixer registered, the parented call with false goes to Sound and the one with
        // true goes to Music. The call with an offset and true goes to Menu and alone bypasses
        // reverb zones. Its offset puts it at parent + (0, 1, 0) = (1, 3, 3).
        var sound = ScriptedScene.PlayClipAtPoint(step, parent, false);
        var menu = ScriptedScene.PlayClipAtPoint(step, parent, new Vector3(0, 1, 0), true);
        var music = ScriptedScene.PlayClipAtPoint(AudioClip.Create("Victory", 100, 1, 44100, false), parent, true);
        Near(new Vector3(5, 0, 0), unrouted.transform.position);
        Assert.True(unrouted.isPlaying && unrouted.clip == step);
        Assert.Equal((2f, 600f, 1f), (unrouted.minDistance, unrouted.maxDistance, unrouted.spatialBlend));
        Assert.Null(unrouted.outputAudioMixerGroup);
        Assert.Equal(parent, sound.transform.parent);
        Near(new Vector3(1, 3, 3), menu.transform.position);
        Assert.Equal(groups, new[] { music, menu, sound }.Select(a => a.outputAudioMixerGroup));
        Assert.True(menu.bypassReverbZones && !music.bypassReverbZones && !sound.bypassReverbZones);
        // Destroyed Unity objects test false. At 0.45 s the source of the 0.5 s clip still exists;
        // at 0.55 s it and the other two Step sources are gone.
        Engine.Run(0.45f);
        Assert.True(unrouted);
        Engine.Run(0.1f);
        Assert.False(unrouted || sound || menu);
    }

    [Fact]
    public void SearchesAnglesAndDistances()
    {
        var root = new GameObject("Root").transform;
        var deep = Bone(Bone(root, "B"), "X");
        var near = Bone(root, "X");
        // ScriptedScene.FindChild returns the X under B, which was added before the direct child
        // X, and does not match the start transform. RecursiveFindChild returns the direct child
        // and does match the start.
        Assert.Equal(deep.gameObject, ScriptedScene.FindChild(root, "X"));
        Assert.Null(ScriptedScene.FindChild(root, "Root"));
        Assert.Equal(near, Entity.RecursiveFindChild(root, "X"));
        Assert.Equal(root, Entity.RecursiveFindChild(root, "Root"));
        Entity.RecursiveSetLayer(root, 5);
        Assert.Equal(5, deep.gameObject.layer);
        // ClampAngle wraps angles into −180..180: 370 becomes 10, −190 becomes 170, and 180 stays
        // 180.
        Assert.Equal(new[] { 10f, 170f, 180f }, new[] { 370f, -190f, 180f }.Select(ScriptedScene.ClampAngle));
        // 1234567 gets a dot every three digits from the right. In 12a345 the dot lands between 12
        // and a345.
        Assert.Equal("1.234.567", ScriptedScene.ApplySeparators("1234567"));
        Assert.Equal("12.a345", ScriptedScene.ApplySeparators("12a345"));
        // OrientedAngle gives the signed horizontal angle of a point as seen from root, which has
        // identity rotation here. (1, 0, 1) to the right front gives +45°, the left front gives
        // −45°, and straight ahead gives 0.
        Assert.Equal(new[] { 45f, -45f, 0f }, new[] { new Vector3(1, 0, 1), new Vector3(-1, 0, 1), Vector3.forward }.Select(p => (float)System.Math.Round(ScriptedScene.OrientedAngle(p, root))));
        // Each case gives the squared distance from a point to the segment (0,0,0)–(4,0,0), with
        // closest telling which part is nearest. (−1,1,0) is nearest the start: 1 + 1 = 2, closest
        // 1. (6,0,0) is nearest the end: 2² = 4, closest 2. (2,3,0) falls inside: 3² = 9, closest
        // 4.
        foreach (var (p, d, c) in new[] { (new Vector3(-1, 1, 0), 2, 1), (new Vector3(6, 0, 0), 4, 2), (new Vector3(2, 3, 0), 9, 4) })
        {
            Assert.Equal(d, ScriptedScene.SqrLineDistance(Vector3.zero, new Vector3(4, 0, 0), p, out int closest), 4);
            Assert.Equal(c, closest);
        }
        // The midpoint of (0,0,0) and (2,4,6) is (1,2,3), and their squared distance is 4 + 16 +
        // 36 = 56.
        Near(new Vector3(1, 2, 3), ScriptedScene.MidPoint(Vector3.zero, new Vector3(2, 4, 6)));
        Assert.Equal(56, ScriptedScene.SqrDistance(Vector3.zero, new Vector3(2, 4, 6)), 4);
    }

    class Walker : MovementController
    {
        /// <summary>
        /// Each wrapper calls one protected MovementController helper and returns the field or
        /// animator flag that helper sets, so the test can read them directly.
        /// </summary>
        public Transform Target { get { return target; } set { target = value; } }
        public float Distance() { UpdateDistance(); return distance; }
        public Vector3 Path() { CheckPath(); return lastTargetPosition; }
        public Vector3 Wander() { MoveRandomly(); return lastTargetPosition; }
        public Transform Follow(Transform t) { MoveTowardsPlayer(new[] { t }, 1f); return target; }
        public bool Crouch(Animator a) { AutomaticCrouch(a); return a.GetBool("Crouching"); }
    }

    [Fact]
    public void MovementControllerHelpers()
    {
        var s = ExampleScene.Build();
        var w = s.ada.gameObject.AddComponent<Walker>();
        var anim = s.ada.gameObject.AddComponent<Animator>();
        w.entity = s.ada;
        Engine.Step(Frame);
        w.Target = s.hero.transform;
        Vector3 seen = s.hero.transform.position;
        // Ada starts 25 from the hero. While nothing is in the way, CheckPath records the hero's
        // position as the last target position.
        Assert.Equal(25, w.Distance(), 2);
        Near(seen, w.Path());
        Assert.Equal(s.hero.transform, w.Follow(s.hero.transform));
        // After a wall is added and the hero is moved to (1, 0, 0), CheckPath still returns the
        // position seen before.
        ExampleScene.AddBox("Wall", new Vector3(0, 1, 2.5f), new Vector3(4, 4, 0.2f));
        w.Target = s.hero.transform;
        s.hero.transform.position = new Vector3(1, 0, 0);
        Near(seen, w.Path());
        // With no target, MoveTowardsPlayer leaves it null. Once ScriptedScene.talking is set, the
        // same call makes the hero the target.
        w.Target = null;
        Assert.Null(w.Follow(s.hero.transform));
        ScriptedScene.talking = true;
        Assert.Equal(s.hero.transform, w.Follow(s.hero.transform));
        // MoveRandomly picks a point within 5 of Ada in x and z, at her own height. No frame runs
        // between the calls, so Ada stays put and the offsets can be compared. While she is
        // fighting, the old point is kept.
        Vector3 wander = w.Wander() - s.ada.transform.position;
        Assert.True(Mathf.Abs(wander.x) <= 5 && Mathf.Abs(wander.z) <= 5 && wander.y == 0 && wander != Vector3.zero);
        s.ada.fighting = true;
        Assert.Equal(wander, w.Wander() - s.ada.transform.position);
        s.ada.fighting = false;
        Assert.False(w.Crouch(anim));
        // The target is a 0.3-thick box 0.5 to the side of Ada and 1 above her. Distance comes out
        // 0.5, not √(0.5² + 1²) ≈ 1.12, so the height difference is not counted. Crouching stays
        // false until automaticCrouch is switched on.
        w.Target = ExampleScene.AddBox("Low", s.ada.transform.position + new Vector3(0.5f, 1, 0), new Vector3(2, 0.3f, 2)).transform;
        Assert.Equal(0.5f, w.Distance(), 3);
        Assert.False(w.Crouch(anim));
        w.automaticCrouch = true;
        Assert.True(w.Crouch(anim));
    }
}
