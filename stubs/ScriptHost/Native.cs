// A stand-in for the game's script host: see Script.cs.
using System.Collections.Generic;
using GTA.Math;

namespace GTA.Native
{
    /// <summary>
    /// The natives that the script calls.
    /// </summary>
    public enum Hash
    {
        REQUEST_ANIM_DICT,
        HAS_ANIM_DICT_LOADED,
        GET_VEHICLE_DOOR_ANGLE_RATIO,
        SET_VEHICLE_DOOR_OPEN,
        SET_VEHICLE_DOOR_SHUT,
        IS_PED_IN_ANY_VEHICLE,
        GET_ENTITY_BONE_INDEX_BY_NAME,
        GET_WORLD_POSITION_OF_ENTITY_BONE,
    }

    /// <summary>
    /// Calls a native on the in-memory world.
    /// </summary>
    public static class Function
    {
        internal static HashSet<string> loadedAnimDicts = new HashSet<string>();

        public static void Call(Hash hash, params object[] arguments)
        {
            Call<object>(hash, arguments);
        }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            Vehicle vehicle = arguments[0] as Vehicle;

            switch (hash)
            {
                case Hash.REQUEST_ANIM_DICT:
                    // In this stub a requested dictionary counts as loaded at once. In the game,
                    // REQUEST_ANIM_DICT only starts an asynchronous load, and HAS_ANIM_DICT_LOADED
                    // stays false until it finishes.
                    loadedAnimDicts.Add((string)arguments[0]);
                    return default(T);
                case Hash.HAS_ANIM_DICT_LOADED:
                    return (T)(object)loadedAnimDicts.Contains((string)arguments[0]);
                case Hash.GET_VEHICLE_DOOR_ANGLE_RATIO:
                    return (T)(object)vehicle.DoorRatios[(int)arguments[1]];
                case Hash.SET_VEHICLE_DOOR_OPEN:
                    // The ratio jumps straight to 1, or to 0 when shutting, and any further
                    // arguments are ignored, unlike the game's native, which also takes loose and
                    // instant flags.
                    vehicle.DoorRatios[(int)arguments[1]] = 1.0f;
                    return default(T);
                case Hash.SET_VEHICLE_DOOR_SHUT:
                    vehicle.DoorRatios[(int)arguments[1]] = 0.0f;
                    return default(T);
                case Hash.IS_PED_IN_ANY_VEHICLE:
                    return (T)(object)(((Ped)arguments[0]).CurrentVehicle != null);
                case Hash.GET_ENTITY_BONE_INDEX_BY_NAME:
                    return (T)(object)vehicle.boneNames.IndexOf((string)arguments[1]);
                default:
                    // GET_WORLD_POSITION_OF_ENTITY_BONE: the bone's offset turned by the heading.
                    Vector3 offset = Vehicle.boneOffsets[(int)arguments[1]];
                    double angle = vehicle.Heading * System.Math.PI / 180.0;
                    float cos = (float)System.Math.Cos(angle);
                    float sin = (float)System.Math.Sin(angle);
                    return (T)(object)new Vector3(vehicle.Position.X + offset.X * cos - offset.Y * sin, vehicle.Position.Y + offset.X * sin + offset.Y * cos, vehicle.Position.Z + offset.Z);
            }
        }
    }
}
