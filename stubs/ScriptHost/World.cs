// A stand-in for the game's script host: see Script.cs.
using System.Collections.Generic;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public enum VehicleSeat
    {
        None,
        Driver,
        RightFront,
        LeftRear,
        RightRear,
    }

    public enum AnimationFlags
    {
        None,
    }

    /// <summary>
    /// The vehicles in the world. Heading 0 faces +Y and headings turn counter-clockwise.
    /// </summary>
    public static class World
    {
        static List<Vehicle> vehicles = new List<Vehicle>();

        public static Vehicle[] GetAllVehicles()
        {
            return vehicles.ToArray();
        }

        /// <summary>
        /// Host side: adds a car; a two-door car has no rear handles.
        /// </summary>
        public static Vehicle AddCar(Vector3 position, float heading, bool twoDoor)
        {
            Vehicle car = new Vehicle(position, heading, twoDoor);
            vehicles.Add(car);
            return car;
        }

        /// <summary>
        /// Host side: an empty world with a new player on foot at the origin and no animation
        /// dictionaries loaded.
        /// </summary>
        public static void Reset()
        {
            vehicles.Clear();
            Function.loadedAnimDicts.Clear();
            Game.Player = new Player();
        }

        internal static bool Contains(Vehicle vehicle)
        {
            return vehicles.Contains(vehicle);
        }
    }

    public static class Game
    {
        public static Player Player { get; internal set; } = new Player();
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();

        public Vehicle LastVehicle
        {
            get { return Character.lastVehicle; }
        }
    }

    public class Ped
    {
        internal Vehicle lastVehicle;

        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public VehicleSeat SeatIndex { get; private set; }
        public Vehicle CurrentVehicle { get; private set; }
        public PedTasks Task { get; } = new PedTasks();

        /// <summary>
        /// Host side: seats the ped in vehicle at seat.
        /// </summary>
        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            lastVehicle = vehicle;
            SeatIndex = seat;
            Position = vehicle.Position;
        }

        /// <summary>
        /// Host side: stands the ped on foot at position.
        /// </summary>
        public void StandAt(Vector3 position)
        {
            CurrentVehicle = null;
            SeatIndex = VehicleSeat.None;
            Position = position;
        }
    }

    /// <summary>
    /// Records the animation that the ped last played.
    /// </summary>
    public class PedTasks
    {
        public string LastDictionary { get; private set; }
        public string LastName { get; private set; }
        public int LastDuration { get; private set; }

        public void PlayAnimation(string dictionary, string name, float speed, int duration, AnimationFlags flags)
        {
            LastDictionary = dictionary;
            LastName = name;
            LastDuration = duration;
        }
    }

    /// <summary>
    /// A car with six doors (0 front left, 1 front right, 2 rear left, 3 rear right, 4 bonnet,
    /// 5 boot), each with a ratio from 0 shut to 1 open, and its bones as offsets from its origin
    /// at heading 0, the driver's side on the left (-X).
    /// </summary>
    public class Vehicle
    {
        internal List<string> boneNames = new List<string> { "handle_dside_f", "handle_pside_f", "bonnet", "boot", "handle_dside_r", "handle_pside_r" };
        internal static readonly Vector3[] boneOffsets =
        {
            new Vector3(-0.9f, 0.3f, 0.5f), new Vector3(0.9f, 0.3f, 0.5f), new Vector3(0.0f, 1.8f, 0.5f),
            new Vector3(0.0f, -2.2f, 0.5f), new Vector3(-0.9f, -0.8f, 0.5f), new Vector3(0.9f, -0.8f, 0.5f),
        };

        public Vector3 Position { get; }
        public float Heading { get; }
        public float[] DoorRatios { get; } = new float[6];

        internal Vehicle(Vector3 position, float heading, bool twoDoor)
        {
            Position = position;
            Heading = heading;

            if (twoDoor)
            {
                boneNames.RemoveRange(4, 2);
            }
        }

        public bool Exists()
        {
            return World.Contains(this);
        }
    }
}
