/*
 * Checks the rules and edge cases that the job scenes rest on by building small levels with Host,
 * stepping them with FrameLoop and asserting on health strings, UI text, velocities and flags.
 * Most facts place players with Host.Level, add the component and take one FrameLoop.Step before
 * acting, so the component is set up first. Game folds a bowling run into its health string and
 * reward flag, which lets both bowling facts compare one tuple.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void BowlingScoresATimedOutThrowOnceAndPunishesALowGame()
    {
        // Twenty rolls of two pins total 40: both players end at 0 health and there is no reward.
        Assert.Equal(("0, 0", false), Game(Enumerable.Repeat(2, 20)));

        PlayerAvatar[] players = Host.Level(Vector3.zero);
        BelririxBowlingGameManager lane = Scenes.BowlingLane();
        // With no kill collider, the low game below (21 pins) must still finish and leave the
        // player at 100 health.
        lane.playerKillCollider = null;
        FrameLoop.Step();
        // A throw of 0.3 seconds times out and scores 0 once, so the next roll of 3 closes frame 1
        // as 0 / 3.
        Scenes.Roll(lane, 0, 0.3f);
        Scenes.Roll(lane, 3);
        Assert.Equal("Frame 1: 0 / 3", lane.frameScoreTexts[0].text);
        // Eighteen single pins fill frames 2 to 10.
        for (int i = 0; i < 18; i++) Scenes.Roll(lane, 1);
        Assert.Equal(100, players[0].playerHealth.health);
    }

    /// <summary>
    /// Five spares, then ten zeros: with spare bonuses the total is 4 × 15 + 10 = 70, enough for
    /// full health and the reward.
    /// </summary>
    [Fact]
    public void BowlingRewardsAGameAtTheThreshold() => Assert.Equal(("100, 100", true), Game(Enumerable.Repeat(5, 10).Concat(Enumerable.Repeat(0, 10))));

    static (string, bool) Game(System.Collections.Generic.IEnumerable<int> pins)
    {
        Scenes.Bowling r = Scenes.BelririxBowlingGameManager(pins.ToArray());
        return (r.Health, r.RewardEnabled);
    }

    [Fact]
    public void PlinkoKillsTheLastHolderOncePerZoneARoundAndIgnoresTriggersOutsideADrop()
    {
        PlayerAvatar[] p = Host.Level(new Vector3(-1f, 12f, 0f), new Vector3(1f, 12f, 0f));
        PlinkoGameManager board = Scenes.PlinkoBoard();
        FrameLoop.Step();
        // Entering a reward zone outside a drop must play no clip.
        board.ballRb.gameObject.SendMessage("OnTriggerEnter", board.rewardZones[0].GetComponent<Collider>());
        Assert.Null(board.rewardAudioSource.lastOneShot);

        Host.Grab(board.ballRb.GetComponent<PhysGrabObject>(), p[0]);
        // p[1] drops the ball last, so only p[1] dies.
        Scenes.Drop(board, p[1], board.deathZones[0].position);
        Assert.Equal("100, 0", Scenes.Healths(p));
        // Revived while the ball still lies in the zone, through the pause and a drop that times
        // out: no second kill.
        p[1].playerHealth.health = 100;
        // Waits through the reset pause and a full drop timeout, plus half a second.
        FrameLoop.RunSeconds(board.resetDelay + board.maxDropTime + 0.5f);
        Assert.Equal("100, 100", Scenes.Healths(p));
        // Carried up again, the ball starts a new round in which the zone kills once more.
        Scenes.Drop(board, p[0], board.deathZones[0].position);
        // This time p[0] is the last holder and dies, so the zone kills again in the new round.
        Assert.Equal("0, 100", Scenes.Healths(p));
    }

    [Fact]
    public void VendingPressHeldWithinCooldownCountsOnce() =>
        Assert.Equal(new Scenes.Vending(true, true, "100, 100", "0, 0"), Scenes.GreedyVendingTrap(holdFrames: 10));

    [Fact]
    public void ProximityIgnoresDisabledPlayersAndPausesItsCountdown()
    {
        PlayerAvatar[] p = Host.Level(new Vector3(1f, 0f, 0f), new Vector3(-1f, 0f, 0f));
        p[0].isDisabled = p[1].isDisabled = true;
        NetworkedProximityTrigger t = Scenes.ProximityTrigger(false);
        FrameLoop.RunSeconds(1f);
        Assert.False(t.videoPlayer.isPlaying);
        p[1].isDisabled = false;
        FrameLoop.RunSeconds(1f);
        Assert.True(t.videoPlayer.isPlaying);
        p[1].isDisabled = true;
        // While the only nearby player is disabled the countdown pauses, so the video keeps
        // playing through these five seconds.
        FrameLoop.RunSeconds(5f);
        Assert.True(t.videoPlayer.isPlaying);
        p[1].isDisabled = false;
        FrameLoop.RunSeconds(2.5f);
        // Two and a half more enabled seconds finish the countdown.
        Assert.False(t.videoPlayer.isPlaying);
    }

    [Fact]
    public void CoasterWithoutLoopStopsAtTheLastWaypoint()
    {
        Scenes.Ride r = Scenes.KinematicCoasterMover(loop: false);
        // [^2] takes the text just before the last " at ", which must end with the final waypoint
        // name.
        Assert.EndsWith("Waypoint_10", r.Arrivals.Split(" at ")[^2]);
        Assert.False(r.Enabled);
    }

    [Fact]
    public void SkullAddsNoForceAtMaxSpeed()
    {
        Host.Level(new Vector3(10f, 0f, 0f));
        var skull = Host.Add<ChasingSkullValuable>("Skull");
        skull.gameObject.AddComponent<PhysGrabObject>();
        FrameLoop.Step();
        // At exactly maxSpeed along z, the step must leave the velocity unchanged.
        skull.rb.velocity = new Vector3(0f, 0f, skull.maxSpeed);
        FrameLoop.Step();
        Assert.Equal(new Vector3(0f, 0f, skull.maxSpeed), skull.rb.velocity);
    }

    [Fact]
    public void FallTeleportWaitsForTheGeneratedLevelInMain()
    {
        // The player stays far below (y under -150) if the level was not generated or the state is
        // Load.
        Assert.True(Scenes.FallTeleportTrigger(generated: false).Position.y < -150f);
        Assert.True(Scenes.FallTeleportTrigger(state: GameDirector.gameState.Load).Position.y < -150f);
    }

    [Fact]
    public void VhsSkipsPlayersWithoutControllerOrCamera()
    {
        Host.Level();
        PlayerAvatar bare = Host.Player("No Controller", Vector3.zero);
        PlayerAvatar blind = Scenes.CameraPlayer("No Camera", Vector3.zero, withCamera: false);
        PhysGrabObject tape = Scenes.VhsTape();
        FrameLoop.Step();
        Host.Grab(tape, bare);
        Host.Grab(tape, blind);
        FrameLoop.Step();
        // Neither player may get the VHS effect: one lacks a controller, the other a camera.
        Assert.False(Scenes.HasVhs(bare) || Scenes.HasVhs(blind));
    }
}
