using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    [Fact]
    public void LowGravityValuable()
    {
        FrameLoop.Reset();
        new GameObject("Orb").AddComponent<LowGravityValuable>();
        FrameLoop.Step();
        Assert.Equal(-1.2f, Physics.gravity.y);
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
    public void NetworkedProximityTrigger()
    {
        Scenes.Activations r = Scenes.NetworkedProximityTrigger();
        Assert.Equal(new Scenes.Activation(true, true, 1), r.RetriggerableOff);
        Assert.True(r.RetriggerableOn.AllOn && r.RetriggerableOn.AllOff && r.RetriggerableOn.Count > 1);
    }
}
