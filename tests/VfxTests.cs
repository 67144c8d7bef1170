using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace PepsimanSurvivor.Tests
{
    // Job 19's rules, in this process on the stand-in engine: a bundle effect's life comes from its particle systems
    // and the |delay= markers above them (at most 8 s), counted at the spawn's delay scale when that is above one;
    // delayed children switch on at their marker times the delay scale; an unreadable marker switches on at once; the
    // instance is destroyed 1.5 s after its life.
    public class VfxTests
    {
        const string Bundle = @"UnityStandInBundle 1
gameobject PepsiVfx_Slam
  particlesystem
    duration 1
    startlifetime 0.5
    simulationspeed 1
  child Late|delay=0.5
    active false
    child Later|delay=0.25
      active false
      particlesystem
        duration 1
        startlifetime 1
        simulationspeed 0.8
  child Bad|delay=x
    active false
gameobject PepsiVfx_Warp
  particlesystem
    duration 30
    startlifetime 1
    simulationspeed 1
";

        static object Call(string name, params object[] args) => typeof(Plugin).Assembly.GetType("PepsimanSurvivor.PepsiVfx")
            .GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        static GameObject Spawn(string id, float scale, float delayScale) =>
            (GameObject)Call("Spawn", id, Vector3.zero, Quaternion.identity, scale, 0f, null, delayScale);
        static bool On(GameObject fx, string path) => fx.transform.Find(path).gameObject.activeSelf;

        [Fact]
        public void EffectLifeDelayMarkersAndExpiry()
        {
            string dir = Directory.CreateTempSubdirectory("pepsivfx").FullName;
            File.WriteAllText(Path.Combine(dir, "pepsimanvfx"), Bundle);
            Call("Init", dir);

            // Life at delay scale 2: max((1 + 0.5) / 1, (0.5 + 0.25) * 2 + (1 + 1) / 0.8) = 4 s.
            GameObject slam = Spawn("Slam", 2f, 2f), warp = Spawn("Warp", 1f, 1f);
            Assert.Equal(Vector3.one * 2f, slam.transform.localScale);
            Stubs.Engine.Tick();
            Assert.True(On(slam, "Bad|delay=x"));
            Assert.False(On(slam, "Late|delay=0.5/Later|delay=0.25"));
            Stubs.Engine.Run(0.5f);
            Assert.True(On(slam, "Late|delay=0.5/Later|delay=0.25"));
            Assert.False(On(slam, "Late|delay=0.5"));
            Stubs.Engine.Run(0.5f);
            Assert.True(On(slam, "Late|delay=0.5"));
            Stubs.Engine.Run(4.45f);
            Assert.True(slam != null);
            Stubs.Engine.Run(0.06f);
            Assert.True(slam == null);
            // 31 s of particles are capped at 8 s.
            Stubs.Engine.Run(3.89f);
            Assert.True(warp != null);
            Stubs.Engine.Run(0.1f);
            Assert.True(warp == null);
        }
    }
}
