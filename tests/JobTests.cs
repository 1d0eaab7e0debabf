/*
 * Runs one xUnit fact per job: each builds that job's scene through Scenes, reads back a small
 * result record and asserts on its fields. Several facts then build a second level with Host.Level
 * and drive it with FrameLoop.Step or FrameLoop.RunSeconds to check one more case by hand.
 * Parallel runs are disabled for the whole assembly, which keeps facts that read or set shared
 * state such as Physics.gravity, PhotonNetwork.OfflineMode or objects found with FindObjectOfType
 * from running at the same time.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test per row of shared/JOBS.md, through the example's scene for it.</summary>
public class JobTests
{
    [Fact]
    public void AudioReactiveMaterial() => Assert.Equal(new Scenes.Materials("Active", "Idle"), Scenes.AudioReactiveMaterial());

    [Fact]
    public void CubeWalk()
    {
        Scenes.Walk r = Scenes.CubeWalk();
        // Only the prefix is checked: the first four x positions at rest must be 0 to 3 at two
        // decimals.
        Assert.StartsWith("0.00, 1.00, 2.00, 3.00", r.XAtRest);
        Assert.Equal(("Red", "Black"), (r.WhileLoud, r.After));
    }

    [Fact]
    public void KinematicCoasterMover()
    {
        Scenes.Ride r = Scenes.KinematicCoasterMover();
        // The regex drops everything from Arrivals but the waypoint names, so timing text cannot
        // break the match; the order 1, 2, 10, 1 shows the ride reaching the last waypoint and
        // looping back to the first.
        Assert.Equal("Waypoint_1 Waypoint_2 Waypoint_10 Waypoint_1", string.Join(" ", Regex.Matches(r.Arrivals, @"Waypoint_\d+").Select(m => m.Value)));
        // The heading toward Waypoint_2 must point almost wholly along +x.
        Assert.True(r.HeadingToWaypoint2.x > 0.99f);
        // The stop at the end must last about one second, allowing 0.95 to 1.1.
        Assert.InRange(r.WaitAtEnd, 0.95f, 1.1f);
        Assert.Equal(2, r.GizmoLines);
    }

    [Fact]
    public void CoasterSeatCarrier()
    {
        Scenes.Carried r = Scenes.CoasterSeatCarrier();
        Assert.True(r.Latched);
        // Passing r.ToString() as the message prints the whole record if the cart moved 5 or less
        // or the rider fell 1.5 or more behind it.
        Assert.True(r.CartTravel > 5f && r.MaxGapWhileMoving < 1.5f, r.ToString());

        // The latched player dies; the seat takes the other player beside it.
        PlayerAvatar[] p = Host.Level(new Vector3(0f, 1f, -3f), new Vector3(0f, 1f, -3f));
        KinematicCoasterMover cart = Scenes.Coaster();
        // Both players stand at the seat's position, and the seat is parented to the cart so it
        // moves with it.
        cart.gameObject.AddComponent<CoasterSeatCarrier>().seatPoint = Host.Spawn("Seat", new Vector3(0f, 1f, -3f), cart.transform).transform;
        // One step lets the carrier latch onto a player before that player is disabled.
        FrameLoop.Step();
        p[0].isDisabled = true;
        FrameLoop.Step();
        // The tumble state shows the seat has taken the second player.
        Assert.True(p[1].tumble.isTumbling);
    }

    [Fact]
    public void CursedRollerValuable()
    {
        Scenes.Roller r = Scenes.CursedRollerValuable();
        // The valuable must hold on for five seconds, give or take 0.05.
        Assert.InRange(r.HeldSeconds, 4.95f, 5.05f);
        Assert.True(r.TossSpeed >= 29f && !r.RegrabbedInCooldown && r.RegrabbedAfter && r.Wandered > 0.5f, r.ToString());
    }

    [Fact]
    public void ChasingSkullValuable()
    {
        Scenes.Chase r = Scenes.ChasingSkullValuable();
        Assert.True(r.DistanceAfter < r.DistanceBefore - 2f && r.Tumbling && r.PushedAway > 20f, r.ToString());
        // Exactly zero: holding the skull must not change its speed at all.
        Assert.Equal(0f, r.SpeedChangeWhileHeld);
    }

    [Fact]
    public void CursedFollowCat()
    {
        Scenes.Follow r = Scenes.CursedFollowCat();
        Assert.True(r.NearerAfter < 1f && r.FartherAfter > 15f, r.ToString());
        Assert.True(r.TiltBeforeReset > 45f && r.TiltAfterReset < 1f, r.ToString());
    }

    [Fact]
    public void CursedBlackHoleOrbValuable()
    {
        Scenes.Pull r = Scenes.CursedBlackHoleOrbValuable();
        // Precision 3 rounds both values to three decimals before comparing, so the pull near the
        // orb must be 75.
        Assert.Equal(75f, r.Near, 3);
        // Neither the holder nor a player far away may feel any pull.
        Assert.Equal((0f, 0f), (r.Holder, r.Far));
    }

    [Fact]
    public void CursedMusicBoxValuable()
    {
        Scenes.Curse r = Scenes.CursedMusicBoxValuable();
        // MusicStarts == 1 means the music starts once, not again on later frames.
        Assert.True(r.Music && r.MusicStarts == 1 && r.Light && r.Sparks && r.HeldAnimation && r.Tumbling, r.ToString());
        Assert.True(r.Spin > 0f && r.ImpactHurt == 5 && r.Shake == 3f, r.ToString());
        Assert.False(r.MusicAfter || r.LightAfter || r.SparksAfter || r.HeldAnimationAfter, r.ToString());
    }

    [Fact]
    public void PlayerWallBlocker()
    {
        Scenes.Push r = Scenes.PlayerWallBlocker();
        Assert.True(r.DistanceAfter > 2f);
        Assert.Equal(r.HeightBefore, r.HeightAfter);
    }

    [Fact]
    public void LowGravityValuable()
    {
        Scenes.Gravity r = Scenes.LowGravityValuable();
        // The tuple compares the y of gravity before and after the valuable appears.
        Assert.Equal((-9.81f, -1.2f), (r.Before.y, r.After.y));

        // Gravity comes back when the last of two is destroyed.
        LowGravityValuable first = Object.FindObjectOfType<LowGravityValuable>();
        GameObject second = Host.Spawn("Second Orb");
        // A second orb, so that gravity is shared by two instances.
        second.AddComponent<LowGravityValuable>();
        // The step lets the second instance set itself up before the first is destroyed.
        FrameLoop.Step();
        Object.Destroy(first.gameObject);
        // One orb still remains, so gravity stays low.
        Assert.Equal(-1.2f, Physics.gravity.y);
        Object.Destroy(second);
        Assert.Equal(-9.81f, Physics.gravity.y);
    }

    [Fact]
    public void FallTeleportTrigger()
    {
        Scenes.Fall r = Scenes.FallTeleportTrigger();
        // One interpolated string checks all three values: the player is placed at (0, 5, 3), at
        // rest, with a grace value of 2.
        Assert.Equal("(0.00, 5.00, 3.00) (0.00, 0.00, 0.00) 2", $"{r.Position} {r.Velocity} {r.FallDamageGrace}");
    }

    [Fact]
    public void GreedyVendingTrap() => Assert.Equal(new Scenes.Vending(true, true, "100, 100", "0, 0"), Scenes.GreedyVendingTrap());

    [Fact]
    public void NetworkedProximityTrigger()
    {
        Scenes.Activations r = Scenes.NetworkedProximityTrigger();
        // A trigger that cannot retrigger turns on and off exactly once.
        Assert.Equal(new Scenes.Activation(true, true, 1), r.RetriggerableOff);
        Assert.True(r.RetriggerableOn.AllOn && r.RetriggerableOn.AllOff && r.RetriggerableOn.Count > 1);

        // Another client's countdown ends first, and its deactivation reaches this one.
        Host.Level(new Vector3(1f, 0f, 0f));
        // Offline mode lets the RPC below run on this client without a server.
        PhotonNetwork.OfflineMode = true;
        NetworkedProximityTrigger t = Scenes.ProximityTrigger(false);
        FrameLoop.RunSeconds(1f);
        // AllBuffered delivers the deactivation here as though another client's countdown had
        // ended first.
        t.photonView.RPC("DeactivateTrigger", RpcTarget.AllBuffered);
        FrameLoop.RunSeconds(1f);
        Assert.False(t.videoPlayer.isPlaying);
    }

    [Fact]
    public void BelririxBowlingGameManager()
    {
        Scenes.Bowling r = Scenes.BelririxBowlingGameManager();
        // Frame 10 shows only the 5 of its first roll.
        Assert.Equal("Frame 1: STRIKE (10) | Frame 2: 7 / SPARE | Frame 3: 9 / 0 | Frame 4: STRIKE (10) | Frame 5: 8 / 1 | "
            + "Frame 6: 6 / SPARE | Frame 7: STRIKE (10) | Frame 8: 7 / 2 | Frame 9: 9 / 0 | Frame 10: 5", r.Frames);
        Assert.Equal(("100, 100", true), (r.Health, r.RewardEnabled));

        // Pins still toppling when the ball reaches the stop point count for that throw.
        Host.Level();
        BelririxBowlingGameManager lane = Scenes.BowlingLane();
        FrameLoop.Step();
        // Six pins fall before the stop point and four after it; all ten count, so frame 1 reads
        // as a strike.
        Scenes.Roll(lane, 6, late: 4);
        Assert.Equal("Frame 1: STRIKE (10)", lane.frameScoreTexts[0].text);
    }

    [Fact]
    public void PlinkoGameManager()
    {
        Scenes.Plinko r = Scenes.PlinkoGameManager();
        Assert.Equal("0, 100", r.HealthAfterDeathDrop);
        Assert.True(r.RewardClip);
        Assert.False(r.ClipAfterTimeout);
    }

    [Fact]
    public void TortadorPlinkoInstaller()
    {
        Scenes.Install r = Scenes.TortadorPlinkoInstaller();
        Assert.Equal("Initializing Installer... | Decrypting Payload... | Installing Tortador-Kernel... | "
            + "Configuring Quantum Drivers... | Patching BIOS... | Finalizing Setup...", r.Messages);
        // The same messages, progress at 1 and all four flags true.
        Assert.Equal(new Scenes.Install(r.Messages, 1f, true, true, true, true), r);
        // A second press while it installs changes nothing.
        Assert.Equal(r, Scenes.TortadorPlinkoInstaller(pressAgainAt: 100));
    }

    [Fact]
    public void VHSShaderOnItemGrab() => Assert.Equal(new Scenes.Vhs(true, false), Scenes.VHSShaderOnItemGrab());

    [Fact]
    public void GerstnerDisplace() => Assert.True(Scenes.GerstnerDisplace().HasWaterBase);
}
