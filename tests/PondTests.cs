/*
 * Tests where koi appear and how they move. A placed pond gets a KoiSchool of three skinned koi
 * unless it is a river section or has shape -1; the koi hide while the player is far away and
 * return when the player comes back. The movement tests step frames and check that every fish
 * stays inside its shape and under water, faces its motion, wags its tail and keeps clear of a
 * player standing in the pond. The last tests call the outline, blend, bone, random and KeepInside
 * rules directly.
 */
using System;
using System.Linq;
using RunicLilyPads;
using UnityEngine;
using Xunit;

namespace WaterGardensKoi.Tests
{
    /// <summary>
    /// An empty marker component; adding it to a piece is enough to keep that piece from getting a
    /// KoiSchool.
    /// </summary>
    public sealed class RiverGardenSection : MonoBehaviour { }

    public class PondTests
    {
        [Fact]
        public void PondsBesideThePlayerGetKoiThatHideWhenThePlayerLeaves()
        {
            var player = World.Start();
            var pond = GardenPiece.Place(new Vector3(5, 0, 0), 0, 6, 1.2f);
            var river = GardenPiece.Place(new Vector3(-5, 0, 0), 0, 6, 1.2f);
            river.gameObject.AddComponent<RiverGardenSection>();
            var negative = GardenPiece.Place(new Vector3(0, 0, 8), -1, 6, 1.2f);
            Engine.Run(1);
            Assert.Null(river.GetComponent<KoiSchool>());
            Assert.Null(negative.GetComponent<KoiSchool>());
            var koi = World.Koi(pond);
            Assert.Equal(new[] { "pond_koi_orange", "pond_koi_gold", "pond_koi_kohaku" }, koi.Select(k => k.name));
            foreach (var fish in koi)
            {
                var renderer = fish.GetComponent<SkinnedMeshRenderer>();
                Assert.Same(pond.transform, fish.parent);
                // Substring(9) strips "pond_koi_", so pond_koi_orange must use the mesh "Koi
                // orange", and every mesh has six bones.
                Assert.Equal("Koi " + fish.name.Substring(9), renderer.sharedMesh.name);
                Assert.Equal(6, renderer.bones.Length);
            }
            player.transform.position = new Vector3(70, 0, 0);
            Engine.Run(1);
            // At 70 units away the koi are deactivated, not destroyed: World.Koi with true, which
            // includes inactive ones, still finds all three.
            Assert.Empty(World.Koi(pond));
            Assert.Equal(3, World.Koi(pond, true).Length);
            player.transform.position = Vector3.zero;
            Engine.Run(1);
            Assert.Equal(3, World.Koi(pond).Length);
        }

        [Fact]
        public void KoiSwimInsideEveryShapeBelowTheSurfaceFacingTheirWay()
        {
            World.Start();
            // Shapes 0 to 3 side by side at x -12, -4, 4 and 12, each of size 5.
            var ponds = Enumerable.Range(0, 4).Select(shape => GardenPiece.Place(new Vector3(shape * 8 - 12, 0, 6), shape, 5, 1.2f)).ToArray();
            Engine.Run(1);
            int moves = 0, facing = 0;
            foreach (var pond in ponds)
            {
                var koi = World.Koi(pond);
                var last = koi.Select(k => k.position).ToArray();
                var tails = koi.Select(k => k.GetComponent<SkinnedMeshRenderer>().bones[5].localRotation).ToArray();
                for (int frame = 0; frame < 90; frame++)
                {
                    Engine.Frame();
                    for (int i = 0; i < koi.Length; i++)
                    {
                        Vector3 local = koi[i].position - pond.transform.position, moved = koi[i].position - last[i], forward = koi[i].forward;
                        // A Distance below 1 is inside the outline; 1 is the rim.
                        Assert.True(KoiMath.Distance(pond.Shape, local.x, local.z, 5) < 1, $"shape {pond.Shape}: koi {i} outside at {local}");
                        Assert.True(koi[i].position.y < 0, $"shape {pond.Shape}: koi {i} above the surface");
                        Assert.True(moved.sqrMagnitude > 0, $"shape {pond.Shape}: koi {i} stopped");
                        moves++;
                        // A positive dot product between the step and the fish's forward axis
                        // counts the step as facing its way; 90% of steps must.
                        if (moved.x * forward.x + moved.y * forward.y + moved.z * forward.z > 0) facing++;
                        last[i] = koi[i].position;
                    }
                }
                // Bone 5, the last of the six, must have turned about y over the 90 frames.
                for (int i = 0; i < koi.Length; i++) Assert.NotEqual(tails[i].y, koi[i].GetComponent<SkinnedMeshRenderer>().bones[5].localRotation.y);
            }
            Assert.True(facing > moves * .9, $"{facing} of {moves} moves face forward");
        }

        [Fact]
        public void APlayerInThePondPushesNearbyKoiAway()
        {
            var player = World.Start();
            // The same seed (x * .163 + z * .087), so both schools swim the same paths.
            var alone = GardenPiece.Place(new Vector3(8.7f, 0, 0), 0, 6, 1.2f);
            var visited = GardenPiece.Place(new Vector3(0, 0, 16.3f), 0, 6, 1.2f);
            Engine.Run(1);
            // The player stands where the first koi's path leads in a second.
            Vector3 ahead = visited.GetComponent<KoiSchool>().Position(0, KoiSchool.Clock + 1);
            player.transform.position = new Vector3(ahead.x, 0, ahead.z);
            float Away(GardenPiece pond)
            {
                // Each fish is moved into the visited pond's frame before measuring, so both
                // ponds' koi are measured against the same player position and only the player's
                // presence differs.
                Vector3 fish = World.Koi(pond)[0].position - pond.transform.position + visited.transform.position - player.transform.position;
                return Mathf.Sqrt(fish.x * fish.x + fish.z * fish.z);
            }
            float with = 0, without = 0;
            // Averaged over 60 frames, the pushed koi must stay at least 0.2 farther away.
            for (int frame = 0; frame < 60; frame++) { Engine.Frame(); with += Away(visited) / 60; without += Away(alone) / 60; }
            Assert.True(with > without + .2f, $"on average {with} from the player, {without} without the player");
        }

        [Fact]
        public void OutlineBlendBoneAndRandomRules()
        {
            // Size 2 puts shape 0's rim at 1 along x, while shape 1's rim along z sits at 0.65.
            Assert.Equal(1, KoiMath.Distance(0, 1, 0, 2), 6);
            Assert.Equal(1, KoiMath.Distance(1, 0, .65, 2), 6);
            // The notch of shape 2 is the same dip on every lap.
            Assert.Equal((.6, .6), (Math.Round(KoiMath.Radius(2, 0), 6), Math.Round(KoiMath.Radius(2, 4 * Math.PI), 6)));
            // Blend clamps to 0 below and 1 above; in between, 0.25 gives 0.15625, matching 3t² −
            // 2t³.
            Assert.Equal((0, .15625, .5, 1), (KoiMath.Blend(-1, 1), KoiMath.Blend(.25, 1), KoiMath.Blend(.5, 1), KoiMath.Blend(5, 1)));
            // Argument 1 maps to 0 and -1 to 5, the two ends of the six bone indexes; 0.03 gives
            // 2.
            Assert.Equal((0, 2, 5), (KoiMath.BoneCoordinate(1), Math.Round(KoiMath.BoneCoordinate(.03), 6), KoiMath.BoneCoordinate(-1)));
            var samples = Enumerable.Range(0, 3000).Select(i => KoiMotion.Random(1.7, i % 7, i, i % 3)).ToArray();
            // BitDecrement(1.0) is the largest double below 1, so the samples lie in [0, 1).
            Assert.All(samples, sample => Assert.InRange(sample, 0, Math.BitDecrement(1.0)));
            Assert.True(samples.Min() < .01 && samples.Max() > .99);
            // The same arguments give the same value: sample 5 was made from 5 % 7 = 5, 5 and 5 %
            // 3 = 2.
            Assert.Equal(samples[5], KoiMotion.Random(1.7, 5, 5, 2));
        }

        [Fact]
        public void KeepInsidePullsPointsBackToTheRimAtTheirHeight()
        {
            World.Start();
            var pond = GardenPiece.Place(new Vector3(5, 0, 0), 1, 6, 1.2f);
            Engine.Run(1);
            var school = pond.GetComponent<KoiSchool>();
            var inner = new Vector3(5.5f, -.3f, .2f);
            // A point already inside comes back unchanged.
            Assert.Equal(inner, school.KeepInside(inner, 0));
            // A point 9 units out along +z is pulled back along its own direction: x stays at the
            // centre, y keeps -0.3, and it lands between 0.7 and 0.9, just inside the rim.
            Vector3 kept = school.KeepInside(new Vector3(5, -.3f, 9), 0), local = kept - pond.transform.position;
            Assert.Equal(-.3f, kept.y);
            Assert.InRange(KoiMath.Distance(1, local.x, local.z, 6), .7, .9);
            Assert.True(local.z > 0 && Math.Abs(local.x) < 1e-4);
        }
    }
}
