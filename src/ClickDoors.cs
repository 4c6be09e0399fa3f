/*
 * Lets the player open or close vehicle doors, the bonnet and the boot with one configured key.
 * OnKeyUp decides what happens. Inside a vehicle, it toggles the door beside the player's seat. On
 * foot, it finds the nearest vehicle within 6 units, then the nearest handle, bonnet or boot bone
 * within 5 units, turns the player, plays an animation and toggles that part. Side doors change at
 * once, but bonnet and boot changes are deferred: OnKeyUp stores the vehicle and raises a flag,
 * and OnTick counts time until it moves the door and clears can_execute's block.
 */
using System;
using GTA;
using GTA.Native;
using GTA.Math;
using System.Windows.Forms;

namespace ClickDoors
{
    /// <summary>
    /// Script subclass whose constructor wires the key and tick handlers; all state lives in the
    /// fields below and is shared between those two handlers.
    /// </summary>
    public class ClickDoors : Script
    {
        ScriptSettings config;
        /// <summary>
        /// Raw key name read from the config; only real_key, parsed from it, is compared against
        /// presses.
        /// </summary>
        string key;
        bool enable_anims;
        /// <summary>
        /// Key matched against KeyEventArgs.KeyCode on release.
        /// </summary>
        Keys real_key;

        /// <summary>
        /// Starts true, is cleared when a bonnet or boot action begins, and is set true again only
        /// by OnTick when that action finishes; while false, on-foot presses do nothing, but
        /// in-vehicle presses still work.
        /// </summary>
        bool can_execute = true;
        /// <summary>
        /// Each deferred action has its own counter, flag and target vehicle. Because starting one
        /// clears can_execute, at most one of the four runs at a time.
        /// </summary>
        int internalCounterBootShut = 0;
        bool doAnimBootShut = false;
        Vehicle doAnimBootVehicleShut = null;
        int internalCounterBootOpen = 0;
        bool doAnimBootOpen = false;
        Vehicle doAnimBootVehicleOpen = null;
        int internalCounterBonnetOpen = 0;
        bool doAnimBonnetOpen = false;
        Vehicle doAnimBonnetVehicleOpen = null;
        int internalCounterBonnetClose = 0;
        bool doAnimBonnetClose = false;
        Vehicle doAnimBonnetVehicleClose = null;

        /// <summary>
        /// Registers KeyUp rather than KeyDown, so the action fires when the key is released, not
        /// repeatedly while it is held.
        /// </summary>
        public ClickDoors()
        {
            KeyUp += OnKeyUp;
            Tick += OnTick;
            Interval = 10; // To refresh the counter significantly

            // Initialise Key bindings
            config = ScriptSettings.Load("scripts\\closestdoor.ini");

            // Missing settings fall back to the key "X" and animations enabled.
            key = config.GetValue("Controls", "DoorKey", "X");
            enable_anims = config.GetValue("Animations", "Enable", true);

            // Enum.TryParse needs a Keys member name, so "F5" parses while "Foo" falls back to
            // Keys.X. The default is case-sensitive, so "f5" also ends up as Keys.X.
            if (! Enum.TryParse(key, out real_key))
            {
                real_key = Keys.X;
            }

            // Load dictionaries
            if (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "veh@low@front_ps@enter_exit"))
            {
                // Each dictionary is requested only if it is not already loaded; the request
                // starts the load and does not wait for it to finish.
                Function.Call(Hash.REQUEST_ANIM_DICT, "veh@low@front_ps@enter_exit");
            }
            if (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "rcmnigel3_trunk"))
            {
                Function.Call(Hash.REQUEST_ANIM_DICT, "rcmnigel3_trunk");
            }
            if (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "rcmepsilonism8"))
            {
                Function.Call(Hash.REQUEST_ANIM_DICT, "rcmepsilonism8");
            }
        }

        /// <summary>
        /// Linear scan of every vehicle in the world for the one nearest the player; returns null
        /// when the world is empty or the nearest one is more than 6 units away.
        /// </summary>
        Vehicle GetClosestVehicle()
        {
            Vehicle[] vehicles = World.GetAllVehicles();
            Vehicle closestVehicle = null;
            // Starting at 100 means vehicles 100 or more units away are never picked, which leaves
            // closestVehicle null.
            double closestDistance = 100.0;

            foreach (Vehicle veh in vehicles)
            {
                float distToPlayer = Vector3.Distance(veh.Position, Game.Player.Character.Position);

                if (distToPlayer < closestDistance)
                {
                    closestDistance = distToPlayer;
                    closestVehicle = veh;
                }
            }

            // The cut-off is applied after the scan: a nearest vehicle at 7.2 gives null, one at
            // 5.9 is returned, and exactly 6.0 is still returned.
            return (closestDistance > 6.0) ? null : closestVehicle;
        }

        /// <summary>
        /// Advances whichever deferred bonnet or boot actions are active and, when one reaches its
        /// delay, moves the stored vehicle's part (4 is the bonnet, 5 the boot) and re-enables key
        /// presses.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            if (doAnimBootShut)
            {
                // The counter adds Interval on every tick, so it counts nominal milliseconds: with
                // Interval 10, it reaches 1250 after 125 ticks.
                internalCounterBootShut += Interval;

                // Shutting waits 1250 and opening waits 750, so the part moves partway through the
                // 2500 ms animation started in OnKeyUp.
                if (internalCounterBootShut >= 1250)
                {
                    // The vehicle was captured when the action began; the null check skips only
                    // the door call, and the flags below still reset.
                    if (doAnimBootVehicleShut != null)
                        Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, doAnimBootVehicleShut, 5, false);

                    // Resetting the counter lets the next action of this kind start from zero, and
                    // restoring can_execute allows a new on-foot press.
                    internalCounterBootShut = 0;
                    doAnimBootShut = false;
                    can_execute = true;
                }
            }

            if (doAnimBootOpen)
            {
                internalCounterBootOpen += Interval;

                if (internalCounterBootOpen >= 750)
                {
                    if (doAnimBootVehicleOpen != null)
                        Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, doAnimBootVehicleOpen, 5, false, false);

                    internalCounterBootOpen = 0;
                    doAnimBootOpen = false;
                    can_execute = true;
                }
            }

            if (doAnimBonnetOpen)
            {
                internalCounterBonnetOpen += Interval;

                if (internalCounterBonnetOpen >= 750)
                {
                    if (doAnimBonnetVehicleOpen != null)
                        Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, doAnimBonnetVehicleOpen, 4, false, false);

                    internalCounterBonnetOpen = 0;
                    doAnimBonnetOpen = false;
                    can_execute = true;
                }
            }

            if (doAnimBonnetClose)
            {
                internalCounterBonnetClose += Interval;

                if (internalCounterBonnetClose >= 1250)
                {
                    if (doAnimBonnetVehicleClose != null)
                        Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, doAnimBonnetVehicleClose, 4, false);

                    internalCounterBonnetClose = 0;
                    doAnimBonnetClose = false;
                    can_execute = true;
                }
            }
        }

        /// <summary>
        /// Ignores every key but real_key. Then it branches on whether the player is in a vehicle:
        /// seated players toggle their own door, and players on foot go through the nearest-vehicle
        /// and nearest-bone search.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == real_key)
            {
                bool isInVehicle = Function.Call<bool>(Hash.IS_PED_IN_ANY_VEHICLE, Game.Player.Character, false);

                if (isInVehicle)
                {
                    // The player's last vehicle is taken as the one they are sitting in; a null
                    // result skips the seated branch.
                    Vehicle currentVehicle = Game.Player.LastVehicle;

                    if (currentVehicle != null)
                    {
                        // Each seat maps to its own door index: driver 0, right front 1, left rear
                        // 2, right rear 3. The driver test is separate from the chain below, which
                        // handles the other seats.
                        if (Game.Player.Character.SeatIndex == VehicleSeat.Driver)
                        {
                            float driverOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, currentVehicle, 0);
                            // A door counts as open from an angle ratio of 0.25: at 0.3 it is
                            // shut, at 0.1 it is opened. The same threshold is used for every
                            // door, bonnet and boot below.
                            if (driverOpenness >= 0.25f)
                            {
                                Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, currentVehicle, 0, false);
                            }
                            else
                            {
                                Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, currentVehicle, 0, false, false);
                            }
                        }

                        if (Game.Player.Character.SeatIndex == VehicleSeat.LeftRear)
                        {
                            float passRearOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, currentVehicle, 2);
                            if (passRearOpenness >= 0.25f)
                            {
                                Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, currentVehicle, 2, false);
                            }
                            else
                            {
                                Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, currentVehicle, 2, false, false);
                            }
                        }
                        else if (Game.Player.Character.SeatIndex == VehicleSeat.RightFront)
                        {
                            float passFrontOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, currentVehicle, 1);
                            if (passFrontOpenness >= 0.25f)
                            {
                                Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, currentVehicle, 1, false);
                            }
                            else
                            {
                                Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, currentVehicle, 1, false, false);
                            }
                        }
                        else if (Game.Player.Character.SeatIndex == VehicleSeat.RightRear)
                        {
                            float passRearOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, currentVehicle, 3);
                            if (passRearOpenness >= 0.25f)
                            {
                                Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, currentVehicle, 3, false);
                            }
                            else
                            {
                                Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, currentVehicle, 3, false, false);
                            }
                        }
                    }
                }
                else
                {
                    // While a bonnet or boot action is pending, this branch ignores on-foot
                    // presses, so a second deferred action cannot overwrite the first one's state.
                    if (can_execute)
                    {
                        Vehicle closestVehicle = GetClosestVehicle();

                        if (closestVehicle != null)
                        {
                            // The vehicle is checked to still exist before its bones are queried.
                            if (closestVehicle.Exists())
                            {
                                // Array order matters for ties: since the comparison below is
                                // strict, an earlier bone wins when two are at exactly the same
                                // distance.
                                string[] bones = { "handle_dside_f", "handle_dside_r", "handle_pside_f", "handle_pside_r", "bonnet", "boot" };

                                string handleBoneName = "";
                                // If no bone is found, closestDistHandle stays at 100, and the 5.0
                                // check below skips all actions with handleBoneName still empty.
                                double closestDistHandle = 100.0;

                                foreach (string bone in bones)
                                {
                                    int idx = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, closestVehicle, bone);

                                    // An index of -1 means the vehicle has no bone of that name,
                                    // so a vehicle without a boot bone can never get a boot
                                    // action.
                                    if (idx != -1)
                                    {
                                        Vector3 posHandle = Function.Call<Vector3>(Hash.GET_WORLD_POSITION_OF_ENTITY_BONE, closestVehicle, idx);
                                        float distToHandle = Vector3.Distance(posHandle, Game.Player.Character.Position);

                                        if (distToHandle < closestDistHandle)
                                        {
                                            closestDistHandle = distToHandle;
                                            handleBoneName = bone;
                                        }
                                    }
                                }

                                // The player must be within 5 units of the chosen bone, even
                                // though the vehicle itself only had to be within 6 units.
                                if (closestDistHandle <= 5.0)
                                {
                                    if (handleBoneName == "handle_dside_f")
                                    {
                                        float driverOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, closestVehicle, 0);
                                        if (driverOpenness >= 0.25f)
                                        {
                                            // When closing, the player faces the vehicle's own
                                            // heading; when opening, the heading is turned 90
                                            // degrees, minus on the driver side and plus on the
                                            // passenger side.
                                            Game.Player.Character.Heading = closestVehicle.Heading;
                                            Game.Player.Character.Task.PlayAnimation("veh@low@front_ds@enter_exit", "d_close_out", 4.0f, -1, AnimationFlags.None);
                                            // Side doors move at once, without waiting on a timer,
                                            // and do not touch can_execute.
                                            Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, closestVehicle, 0, false);
                                        }
                                        else
                                        {
                                            // Driver-side doors use the vehicle heading minus 90;
                                            // for example, a vehicle at 200 gives the player 110.
                                            Game.Player.Character.Heading = closestVehicle.Heading - 90.0f;
                                            Game.Player.Character.Task.PlayAnimation("veh@low@front_ds@enter_exit", "d_open_out", 4.0f, -1, AnimationFlags.None);
                                            Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, closestVehicle, 0, false, false);
                                        }
                                    }
                                    else if (handleBoneName == "handle_dside_r")
                                    {
                                        // The rear door on the driver side uses door index 2 with
                                        // the same driver-side animations and headings as the
                                        // front door.
                                        float driverRearOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, closestVehicle, 2);
                                        if (driverRearOpenness >= 0.25f)
                                        {
                                            Game.Player.Character.Heading = closestVehicle.Heading;
                                            Game.Player.Character.Task.PlayAnimation("veh@low@front_ds@enter_exit", "d_close_out", 4.0f, -1, AnimationFlags.None);
                                            Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, closestVehicle, 2, false);
                                        }
                                        else
                                        {
                                            Game.Player.Character.Heading = closestVehicle.Heading - 90.0f;
                                            Game.Player.Character.Task.PlayAnimation("veh@low@front_ds@enter_exit", "d_open_out", 4.0f, -1, AnimationFlags.None);
                                            Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, closestVehicle, 2, false, false);
                                        }
                                    }
                                    else if (handleBoneName == "handle_pside_f")
                                    {
                                        // Passenger-side doors use indexes 1 and 3 and the
                                        // front_ps animation set.
                                        float passengerOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, closestVehicle, 1);
                                        if (passengerOpenness >= 0.25f)
                                        {
                                            Game.Player.Character.Heading = closestVehicle.Heading;
                                            Game.Player.Character.Task.PlayAnimation("veh@low@front_ps@enter_exit", "d_close_out", 4.0f, -1, AnimationFlags.None);
                                            Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, closestVehicle, 1, false);
                                        }
                                        else
                                        {
                                            // Passenger-side doors mirror the driver side with
                                            // plus 90; for example, a vehicle at 200 gives the
                                            // player 290.
                                            Game.Player.Character.Heading = closestVehicle.Heading + 90.0f;
                                            Game.Player.Character.Task.PlayAnimation("veh@low@front_ps@enter_exit", "d_open_out", 4.0f, -1, AnimationFlags.None);
                                            Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, closestVehicle, 1, false, false);
                                        }
                                    }
                                    else if (handleBoneName == "handle_pside_r")
                                    {
                                        float passengerRearOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, closestVehicle, 3);
                                        if (passengerRearOpenness >= 0.25f)
                                        {
                                            Game.Player.Character.Heading = closestVehicle.Heading;
                                            Game.Player.Character.Task.PlayAnimation("veh@low@front_ps@enter_exit", "d_close_out", 4.0f, -1, AnimationFlags.None);
                                            Function.Call(Hash.SET_VEHICLE_DOOR_SHUT, closestVehicle, 3, false);
                                        }
                                        else
                                        {
                                            Game.Player.Character.Heading = closestVehicle.Heading + 90.0f;
                                            Game.Player.Character.Task.PlayAnimation("veh@low@front_ps@enter_exit", "d_open_out", 4.0f, -1, AnimationFlags.None);
                                            Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, closestVehicle, 3, false, false);
                                        }
                                    }
                                    else if (handleBoneName == "bonnet")
                                    {
                                        // Index 4 is the bonnet. Unlike the side doors, the bonnet
                                        // is not moved here; OnTick moves it after the delay.
                                        float bonnetOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, closestVehicle, 4);

                                        if (bonnetOpenness >= 0.25f)
                                        {
                                            // Standing at the front, the player is turned opposite
                                            // the vehicle's heading, so they face back toward the
                                            // car whether opening or closing.
                                            Game.Player.Character.Heading = closestVehicle.Heading - 180.0f;
                                            // The animation runs for 2500 ms, while OnTick shuts
                                            // the bonnet at 1250 ms.
                                            Game.Player.Character.Task.PlayAnimation("rcmepsilonism8", "bag_handler_close_trunk_walk_left", 4.0f, 2500, AnimationFlags.None);

                                            // The target vehicle is stored before the flag is
                                            // raised, so OnTick always has the vehicle it needs
                                            // when it sees the flag.
                                            doAnimBonnetVehicleClose = closestVehicle;
                                            doAnimBonnetClose = true;
                                            can_execute = false;
                                        }
                                        else
                                        {
                                            Game.Player.Character.Heading = closestVehicle.Heading - 180.0f;
                                            // The opening animation also runs for 2500 ms; OnTick
                                            // opens the bonnet at 750 ms.
                                            Game.Player.Character.Task.PlayAnimation("rcmnigel3_trunk", "out_trunk_trevor", 4.0f, 2500, AnimationFlags.None);

                                            doAnimBonnetVehicleOpen = closestVehicle;
                                            doAnimBonnetOpen = true;
                                            can_execute = false;
                                        }
                                    }
                                    else if (handleBoneName == "boot")
                                    {
                                        // Index 5 is the boot; it is handled like the bonnet,
                                        // through the boot flags and counters in OnTick.
                                        float bootOpenness = Function.Call<float>(Hash.GET_VEHICLE_DOOR_ANGLE_RATIO, closestVehicle, 5);

                                        if (bootOpenness >= 0.25f)
                                        {
                                            // At the rear, facing the vehicle's own heading turns
                                            // the player toward the car.
                                            Game.Player.Character.Heading = closestVehicle.Heading;
                                            Game.Player.Character.Task.PlayAnimation("rcmepsilonism8", "bag_handler_close_trunk_walk_left", 4.0f, 2500, AnimationFlags.None);

                                            doAnimBootVehicleShut = closestVehicle;
                                            doAnimBootShut = true;
                                            can_execute = false;
                                        }
                                        else
                                        {
                                            // Opening the boot uses the same heading as closing
                                            // it, and only the animation and the deferred flag
                                            // differ.
                                            Game.Player.Character.Heading = closestVehicle.Heading;
                                            Game.Player.Character.Task.PlayAnimation("rcmnigel3_trunk", "out_trunk_trevor", 4.0f, 2500, AnimationFlags.None);

                                            doAnimBootVehicleOpen = closestVehicle;
                                            doAnimBootOpen = true;
                                            can_execute = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
