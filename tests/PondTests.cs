using System.Linq;
using RunicLilyPads;
using UnityEngine;
using Xunit;

namespace WaterGardensKoi.Tests
{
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
                Assert.Equal("Koi " + fish.name.Substring(9), renderer.sharedMesh.name);
                Assert.Equal(6, renderer.bones.Length);
            }
            player.transform.position = new Vector3(70, 0, 0);
            Engine.Run(1);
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
            var ponds = Enumerable.Range(0, 4).Select(shape => GardenPiece.Place(new Vector3(shape * 8 - 12, 0, 6), shape, 5, 1.2f)).ToArray();
            Engine.Run(1);
            int moves = 0, facing = 0;
            foreach (var pond in ponds)
            {
                var koi = World.Koi(pond);
                var last = koi.Select(k => k.position).ToArray();
                var tails = koi.Select(k => k.GetComponent<SkinnedMeshRenderer>().bones[5].localRotation).ToArray();
                var travelled = new float[koi.Length];
                for (int frame = 0; frame < 90; frame++)
                {
                    Engine.Frame();
                    for (int i = 0; i < koi.Length; i++)
                    {
                        Vector3 local = koi[i].position - pond.transform.position, moved = koi[i].position - last[i], forward = koi[i].forward;
                        Assert.True(KoiMath.Distance(pond.Shape, local.x, local.z, 5) < 1, $"shape {pond.Shape}: koi {i} outside at {local}");
                        Assert.True(koi[i].position.y < 0, $"shape {pond.Shape}: koi {i} above the surface");
                        travelled[i] += moved.magnitude; moves++;
                        if (moved.x * forward.x + moved.y * forward.y + moved.z * forward.z > 0) facing++;
                        last[i] = koi[i].position;
                    }
                }
                for (int i = 0; i < koi.Length; i++)
                {
                    Assert.True(travelled[i] > .2f, $"shape {pond.Shape}: koi {i} swam only {travelled[i]}");
                    Assert.NotEqual(tails[i].y, koi[i].GetComponent<SkinnedMeshRenderer>().bones[5].localRotation.y);
                }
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
            // The player stands where the first koi's path leads in half a second.
            Vector3 ahead = visited.GetComponent<KoiSchool>().Position(0, KoiSchool.Clock + .5);
            player.transform.position = new Vector3(ahead.x, 0, ahead.z);
            Engine.Run(.5f);
            float Away(GardenPiece pond)
            {
                Vector3 fish = World.Koi(pond)[0].position - pond.transform.position + visited.transform.position - player.transform.position;
                return Mathf.Sqrt(fish.x * fish.x + fish.z * fish.z);
            }
            Assert.True(Away(visited) > Away(alone) + .1f, $"{Away(visited)} with the player, {Away(alone)} without");
        }
    }
}
