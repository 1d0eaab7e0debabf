/*
 * Sets up one scripted run per prop and returns a record of what that run observed. Each scene
 * calls Host.Level, either directly or through another scene, to reset the frame loop and build a
 * fresh GameDirector and LevelGenerator. It then sets up the prop with the fields and sibling
 * components it reads, drives it with FrameLoop steps and host actions (grabs, presses, set
 * velocities), and reads the results. Program finds scenes by reflection: it runs a public static
 * method only when its name equals a type name in the prop assembly, so a scene must keep its
 * prop's name. Optional parameters need defaults because Program passes Type.Missing for every
 * argument except an int[] filled from the command line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NWH.DWP2.DefaultWater;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// One scene per row of shared/JOBS.md, named after its prop: the prop wired as its prefab would
/// be, the host's input, and what the prop changed. The tests run the same scenes.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// WhileLoud is the renderer's material name partway through the loud clip; After is the name
    /// once the clip has ended.
    /// </summary>
    public record Materials(string WhileLoud, string After);

    public static Materials AudioReactiveMaterial()
    {
        Host.Level();
        var prop = Host.Add<AudioReactiveMaterial>("Speaker");
        prop.idleMaterial = new Material("Idle");
        prop.activeMaterial = new Material("Active");
        prop.audioSource = Host.PlayLoud(prop.gameObject, 1f);
        var rend = prop.GetComponent<Renderer>();
        // The clip from PlayLoud lasts 1 s, so the first read at 0.5 s falls while it plays and
        // the second, at 1.5 s, falls after it ends.
        FrameLoop.RunSeconds(0.5f);
        string whileLoud = rend.material.name;
        FrameLoop.RunSeconds(1f);
        return new Materials(whileLoud, rend.material.name);
    }

    /// <summary>
    /// XAtRest lists, with two decimals, each x position where the cube sat square between moves.
    /// </summary>
    public record Walk(string XAtRest, string WhileLoud, string After);

    public static Walk CubeWalk()
    {
        Host.Level();
        var cube = Host.Add<CubeWalk>("Cube", new Vector3(0f, 0.5f, 0f));
        cube.blackMaterial = new Material("Black");
        cube.redMaterial = new Material("Red");
        cube.audioSource = Host.PlayLoud(cube.gameObject, 3f);
        var rend = cube.GetComponent<Renderer>();
        var atRest = new List<float>();
        string whileLoud = null;
        // The loud clip lasts 3 s, and the material is sampled once at step 100; the cube's x is
        // watched on every one of the 250 steps.
        for (int i = 0; i < 250; i++)
        {
            FrameLoop.Step();
            if (i == 100) whileLoud = rend.material.name;
            Vector3 e = cube.transform.eulerAngles;
            // An angle counts as square within 0.01 degrees of a multiple of 90: 89.995 rounds to
            // 90 and passes, while 45 rounds to 0 and fails by 45.
            bool square = new[] { e.x, e.y, e.z }.All(a => MathF.Abs(a - MathF.Round(a / 90f) * 90f) < 0.01f);
            float x = cube.transform.position.x;
            // An x is added only when it differs from the last entry by more than 0.01, so a cube
            // resting square for many frames adds one entry, not one per frame.
            if (square && (atRest.Count == 0 || MathF.Abs(atRest[^1] - x) > 0.01f)) atRest.Add(x);
        }
        return new Walk(string.Join(", ", atRest.Select(x => x.ToString("F2"))), whileLoud, rend.material.name);
    }

    /// <summary>A track of waypoints (numbered out of order, one other child) and a cart on it.</summary>
    public static KinematicCoasterMover Coaster(bool loop = true)
    {
        // The sibling order 10, 1, Support, 2 differs from both numeric order and string order (1,
        // 10, 2), so the arrival log shows which order the mover follows and whether the extra
        // child is used.
        Transform track = Host.Spawn("Track").transform;
        Host.Spawn("Waypoint_10", new Vector3(6f, 0f, 4f), track);
        Host.Spawn("Waypoint_1", Vector3.zero, track);
        Host.Spawn("Support", new Vector3(3f, -5f, 0f), track);
        Host.Spawn("Waypoint_2", new Vector3(6f, 0f, 0f), track);
        // The cart starts 3 units behind Waypoint_1 on -z, off the track.
        GameObject cart = Host.Spawn("Cart", new Vector3(0f, 0f, -3f));
        // Under Unity's rules a component added to an inactive object does not wake until the
        // object is activated, so the fields below are already set then, as on a prefab.
        cart.SetActive(false);
        var mover = cart.AddComponent<KinematicCoasterMover>();
        mover.waypointRoot = track;
        mover.startDelay = 1f;
        mover.loop = loop;
        // A zero mesh offset makes the cart's forward vector its travel heading, which the ride
        // scene records at Waypoint_2.
        mover.meshEulerOffset = Vector3.zero;
        cart.SetActive(true);
        return mover;
    }

    public record Ride(string Arrivals, Vector3 HeadingToWaypoint2, float WaitAtEnd, int GizmoLines, bool Enabled);

    public static Ride KinematicCoasterMover(bool loop = true)
    {
        Host.Level();
        KinematicCoasterMover mover = Coaster(loop);
        // GetComponentsInChildren returns the track root first, and Skip(1) drops it; Support
        // stays in the list.
        Transform[] points = mover.waypointRoot.GetComponentsInChildren<Transform>().Skip(1).ToArray();
        var arrivals = new List<string>();
        string last = null;
        Vector3 heading = default;
        // leftLast stays -1 until the first step after the Waypoint_10 arrival in which the cart
        // moves more than 1e-4 without landing on a new waypoint.
        float arrivedLast = 0f, leftLast = -1f;
        for (int i = 0; i < 300; i++)
        {
            Vector3 before = mover.transform.position;
            FrameLoop.Step();
            // A waypoint counts as reached when the cart is within 1e-3 of it.
            Transform at = points.FirstOrDefault(p => Vector3.Distance(p.position, mover.transform.position) < 1e-3f);
            // Comparing with the last name logs a stop once, however many frames the cart waits
            // there; a later return after another waypoint logs it again.
            if (at != null && at.name != last)
            {
                last = at.name;
                arrivals.Add($"{at.name} at {Time.time:F2}s");
                if (at.name == "Waypoint_2") heading = mover.transform.forward;
                // Each fresh arrival at Waypoint_10 overwrites the time, so with loop on this
                // holds the latest one.
                if (at.name == "Waypoint_10") arrivedLast = Time.time;
            }
            else if (arrivedLast > 0f && leftLast < 0f && Vector3.Distance(before, mover.transform.position) > 1e-4f) leftLast = Time.time;
        }
        // Gizmos.lines.Count after this message reports how many lines the mover draws.
        mover.gameObject.SendMessage("OnDrawGizmos");
        // If the cart never leaves, the wait runs to the end of the run: arrived at 4.0 s and left
        // at 5.0 s gives 1.0, while never leaving by 6.0 s gives 2.0.
        float wait = (leftLast < 0f ? Time.time : leftLast) - arrivedLast;
        return new Ride(string.Join(", ", arrivals), heading, wait, Gizmos.lines.Count, mover.enabled);
    }

    public record Carried(bool Latched, float MaxGapWhileMoving, float CartTravel);

    public static Carried CoasterSeatCarrier()
    {
        // The player starts 3 units to the side, away from the track.
        PlayerAvatar player = Host.Level(new Vector3(-3f, 1f, 0f))[0];
        KinematicCoasterMover cart = Coaster();
        // The seat is a child of the cart, one unit above it, so it moves with the cart.
        Transform seat = Host.Spawn("Seat", cart.transform.position + Vector3.up, cart.transform).transform;
        cart.gameObject.AddComponent<CoasterSeatCarrier>().seatPoint = seat;
        float maxGap = 0f, travel = 0f;
        for (int i = 0; i < 250; i++)
        {
            // The player walks up to the seat until the seat takes them.
            if (!player.tumble.isTumbling)
                player.tumble.rb.velocity = (seat.position - player.transform.position).normalized * 2f;
            // Travel sums the distance of each step, so it is path length, not displacement.
            Vector3 before = cart.transform.position;
            FrameLoop.Step();
            travel += Vector3.Distance(before, cart.transform.position);
            // The gap is tracked only after 1.5 s, past the walk-up and the cart's 1 s startDelay
            // set in Coaster.
            if (Time.time > 1.5f) maxGap = MathF.Max(maxGap, Vector3.Distance(player.transform.position, seat.position));
        }
        return new Carried(player.tumble.isTumbling, maxGap, travel);
    }

    public record Roller(float HeldSeconds, float TossSpeed, bool RegrabbedInCooldown, bool RegrabbedAfter, float Wandered);

    public static Roller CursedRollerValuable()
    {
        // The player starts exactly at the seat point, one unit above the roller.
        PlayerAvatar player = Host.Level(new Vector3(0f, 1f, 0f))[0];
        var roller = Host.Add<CursedRollerValuable>("Roller");
        roller.gameObject.AddComponent<Rigidbody>();
        roller.seatPoint = Host.Spawn("Seat", new Vector3(0f, 1f, 0f), roller.transform).transform;
        // The roller holds a player by refreshing their fall-damage grace each step.
        bool HeldThisFrame()
        {
            // The grace is cleared before each step, so a positive value afterwards can only have
            // been set during that step; otherwise an old value would read as a hold.
            player.fallDamageResetTime = 0f;
            FrameLoop.Step();
            return player.fallDamageResetTime > 0f;
        }
        bool HeldWhileStanding(float seconds)
        {
            bool held = false;
            // The loop takes about seconds / deltaTime steps and stops at the first hold; for
            // example, 1 s at a 0.02 s deltaTime gives at most 50 steps.
            for (int i = 0; i < seconds / Time.deltaTime && !held; i++)
            {
                // The player is put back on the seat and stilled every step, so only the roller's
                // own state can refuse the hold.
                player.transform.position = roller.seatPoint.position;
                player.tumble.rb.velocity = Vector3.zero;
                held = HeldThisFrame();
            }
            return held;
        }
        // Held frames are counted until the first step without a hold, capped at 1000 so the loop
        // ends even if the roller never lets go.
        int heldFrames = 0;
        while (heldFrames < 1000 && HeldThisFrame()) heldFrames++;
        // The player's speed right after the first unheld step is taken as the toss.
        float tossSpeed = player.tumble.rb.velocity.magnitude;
        // Standing for regrabCooldown - 0.5 s ends before the cooldown runs out, and the later 1 s
        // test runs past it; the return evaluates that test after wandered is read.
        bool inCooldown = HeldWhileStanding(roller.regrabCooldown - 0.5f);
        // The roller was spawned at the origin, so its distance from the origin is how far it
        // moved.
        float wandered = roller.transform.position.magnitude;
        // HeldSeconds converts the count with fixedDeltaTime, the time each step stands for.
        return new Roller(heldFrames * Time.fixedDeltaTime, tossSpeed, inCooldown, HeldWhileStanding(1f), wandered);
    }

    public record Chase(float DistanceBefore, float DistanceAfter, bool Tumbling, float PushedAway, float SpeedChangeWhileHeld);

    public static Chase ChasingSkullValuable()
    {
        // The player starts 10 units along x from the skull at the origin.
        PlayerAvatar player = Host.Level(new Vector3(10f, 0f, 0f))[0];
        var skull = Host.Add<ChasingSkullValuable>("Skull");
        skull.gameObject.AddComponent<PhysGrabObject>();
        float Gap() => Vector3.Distance(skull.transform.position, player.transform.position);
        float before = Gap();
        FrameLoop.RunSeconds(0.5f);
        float after = Gap();
        // The contact is delivered by message, with a Collision built from the player's collider,
        // instead of waiting for physics.
        skull.gameObject.SendMessage("OnCollisionEnter", new Collision(player.GetComponent<Collider>()));
        Vector3 away = (player.transform.position - skull.transform.position).normalized;
        // Positive when the player's velocity points away from the skull after the contact.
        float pushed = Vector3.Dot(player.tumble.rb.velocity, away);
        Host.Grab(skull.physGrabObject, player);
        // The skull's velocity is taken at the moment of the grab, and the change over the next
        // 0.5 s is reported as a magnitude.
        Vector3 speed = skull.rb.velocity;
        FrameLoop.RunSeconds(0.5f);
        return new Chase(before, after, player.tumble.isTumbling, pushed, (skull.rb.velocity - speed).magnitude);
    }

    public record Follow(float NearerBefore, float NearerAfter, float FartherAfter, float TiltBeforeReset, float TiltAfterReset);

    public static Follow CursedFollowCat()
    {
        // The first player is 8 units away and the second 15, so the cat's choice shows in which
        // gap shrinks.
        PlayerAvatar[] players = Host.Level(new Vector3(8f, 0f, 0f), new Vector3(0f, 0f, -15f));
        var cat = Host.Add<CursedFollowCat>("Cat");
        cat.gameObject.AddComponent<PhotonView>();
        var rb = cat.gameObject.AddComponent<Rigidbody>();
        float Gap(PlayerAvatar p) => Vector3.Distance(cat.transform.position, p.transform.position);
        float before = Gap(players[0]);
        FrameLoop.RunSeconds(1f);
        float nearer = Gap(players[0]), farther = Gap(players[1]);
        // The players walk away, and the cat is knocked onto its side and left lying there.
        foreach (PlayerAvatar p in players) p.transform.position += new Vector3(0f, 0f, 500f);
        // The chained assignment zeroes both velocities, so anything that rights the cat
        // afterwards comes from the prop.
        rb.velocity = rb.angularVelocity = Vector3.zero;
        // A 90 degree roll about z lays the cat's up vector horizontal, so the tilt reads about
        // 90.
        cat.transform.rotation = Quaternion.Euler(0f, 30f, 90f);
        // The samples fall 0.1 s before and 0.1 s after resetAfterSeconds from the knock; for
        // example, with 5 s they land at 4.9 s and 5.1 s.
        FrameLoop.RunSeconds(cat.resetAfterSeconds - 0.1f);
        float tilted = Vector3.Angle(cat.transform.up, Vector3.up);
        FrameLoop.RunSeconds(0.2f);
        return new Follow(before, nearer, farther, tilted, Vector3.Angle(cat.transform.up, Vector3.up));
    }

    public record Pull(float Holder, float Near, float Far);

    public static Pull CursedBlackHoleOrbValuable()
    {
        // The orb is at the origin, and the three players stand at 1, 5 and 25 along x, with the
        // nearest holding it.
        PlayerAvatar[] p = Host.Level(new Vector3(1f, 0f, 0f), new Vector3(5f, 0f, 0f), new Vector3(25f, 0f, 0f));
        var orb = Host.Add<CursedBlackHoleOrbValuable>("Orb");
        Host.Grab(orb.gameObject.AddComponent<PhysGrabObject>(), p[0]);
        // After one step each value is that player's velocity from a single update.
        FrameLoop.Step();
        // Speed toward the orb, at the origin.
        float Toward(PlayerAvatar a) => -Vector3.Dot(a.tumble.rb.velocity, a.transform.position.normalized);
        // Velocity (-2, 0, 0) at (5, 0, 0) gives a dot of -2 with the direction, so the pull
        // toward the orb reads 2.
        return new Pull(Toward(p[0]), Toward(p[1]), Toward(p[2]));
    }

    public record Curse(bool Music, int MusicStarts, bool Light, bool Sparks, bool HeldAnimation, bool Tumbling, float Spin,
        int ImpactHurt, float Shake, bool MusicAfter, bool LightAfter, bool SparksAfter, bool HeldAnimationAfter);

    public static Curse CursedMusicBoxValuable()
    {
        PlayerAvatar player = Host.Level(new Vector3(1f, 0f, 0f))[0];
        var box = Host.Add<CursedMusicBoxValuable>("Music Box");
        var grab = box.gameObject.AddComponent<PhysGrabObject>();
        box.cursedMusicSound = new Sound();
        box.curseLight = box.gameObject.AddComponent<Light>();
        box.curseSparks = box.gameObject.AddComponent<ParticleSystem>();
        box.cursedAnimator = box.gameObject.AddComponent<Animator>();
        // One step runs ungrabbed before the grab.
        FrameLoop.Step();
        Host.Grab(grab, player);
        bool music = false, light = false, sparks = false;
        int starts = 0;
        for (int i = 0; i < 50; i++)
        {
            // starts counts only off-to-on changes, so a sound that is played every frame and
            // never stopped counts as one start.
            bool was = box.cursedMusicSound.isPlaying;
            FrameLoop.Step();
            if (!was && box.cursedMusicSound.isPlaying) starts++;
            // The flags are OR-ed over the 50 held steps, so each is true if that effect was on at
            // any point.
            music |= box.cursedMusicSound.isPlaying;
            light |= box.curseLight.enabled;
            sparks |= box.curseSparks.isPlaying;
        }
        // IsHeld is read while still grabbed; the After fields and the tumble, hurt and shake
        // values are read after the release and one more step.
        bool held = box.cursedAnimator.GetBool("IsHeld");
        Host.Release(grab);
        FrameLoop.Step();
        return new Curse(music, starts, light, sparks, held, player.tumble.isTumbling, player.tumble.rb.angularVelocity.y,
            player.tumble.impactHurtDamage, GameDirector.instance.CameraShake.strength, box.cursedMusicSound.isPlaying,
            box.curseLight.enabled, box.curseSparks.isPlaying, box.cursedAnimator.GetBool("IsHeld"));
    }

    public record Push(float DistanceAfter, float HeightBefore, float HeightAfter);

    public static Push PlayerWallBlocker()
    {
        // The player starts 1.2 units from the door at a height of 0.9.
        PlayerAvatar player = Host.Level(new Vector3(1.2f, 0.9f, 0f))[0];
        var door = Host.Add<PlayerWallBlocker>("Door");
        float height = player.transform.position.y;
        FrameLoop.RunSeconds(1f);
        return new Push(Vector3.Distance(door.transform.position, player.transform.position), height, player.transform.position.y);
    }

    public record Gravity(Vector3 Before, Vector3 After);

    public static Gravity LowGravityValuable()
    {
        Host.Level();
        // Physics.gravity is global, so it is read before the prop exists and compared after its
        // first step.
        Vector3 before = Physics.gravity;
        Host.Add<LowGravityValuable>("Low Gravity Orb");
        FrameLoop.Step();
        return new Gravity(before, Physics.gravity);
    }

    public record Fall(Vector3 Position, Vector3 Velocity, float FallDamageGrace);

    /// <summary>
    /// The parameters let a run test an ungenerated level or another game state; the defaults match
    /// what Host.Level sets.
    /// </summary>
    public static Fall FallTeleportTrigger(bool generated = true, GameDirector.gameState state = GameDirector.gameState.Main)
    {
        PlayerAvatar player = Host.Level(Vector3.zero)[0];
        LevelGenerator.Instance.Generated = generated;
        GameDirector.instance.currentState = state;
        Host.Add<FallTeleportTrigger>("Fall Trigger").teleportTarget = Host.Spawn("Spawn Point", new Vector3(0f, 5f, 3f)).transform;
        // One step lets the trigger start before the player is dropped.
        FrameLoop.Step();
        // The player is placed far below at y -150, falling at 40 units/s; the record shows
        // whether position, velocity and fall-damage grace changed.
        player.transform.position = new Vector3(0f, -150f, 0f);
        player.tumble.rb.velocity = new Vector3(0f, -40f, 0f);
        FrameLoop.Step();
        return new Fall(player.transform.position, player.tumble.rb.velocity, player.fallDamageResetTime);
    }

    public record Vending(bool WarningPlayed, bool AnimatorTriggered, string HealthAfterFirst, string HealthAfterSecond);

    /// <summary>
    /// holdFrames is how many frames the first press holds toggleImpulse.
    /// </summary>
    public static Vending GreedyVendingTrap(int holdFrames = 1)
    {
        PlayerAvatar[] players = Host.Level(new Vector3(1f, 0f, 0f), new Vector3(-1f, 0f, 0f));
        var trap = Host.Add<GreedyVendingTrap>("Vending Machine");
        trap.gameObject.AddComponent<PhotonView>();
        var toggle = trap.gameObject.AddComponent<ItemToggle>();
        trap.audioSource = trap.gameObject.AddComponent<AudioSource>();
        // The reported WarningPlayed compares the source's last one-shot with this exact clip
        // instance.
        trap.warningClip = Host.Clip("Warning", 0.5f);
        trap.warningAnimator = trap.gameObject.AddComponent<Animator>();
        FrameLoop.Step();
        Host.Press(toggle, holdFrames);
        // Health is read 1 s after the first press as text such as "100, 100".
        FrameLoop.RunSeconds(1f);
        string first = Healths(players);
        // The second press is followed by no extra step, so its health string reflects only the
        // frames inside Press.
        Host.Press(toggle);
        return new Vending(trap.audioSource.lastOneShot == trap.warningClip, trap.warningAnimator.GetBool("Warn"), first, Healths(players));
    }

    public record Activations(Activation RetriggerableOff, Activation RetriggerableOn);

    /// <summary>
    /// Count is how many times the video switched from stopped to playing.
    /// </summary>
    public record Activation(bool AllOn, bool AllOff, int Count);

    /// <summary>
    /// Each Proximity call builds its own level, so the two runs share no state.
    /// </summary>
    public static Activations NetworkedProximityTrigger() => new Activations(Proximity(false), Proximity(true));

    public static NetworkedProximityTrigger ProximityTrigger(bool retriggerable)
    {
        var trigger = Host.Add<NetworkedProximityTrigger>("Screen");
        trigger.gameObject.AddComponent<PhotonView>();
        trigger.deactivateAfterSeconds = 3f;
        trigger.retriggerable = retriggerable;
        trigger.videoPlayer = trigger.gameObject.AddComponent<VideoPlayer>();
        trigger.externalAudioSource = trigger.gameObject.AddComponent<AudioSource>();
        // A 60 s clip cannot end by itself during the run, so it stops only if the trigger stops
        // it.
        trigger.externalAudioSource.clip = Host.Clip("Song", 60f);
        trigger.startAudioOnActivate = trigger.stopAudioOnDeactivate = true;
        GameObject spotlight = Host.Spawn("Spotlight");
        // The spotlight starts inactive, so activeSelf is true only if the trigger turns it on.
        spotlight.SetActive(false);
        trigger.objectsToToggle = new[] { spotlight };
        trigger.targetAnimator = trigger.gameObject.AddComponent<Animator>();
        return trigger;
    }

    public static Activation Proximity(bool retriggerable)
    {
        PlayerAvatar player = Host.Level(new Vector3(6f, 0f, 0f))[0];
        NetworkedProximityTrigger t = ProximityTrigger(retriggerable);
        // The player walks in from x 6 toward the trigger at the origin at 5 units/s.
        player.tumble.rb.velocity = new Vector3(-5f, 0f, 0f);
        bool allOn = false, allOff = false;
        int count = 0;
        for (int i = 0; i < 400; i++)
        {
            // Once within x 1 the player is stopped and stays near the trigger for the rest of the
            // 400 steps, so Count shows whether it turns on again after its 3 s deactivation.
            if (player.transform.position.x <= 1f) player.tumble.rb.velocity = Vector3.zero;
            bool was = t.videoPlayer.isPlaying;
            FrameLoop.Step();
            bool on = t.videoPlayer.isPlaying;
            // The post-increment makes count++ == 0 true only at the first activation, so allOn
            // checks that one.
            if (!was && on && count++ == 0)
                allOn = t.externalAudioSource.isPlaying && t.objectsToToggle[0].activeSelf && t.targetAnimator.GetBool("Activate");
            // allOff is checked at every switch-off until one passes.
            if (was && !on && !allOff)
                allOff = !t.externalAudioSource.isPlaying && !t.objectsToToggle[0].activeSelf;
        }
        return new Activation(allOn, allOff, count);
    }

    /// <summary>A lane along +X: ball return, foul line, pin zone, stop point; ten pins; the texts.</summary>
    public static BelririxBowlingGameManager BowlingLane()
    {
        var lane = Host.Add<BelririxBowlingGameManager>("Bowling Lane");
        lane.gameObject.AddComponent<PhotonView>();
        // The ball starts exactly at the ball return, so the first Roll begins from a reset ball.
        lane.ballRb = Host.Add<Rigidbody>("Ball", new Vector3(0f, 0.5f, 0f));
        lane.resetPosition = Host.Spawn("Ball Return", new Vector3(0f, 0.5f, 0f)).transform;
        lane.throwStart = Host.Spawn("Foul Line", new Vector3(2f, 0f, 0f)).transform;
        lane.pinZoneStart = Host.Spawn("Pin Zone", new Vector3(15f, 0f, 0f)).transform;
        lane.stopPoint = Host.Spawn("Stop Point", new Vector3(20f, 0f, 0f)).transform;
        lane.pins = Enumerable.Range(0, 10).Select(i =>
        {
            // i % 4 sets the column along x from 16 and i / 4 the row along z, so pin 6 (i = 5)
            // stands at (16.5, 0.5, 0.5), inside the pin zone and short of the stop point.
            GameObject pin = Host.Spawn("Pin " + (i + 1), new Vector3(16f + i % 4 * 0.5f, 0.5f, i / 4 * 0.5f));
            pin.AddComponent<Rigidbody>();
            // Tip in Roll counts only pins whose Renderer is enabled.
            pin.AddComponent<Renderer>();
            pin.AddComponent<Collider>();
            return pin;
        }).ToArray();
        lane.scoreText = Host.Add<TextMeshProUGUI>("Score");
        lane.frameScoreTexts = Enumerable.Range(1, 10).Select(i => Host.Add<TextMeshProUGUI>("Frame " + i)).ToArray();
        lane.playerKillCollider = Host.Add<HurtCollider>("Lane Curse");
        lane.rewardPrefab = Host.Spawn("Reward");
        lane.rewardPrefab.AddComponent<PhotonView>();
        // The reward prefab starts inactive, so RewardEnabled shows whether the lane turned it on.
        lane.rewardPrefab.SetActive(false);
        return lane;
    }

    /// <summary>
    /// The host rolls the ball at the given speed; once it is in the pin zone the host's physics tips
    /// that many standing pins, and once it is past the stop point the late ones. Returns when the
    /// lane has put the ball back.
    /// </summary>
    public static void Roll(BelririxBowlingGameManager lane, int knock, float speed = 10f, int late = 0)
    {
        Rigidbody ball = lane.ballRb;
        ball.velocity = new Vector3(speed, 0f, 0f);
        bool tipped = false;
        void Tip(int count)
        {
            // Only visible, upright pins (up.y above 0.9) are taken, in array order; a count above
            // the number standing tips them all, and a 90 degree turn about z lays each one flat.
            foreach (GameObject pin in lane.pins.Where(p => p.GetComponent<Renderer>().enabled && p.transform.up.y > 0.9f).Take(count))
                pin.transform.rotation = Quaternion.Euler(0f, 0f, 90f) * pin.transform.rotation;
        }
        for (int i = 0; i < 2000; i++)
        {
            FrameLoop.Step();
            // tipped makes the main knock happen only once per roll.
            if (!tipped && ball.position.x >= lane.pinZoneStart.position.x)
            {
                Tip(knock);
                tipped = true;
            }
            // Setting late to 0 afterwards makes the late pins fall only once.
            if (late > 0 && ball.position.x >= lane.stopPoint.position.x)
            {
                Tip(late);
                late = 0;
            }
            // Roll returns when the ball is at rest and within 1e-4 of the return; after 2000
            // steps it returns anyway.
            if (ball.velocity.magnitude == 0f && Vector3.Distance(ball.position, lane.resetPosition.position) < 1e-4f) return;
        }
    }

    public record Bowling(string Frames, string Health, bool RewardEnabled);

    /// <summary>
    /// Frame ten's text is written and then cleared for the new game in the same call, so the
    /// frames shown are those read after each throw; frame ten's result is in the log.
    /// </summary>
    public static Bowling BelririxBowlingGameManager(int[] pins = null)
    {
        PlayerAvatar[] players = Host.Level(new Vector3(-2f, 0f, 3f), new Vector3(-2f, 0f, -3f));
        BelririxBowlingGameManager lane = BowlingLane();
        FrameLoop.Step();
        var frames = new string[10];
        // The default 17 throws make ten frames: strikes in frames one, four and seven, then an
        // open tenth frame of 5 and 3, so no bonus throw follows.
        foreach (int knock in pins ?? new[] { 10, 7, 3, 9, 0, 10, 8, 1, 6, 4, 10, 7, 2, 9, 0, 5, 3 })
        {
            Roll(lane, knock);
            // A text ending in ": " is treated as blank, so each frame keeps the last filled text
            // read after any throw.
            for (int f = 0; f < 10; f++)
                if (!lane.frameScoreTexts[f].text.EndsWith(": ")) frames[f] = lane.frameScoreTexts[f].text;
        }
        return new Bowling(string.Join(" | ", frames.Where(f => f != null)), Healths(players), lane.rewardPrefab.activeSelf);
    }

    /// <summary>A board with a drop line at y 10, two death zones, two reward zones, a held ball.</summary>
    public static PlinkoGameManager PlinkoBoard()
    {
        var board = Host.Add<PlinkoGameManager>("Plinko Board");
        board.gameObject.AddComponent<PhotonView>();
        // The ball starts at y 12, above the drop line at y 10.
        GameObject ball = Host.Spawn("Plinko Ball", new Vector3(0f, 12f, 0f));
        ball.AddComponent<PhysGrabObject>();
        ball.AddComponent<PlinkoGrabTracker>();
        // The Rigidbody comes from PhysGrabObject's RequireComponent.
        board.ballRb = ball.GetComponent<Rigidbody>();
        board.dropStart = Host.Spawn("Drop Start", new Vector3(0f, 10f, 0f)).transform;
        board.maxDropTime = 4f;
        board.deathZones = new List<Transform> { Host.Spawn("Death Left", new Vector3(-2f, 0f, 0f)).transform, Host.Spawn("Death Right", new Vector3(2f, 0f, 0f)).transform };
        board.rewardZones = new[] { "Reward Middle", "Reward Far" }.Select((n, i) =>
        {
            // The reward zones stand at x 0 and x 6, and the death zones at x -2 and x 2.
            GameObject zone = Host.Spawn(n, new Vector3(i * 6f, 0f, 0f));
            zone.AddComponent<Collider>();
            zone.AddComponent<RewardZone>();
            return zone.transform;
        }).ToList();
        board.rewardAudioSource = board.gameObject.AddComponent<AudioSource>();
        board.rewardClip = Host.Clip("Reward", 0.5f);
        board.playerKillCollider = Host.Add<HurtCollider>("Board Curse");
        return board;
    }

    /// <summary>
    /// The player carries the ball above the drop line and holds it there through the board's
    /// reset pause, then lets it fall to the target; a reward zone's trigger reports the entry.
    /// </summary>
    public static void Drop(PlinkoGameManager board, PlayerAvatar player, Vector3 target)
    {
        Rigidbody ball = board.ballRb;
        PhysGrabObject grab = ball.GetComponent<PhysGrabObject>();
        Host.Grab(grab, player);
        ball.velocity = Vector3.zero;
        ball.position = new Vector3(0f, 12f, 0f);
        // The ball is held above the line through resetDelay before release.
        FrameLoop.RunSeconds(board.resetDelay);
        Host.Release(grab);
        // The ball is sent straight to the target at 8 units/s and stopped within 0.1 of it.
        ball.velocity = (target - ball.position).normalized * 8f;
        while (Vector3.Distance(ball.position, target) > 0.1f) FrameLoop.Step();
        ball.velocity = Vector3.zero;
        // A reward zone within 0.5 of the target gets an explicit trigger message; any other
        // target gets none.
        Transform zone = board.rewardZones.FirstOrDefault(z => Vector3.Distance(z.position, target) < 0.5f);
        if (zone != null) ball.gameObject.SendMessage("OnTriggerEnter", zone.GetComponent<Collider>());
    }

    public record Plinko(string HealthAfterDeathDrop, bool RewardClip, bool ClipAfterTimeout);

    public static Plinko PlinkoGameManager()
    {
        PlayerAvatar[] players = Host.Level(new Vector3(-1f, 12f, 0f), new Vector3(1f, 12f, 0f));
        PlinkoGameManager board = PlinkoBoard();
        FrameLoop.Step();
        // The first drop ends at the right death zone, with player one holding, and health is read
        // after it.
        Drop(board, players[0], board.deathZones[1].position);
        string health = Healths(players);
        Drop(board, players[1], board.rewardZones[0].position);
        bool reward = board.rewardAudioSource.lastOneShot == board.rewardClip;
        // Clearing lastOneShot means the final check sees only a clip played after this point.
        board.rewardAudioSource.lastOneShot = null;
        // The third drop ends at (-5, 3, 0), which is no zone; the reward trigger comes only after
        // maxDropTime has passed.
        Drop(board, players[1], new Vector3(-5f, 3f, 0f));
        FrameLoop.RunSeconds(board.maxDropTime + 0.5f);
        board.ballRb.gameObject.SendMessage("OnTriggerEnter", board.rewardZones[1].GetComponent<Collider>());
        return new Plinko(health, reward, board.rewardAudioSource.lastOneShot != null);
    }

    public record Install(string Messages, float Bar, bool StartHidden, bool BgmPlaying, bool LoadedShown, bool CanvasOffAfter);

    /// <summary>A press, and optionally a second one that many frames into the install.</summary>
    public static Install TortadorPlinkoInstaller(int pressAgainAt = -1)
    {
        Host.Level();
        var installer = Host.Add<TortadorPlinkoInstaller>("Installer");
        var toggle = installer.gameObject.AddComponent<ItemToggle>();
        installer.rootCanvas = Host.Spawn("Canvas");
        installer.installerUI = Host.Spawn("Installer UI", default, installer.rootCanvas.transform);
        installer.loadedUI = Host.Spawn("Loaded UI", default, installer.rootCanvas.transform);
        installer.progressBar = Host.Add<Slider>("Progress Bar", default, installer.installerUI.transform);
        installer.statusText = Host.Add<TextMeshProUGUI>("Status", default, installer.installerUI.transform);
        installer.startButton = Host.Add<Button>("Start Button", default, installer.installerUI.transform);
        installer.bgm = installer.gameObject.AddComponent<AudioSource>();
        installer.bgm.clip = Host.Clip("Installer Music", 60f);
        // The idle screen starts active, so StartHidden shows whether the press turned it off
        // together with the start button.
        installer.disableOnStart = Host.Spawn("Idle Screen");
        FrameLoop.Step();
        Host.Press(toggle);
        bool started = !installer.disableOnStart.activeSelf && !installer.startButton.gameObject.activeSelf;
        bool bgm = installer.bgm.isPlaying;
        var messages = new List<string>();
        // The loop ends when the loaded UI appears, or after 3000 steps.
        for (int i = 0; i < 3000 && !installer.loadedUI.activeSelf; i++)
        {
            if (i == pressAgainAt) Host.Press(toggle);
            FrameLoop.Step();
            // Null texts are skipped, and a message is added only when it differs from the
            // previous one.
            if (installer.statusText.text != null && (messages.Count == 0 || messages[^1] != installer.statusText.text))
                messages.Add(installer.statusText.text);
        }
        float bar = installer.progressBar.value;
        bool loaded = installer.loadedUI.activeSelf && !installer.installerUI.activeSelf;
        // The canvas is checked 3.1 s after the loop ends.
        FrameLoop.RunSeconds(3.1f);
        return new Install(string.Join(" | ", messages), bar, started, bgm, loaded, !installer.rootCanvas.activeSelf);
    }

    /// <summary>A player whose CharacterController has a "Top Camera" child, or none.</summary>
    public static PlayerAvatar CameraPlayer(string name, Vector3 at, bool withCamera = true)
    {
        PlayerAvatar player = Host.Player(name, at);
        // The controller is a child of the player, and the camera a child of the controller.
        Transform controller = Host.Add<CharacterController>("Controller", at, player.transform).transform;
        if (withCamera) Host.Spawn("Top Camera", at, controller);
        return player;
    }

    public record Vhs(bool FirstGrabberHasEffect, bool LaterGrabberHasEffect);

    public static Vhs VHSShaderOnItemGrab()
    {
        Host.Level();
        // These players are made after Host.Level, so each joins the player list from its own
        // Awake.
        PlayerAvatar first = CameraPlayer("Player 1", new Vector3(1f, 0f, 0f));
        PlayerAvatar later = CameraPlayer("Player 2", new Vector3(-1f, 0f, 0f));
        PhysGrabObject tape = VhsTape();
        FrameLoop.Step();
        Host.Grab(tape, first);
        FrameLoop.Step();
        Host.Release(tape);
        // The second grab follows the release with no step between them.
        Host.Grab(tape, later);
        FrameLoop.Step();
        return new Vhs(HasVhs(first), HasVhs(later));
    }

    public static PhysGrabObject VhsTape()
    {
        var tape = Host.Add<VHSShaderOnItemGrab>("Cursed Tape");
        // The prefab object is inactive, so a copy has to be activated to show.
        GameObject effect = Host.Spawn("VHS Effect Prefab");
        effect.SetActive(false);
        tape.vhsShaderPrefab = effect.AddComponent<VHSEffect>();
        return tape.gameObject.AddComponent<PhysGrabObject>();
    }

    /// <summary>
    /// Inactive children are included, so an effect that is present but disabled still counts.
    /// </summary>
    public static bool HasVhs(PlayerAvatar player) => player.GetComponentInChildren<VHSEffect>(true) != null;

    public record Water(bool HasWaterBase);

    public static Water GerstnerDisplace()
    {
        Host.Level();
        var water = Host.Add<GerstnerDisplace>("Water");
        FrameLoop.Step();
        // The result shows only whether a WaterBase was present on the object after one step.
        return new Water(water.GetComponent<WaterBase>() != null);
    }

    /// <summary>
    /// Health values are joined in the order given, for example "100, 75".
    /// </summary>
    public static string Healths(IEnumerable<PlayerAvatar> players) => string.Join(", ", players.Select(p => p.playerHealth.health));
}
