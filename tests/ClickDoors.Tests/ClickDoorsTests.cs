/*
 * Exercises the door script against the in-memory stub world the way a host would: construct it
 * once, deliver key releases and ticks, then read door ratios, the player's heading and the last
 * animation played. The constructor resets the shared static world before each test, so cars and
 * players from one test never leak into another. The cases cover the key setting, in-vehicle
 * toggling for each seat, the open threshold, on-foot handles, the delayed bonnet and boot,
 * blocking by a pending panel, two-door cars and the reach limits.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using Xunit;
using DoorScript = ClickDoors.ClickDoors;

namespace ClickDoors.Tests
{
    /// <summary>
    /// Runs the script as its host does: created once, then key releases and ticks.
    /// </summary>
    public class ClickDoorsTests
    {
        Ped player;

        public ClickDoorsTests()
        {
            // World and Function keep their state in statics, so without this reset cars, loaded
            // dictionaries and the player would carry over between tests.
            World.Reset();
            // This must be read after Reset, which replaces Game.Player with a new player.
            player = Game.Player.Character;
            // DoorKeyComesFromSettingsElseX moves the working directory to a temporary folder, and
            // the stub's ScriptSettings.Load resolves paths against the working directory, so each
            // test starts back in the test assembly's folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        static void Wait(DoorScript script, int milliseconds)
        {
            for (int passed = 0; passed < milliseconds; passed += script.Interval)
            {
                script.DeliverTick();
            }
        }

        static Vector3 BonePosition(Vehicle car, string bone)
        {
            // The bone name is turned into an index first, then into a world position that
            // accounts for the car's position and heading.
            return Function.Call<Vector3>(Hash.GET_WORLD_POSITION_OF_ENTITY_BONE, car, Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, car, bone));
        }

        [Fact]
        public void StartReadsShippedSettingsAndLoadsDictionaries()
        {
            DoorScript script = new DoorScript();

            // Constructing the script alone must set Interval to 10 and request all three
            // dictionaries. Because the stub marks a dictionary loaded as soon as it is requested,
            // the check passes without any ticks.
            Assert.Equal(10, script.Interval);
            foreach (string dictionary in new[] { "veh@low@front_ps@enter_exit", "rcmnigel3_trunk", "rcmepsilonism8" })
            {
                Assert.True(Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, dictionary));
            }
        }

        [Theory]
        [InlineData("F", Keys.F, true)]
        [InlineData("F", Keys.X, false)]
        [InlineData(null, Keys.X, true)]
        [InlineData("f", Keys.X, true)]
        public void DoorKeyComesFromSettingsElseX(string doorKey, Keys released, bool acts)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "scripts"));
            if (doorKey != null)
            {
                // The rows show that only the exact name F replaces the default X: with no file,
                // or with a lower-case f, the X key still acts.
                File.WriteAllText(Path.Combine(folder, "scripts", "closestdoor.ini"), "[Controls]\nDoorKey = " + doorKey + "\n");
            }
            Directory.SetCurrentDirectory(folder);
            Vehicle car = World.AddCar(new Vector3(0, 0, 0), 0, false);
            player.EnterVehicle(car, VehicleSeat.Driver);

            new DoorScript().DeliverKeyUp(released);

            // Door 0 is the one beside the driver's seat, where the player sits.
            Assert.Equal(acts ? 1.0f : 0.0f, car.DoorRatios[0]);
        }

        [Theory]
        [InlineData(VehicleSeat.Driver, 0)]
        [InlineData(VehicleSeat.RightFront, 1)]
        [InlineData(VehicleSeat.LeftRear, 2)]
        [InlineData(VehicleSeat.RightRear, 3)]
        public void InVehicleTogglesTheDoorBesideTheSeat(VehicleSeat seat, int door)
        {
            Vehicle car = World.AddCar(new Vector3(0, 0, 0), 0, false);
            player.EnterVehicle(car, seat);
            DoorScript script = new DoorScript();

            script.DeliverKeyUp(Keys.X);
            float[] expected = new float[6];
            expected[door] = 1.0f;
            Assert.Equal(expected, car.DoorRatios);

            script.DeliverKeyUp(Keys.X);
            Assert.Equal(new float[6], car.DoorRatios);
        }

        [Theory]
        [InlineData(0.1f, 1.0f)]
        [InlineData(0.25f, 0.0f)]
        public void QuarterOpenCountsAsOpen(float ratio, float after)
        {
            Vehicle car = World.AddCar(new Vector3(0, 0, 0), 0, false);
            // 0.1 still counts as shut, so the press opens the door, while 0.25 already counts as
            // open, so the press shuts it.
            car.DoorRatios[0] = ratio;
            player.EnterVehicle(car, VehicleSeat.Driver);

            new DoorScript().DeliverKeyUp(Keys.X);

            Assert.Equal(after, car.DoorRatios[0]);
        }

        [Theory]
        [InlineData("handle_dside_f", 0, -90.0f, "veh@low@front_ds@enter_exit")]
        [InlineData("handle_dside_r", 2, -90.0f, "veh@low@front_ds@enter_exit")]
        [InlineData("handle_pside_f", 1, 90.0f, "veh@low@front_ps@enter_exit")]
        [InlineData("handle_pside_r", 3, 90.0f, "veh@low@front_ps@enter_exit")]
        public void OnFootHandleTogglesItsDoorAtOnce(string bone, int door, float openTurn, string dictionary)
        {
            Vehicle car = World.AddCar(new Vector3(10, 10, 0), 100, false);
            player.StandAt(BonePosition(car, bone));
            DoorScript script = new DoorScript();

            script.DeliverKeyUp(Keys.X);
            Assert.Equal(1.0f, car.DoorRatios[door]);
            // Opening turns the player to the car's heading plus the turn, for example 100 - 90 =
            // 10 on the driver's side. Closing turns the player back to the car's heading of 100.
            Assert.Equal(100 + openTurn, player.Heading);
            Assert.Equal(dictionary + " d_open_out", player.Task.LastDictionary + " " + player.Task.LastName);

            script.DeliverKeyUp(Keys.X);
            Assert.Equal(0.0f, car.DoorRatios[door]);
            Assert.Equal(100, player.Heading);
            Assert.Equal(dictionary + " d_close_out", player.Task.LastDictionary + " " + player.Task.LastName);
        }

        [Theory]
        [InlineData("bonnet", 4, -180.0f)]
        [InlineData("boot", 5, 0.0f)]
        public void OnFootBonnetAndBootMoveAfterTheirDelay(string bone, int door, float turn)
        {
            Vehicle car = World.AddCar(new Vector3(10, 10, 0), 100, false);
            player.StandAt(BonePosition(car, bone));
            DoorScript script = new DoorScript();

            script.DeliverKeyUp(Keys.X);
            Assert.Equal(100 + turn, player.Heading);
            // Both the bonnet and the boot play the same trunk animation for 2500, and the player
            // faces 100 - 180 = -80 for the bonnet and 100 for the boot.
            Assert.Equal("rcmnigel3_trunk out_trunk_trevor 2500", player.Task.LastDictionary + " " + player.Task.LastName + " " + player.Task.LastDuration);
            // With Interval 10 these are 74 ticks and the panel is still shut; the 75th tick,
            // reaching 750, opens it. Closing works the same way on the 125th tick, at 1250.
            Wait(script, 740);
            Assert.Equal(0.0f, car.DoorRatios[door]);
            Wait(script, 10);
            Assert.Equal(1.0f, car.DoorRatios[door]);

            script.DeliverKeyUp(Keys.X);
            Assert.Equal("rcmepsilonism8 bag_handler_close_trunk_walk_left 2500", player.Task.LastDictionary + " " + player.Task.LastName + " " + player.Task.LastDuration);
            Wait(script, 1240);
            Assert.Equal(1.0f, car.DoorRatios[door]);
            Wait(script, 10);
            Assert.Equal(0.0f, car.DoorRatios[door]);
        }

        [Fact]
        public void PendingPanelBlocksOnlyOnFootPresses()
        {
            Vehicle car = World.AddCar(new Vector3(0, 0, 0), 0, false);
            DoorScript script = new DoorScript();
            player.StandAt(BonePosition(car, "boot"));
            // The boot starts its delayed opening, and while that is pending a press on foot at a
            // handle does nothing.
            script.DeliverKeyUp(Keys.X);

            player.StandAt(BonePosition(car, "handle_dside_f"));
            script.DeliverKeyUp(Keys.X);
            Assert.Equal(0.0f, car.DoorRatios[0]);

            player.EnterVehicle(car, VehicleSeat.Driver);
            script.DeliverKeyUp(Keys.X);
            // A press from inside the car is not blocked by the pending boot.
            Assert.Equal(1.0f, car.DoorRatios[0]);

            // After 750 the boot has opened, so on-foot presses act again and this one shuts the
            // door that was opened from the seat.
            Wait(script, 750);
            player.StandAt(BonePosition(car, "handle_dside_f"));
            script.DeliverKeyUp(Keys.X);
            Assert.Equal(0.0f, car.DoorRatios[0]);
        }

        [Fact]
        public void TwoDoorCarSkipsTheMissingRearHandles()
        {
            Vehicle car = World.AddCar(new Vector3(0, 0, 0), 0, true);
            // This spot is where the rear driver's handle would be. With that handle missing, the
            // nearest bone is the front driver's handle, 1.1 away, so door 0 opens.
            player.StandAt(new Vector3(-0.9f, -0.8f, 0.5f));

            new DoorScript().DeliverKeyUp(Keys.X);

            Assert.Equal(new[] { 1.0f, 0, 0, 0, 0, 0 }, car.DoorRatios);
        }

        [Theory]
        [InlineData(0.0f, -6.5f)]
        [InlineData(-5.95f, 0.0f)]
        public void NothingHappensWithNothingInReach(float x, float y)
        {
            // The boot is within 5 of (0, -6.5), but the car is farther than 6.
            Vehicle car = World.AddCar(new Vector3(0, 0, 0), 0, false);
            // In the second row the car's origin is 5.95 away, but the nearest bone, the front
            // driver's handle at (-0.9, 0.3, 0.5), is about 5.08 away.
            player.StandAt(new Vector3(x, y, 0));

            new DoorScript().DeliverKeyUp(Keys.X);

            Assert.Equal(new float[6], car.DoorRatios);
            // No animation is played either.
            Assert.Null(player.Task.LastDictionary);
        }
    }
}
