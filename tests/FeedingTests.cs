/*
 * Drives the Koi Food feeding rules through a simulated frame loop: a toolbar use tosses one unit
 * forward, food that lands in a pond floats while the school gathers, splashes and eats it, piles
 * are eaten in age order, and food outside every pond keeps falling. The tests share one pattern:
 * Food stocks an inventory, a toss or drop creates an active PondFood, Tossed finds it, and
 * Engine.Run or RunUntil advances time before the school's state is read. The last two tests fill
 * a school's Food list by hand to check targeting and timing directly.
 */
using System;
using System.Linq;
using Jotunn.Managers;
using RunicLilyPads;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace WaterGardensKoi.Tests
{
    public class FeedingTests
    {
        /// <summary>
        /// Returns the inventory's ItemData for the registered food, so a test can watch its
        /// m_stack fall as units are tossed.
        /// </summary>
        private static ItemDrop.ItemData Food(Humanoid owner, int amount) => owner.GetInventory().AddItem(PrefabManager.Instance.GetPrefab(Plugin.FoodName), amount);
        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects, among them the food prefab, which
        /// carries a PondFood of its own; keeping only objects active in the hierarchy leaves just
        /// the copies out in the world.
        /// </summary>
        private static PondFood[] Tossed() => Resources.FindObjectsOfTypeAll<PondFood>().Where(food => food.gameObject.activeInHierarchy).ToArray();
        /// <summary>
        /// Steps frames of 1/30 s until done holds or 30 simulated seconds (900 frames) pass, fails
        /// with "timed out" otherwise, and returns the seconds spent; a condition already true
        /// returns 0.
        /// </summary>
        private static float RunUntil(Func<bool> done)
        {
            float seconds = 0;
            for (; !done() && seconds < 30; seconds += 1f / 30) Engine.Frame();
            Assert.True(done(), "timed out");
            return seconds;
        }
        private static (Player, GardenPiece) Pond()
        {
            // The player faces +z; food tossed in front lands in this pond, while the player stays outside it.
            var player = World.Start();
            // Shape 0 with size 6, centred 3.5 along +z.
            var pond = GardenPiece.Place(new Vector3(0, 0, 3.5f), 0, 6, 1.2f);
            // One simulated second lets the pond start and its school appear before the test reads
            // it.
            Engine.Run(1);
            return (player, pond);
        }

        [Fact]
        public void KoiFoodFromAToolbarSlotIsTossedOneAtATime()
        {
            var player = World.Start();
            var food = Food(player, 5);
            var berries = player.GetInventory().AddItem(PrefabManager.Instance.GetPrefab("Raspberry"), 3);
            var other = new GameObject("Other", typeof(Player)).GetComponent<Player>();
            var theirs = Food(other, 5);
            // Neither of these uses tosses anything: the first comes from the inventory screen and
            // the second from a different Player, so both stacks stay at 5.
            player.UseItem(player.GetInventory(), food, true);
            other.UseItem(other.GetInventory(), theirs, false);
            Assert.Empty(Tossed());
            Assert.Equal((5, 5), (food.m_stack, theirs.m_stack));
            // A null inventory, as a toolbar slot passes, tosses exactly one unit.
            player.UseItem(null, food, false);
            Assert.Equal(4, food.m_stack);
            var tossed = Tossed().Single();
            Assert.Equal(1, tossed.GetComponent<ItemDrop>().m_itemData.m_stack);
            // More than half a unit along +z: the toss goes forward, not down at the player's
            // feet.
            Assert.True(tossed.transform.position.z > .5f);
            // Other items keep their normal use: the berry is eaten, one comes off its stack, and
            // no new pile appears.
            player.UseItem(player.GetInventory(), berries, false);
            Assert.Equal(2, berries.m_stack);
            Assert.Single(Tossed());
        }

        [Fact]
        public void KoiGatherRoundFoodInThePondSplashAndEatIt()
        {
            var (player, pond) = Pond();
            var school = pond.GetComponent<KoiSchool>();
            player.UseItem(null, Food(player, 1), false);
            var food = Tossed().Single();
            Engine.Run(1);
            // After a second the food floats 0.01 above the school's water level, compared to four
            // decimals.
            Assert.Equal(school.Water + .01f, food.transform.position.y, 4);
            // Once the gather time has passed, the school counts as feeding on this food at the
            // current clock.
            Engine.Run((float)food.GatherSeconds);
            Assert.True(school.Feeding(food, KoiSchool.Clock));
            // Each koi circles the food between 0.1 and 0.4 away horizontally, and no more than
            // 0.15 below the surface.
            foreach (var koi in World.Koi(pond))
            {
                Vector3 offset = koi.position - food.transform.position;
                Assert.InRange(Mathf.Sqrt(offset.x * offset.x + offset.z * offset.z), .1f, .4f);
                Assert.InRange(koi.position.y - school.Water, -.15f, 0f);
            }
            Assert.Contains(pond.GetComponentsInChildren<ParticleSystem>(), splash => splash.isPlaying);
            Assert.Equal(school.Water + .01f, food.transform.position.y, 4);
            // Feeding lasts three seconds, after which the food object is destroyed and Unity's
            // null check turns false.
            Engine.Run(3);
            Assert.False(food);
            Engine.Run(2);
            // After two seconds to return, 30 frames of 3 koi give 90 samples; dividing each
            // distance by 90 makes behind the mean gap between a fish and where Position puts it
            // on its path.
            float behind = 0;
            for (int frame = 0; frame < 30; frame++)
            {
                Engine.Frame();
                for (int i = 0; i < 3; i++) behind += Vector3.Distance(World.Koi(pond)[i].position, school.Position(i, KoiSchool.Clock)) / 90;
            }
            Assert.True(behind < .3f, $"on average {behind} behind their paths");
        }

        [Fact]
        public void PilesAreEatenOldestFirstAndAStackOneRoundAtATime()
        {
            var (player, _) = Pond();
            var food = Food(player, 4);
            // Two single tosses half a second apart, then a dropped stack of two, make three
            // piles.
            player.UseItem(null, food, false);
            Engine.Run(.5f);
            player.UseItem(null, food, false);
            player.DropItem(player.GetInventory(), food, 2);
            var piles = Tossed();
            // The first pile is eaten while the later two both remain.
            RunUntil(() => !piles[0]);
            Assert.True(piles[1] && piles[2]);
            RunUntil(() => !piles[1]);
            var stack = piles[2].GetComponent<ItemDrop>();
            // The stack loses one unit per round; its last unit still takes at least three
            // seconds, one full feeding.
            RunUntil(() => stack.m_itemData.m_stack == 1);
            Assert.True(RunUntil(() => !stack) >= 3);
        }

        [Fact]
        public void FoodOutsideEveryPondKeepsFalling()
        {
            var player = World.Start();
            // Placed ten units ahead, beyond where the toss lands, so the food misses it.
            var pond = GardenPiece.Place(new Vector3(0, 0, 10), 0, 6, 1.2f);
            Engine.Run(1);
            player.UseItem(null, Food(player, 1), false);
            var food = Tossed().Single();
            Engine.Run(2);
            // With no pond to catch it, two seconds take the food below -10, and the school has no
            // target.
            Assert.True(food.transform.position.y < -10);
            Assert.Null(pond.GetComponent<KoiSchool>().Target());
        }

        [Fact]
        public void TheOldestFoodIsTheTargetAndTheLowerXBreaksATie()
        {
            var (_, pond) = Pond();
            var school = pond.GetComponent<KoiSchool>();
            PondFood Pellet(float x, long ticks)
            {
                var pellet = new GameObject("pellet", typeof(PondFood)).GetComponent<PondFood>();
                // These pellets skip the toss: each is set at z 3.5 with a chosen StartTicks and
                // added straight to the school's Food list.
                pellet.transform.position = new Vector3(x, 0, 3.5f); pellet.StartTicks = ticks;
                school.Food.Add(pellet);
                return pellet;
            }
            Pellet(-2, 0); Pellet(1, 5);
            var tie = Pellet(-1, 5);
            var oldest = Pellet(2, 4);
            Assert.Same(oldest, school.Target());
            // With the ticks-4 pellet gone, the two ticks-5 pellets tie and the one at x -1 beats
            // the one at x 1.
            Object.Destroy(oldest.gameObject);
            Assert.Same(tie, school.Target());
        }

        [Fact]
        public void FeedingLastsThreeSecondsAfterAGatherOfAtLeastOneAndAHalf()
        {
            var (_, pond) = Pond();
            // Size 1, well behind the player, to show the gather time's floor of 1.5 seconds.
            var small = GardenPiece.Place(new Vector3(0, 0, -6), 0, 1, 1.2f);
            Engine.Run(1);
            var food = new GameObject("pellet", typeof(PondFood)).GetComponent<PondFood>();
            food.transform.position = small.transform.position; food.StartTicks = ZNet.instance.GetTime().Ticks;
            Assert.Equal(1.5, small.GetComponent<KoiSchool>().GatherDuration(food));
            var school = pond.GetComponent<KoiSchool>();
            food.transform.position = pond.transform.position; food.GatherSeconds = 2;
            // StartTicks counts 10^7 per second, so start is the food's time in seconds plus its
            // 2-second gather; ticks of 5e7, for example, give start 7.
            double start = food.StartTicks / 1e7 + 2;
            // Feeding is true from start inclusive up to start + 3 exclusive.
            Assert.Equal((false, true, true, false), (school.Feeding(food, start - .01), school.Feeding(food, start), school.Feeding(food, start + 2.99), school.Feeding(food, start + 3)));
            // ReadyToEat is false for food the school does not hold; once added, it turns true
            // exactly when feeding ends at start + 3.
            Assert.False(school.ReadyToEat(food, start + 3));
            school.Food.Add(food);
            Assert.Equal((false, true), (school.ReadyToEat(food, start + 2.99), school.ReadyToEat(food, start + 3)));
        }
    }
}
