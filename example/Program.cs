/*
 * Drives the door script from text commands read on standard input and prints the resulting state
 * after each one. Main creates one script instance that lasts the whole run, then splits each
 * nonblank line on spaces and hands the words to Run. A line that Run rejects is reported and
 * prints no state. After each accepted command, the player's heading and last animation are
 * printed, followed by the six door ratios of each car in the order the cars were added. The
 * static cars list keeps that order, and its 1-based positions are the car numbers that seat
 * commands use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using GTA;
using GTA.Math;

namespace ClickDoorsExample
{
    /// <summary>
    /// Plays the script host's part on the stand-in world: creates the script once, then reads one
    /// command a line from standard input and prints the player and each car after it.
    /// </summary>
    public static class Program
    {
        static List<Vehicle> cars = new List<Vehicle>();

        public static void Main()
        {
            ClickDoors.ClickDoors script = new ClickDoors.ClickDoors();
            string line;

            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "")
                {
                    continue;
                }
                if (!Run(script, line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
                {
                    Console.WriteLine("cannot read: " + line);
                    continue;
                }

                Ped player = Game.Player.Character;
                // A null LastDictionary means no animation has played since the player was
                // created, which is printed as none.
                Console.WriteLine("player heading " + Text(player.Heading) + ", animation " + (player.Task.LastDictionary == null ? "none" : player.Task.LastDictionary + " " + player.Task.LastName));
                for (int i = 0; i < cars.Count; i++)
                {
                    Console.WriteLine("car " + (i + 1) + " doors " + string.Join(" ", Array.ConvertAll(cars[i].DoorRatios, Text)));
                }
            }
        }

        /// <summary>
        /// Carries out one command; false when it can't be read.
        /// </summary>
        static bool Run(ClickDoors.ClickDoors script, string[] words)
        {
            float x, y, heading;
            int number, milliseconds;
            VehicleSeat seat;
            Keys key;

            // The command is "car X Y HEADING", optionally followed by two-door. A length of 5 is
            // accepted only with that fifth word, so on the next line words.Length == 5 doubles as
            // the two-door flag.
            if (words[0] == "car" && (words.Length == 4 || (words.Length == 5 && words[4] == "two-door")) && Number(words[1], out x) && Number(words[2], out y) && Number(words[3], out heading))
            {
                cars.Add(World.AddCar(new Vector3(x, y, 0), heading, words.Length == 5));
            }
            else if (words[0] == "at" && words.Length == 3 && Number(words[1], out x) && Number(words[2], out y))
            {
                Game.Player.Character.StandAt(new Vector3(x, y, 0));
            }
            else if (words[0] == "seat" && words.Length == 3 && int.TryParse(words[1], out number) && number >= 1 && number <= cars.Count && Enum.TryParse(words[2], out seat) && seat != VehicleSeat.None)
            {
                // Car numbers are 1-based and were checked against cars.Count above. Seats parse
                // by enum name, as in "seat 1 Driver". None is refused because it stands for being
                // on foot.
                Game.Player.Character.EnterVehicle(cars[number - 1], seat);
            }
            else if (words[0] == "key" && words.Length == 2 && Enum.TryParse(words[1], out key))
            {
                script.DeliverKeyUp(key);
            }
            else if (words[0] == "wait" && words.Length == 2 && int.TryParse(words[1], out milliseconds))
            {
                // Ticks are delivered until at least the requested time has passed, rounding up to
                // whole Intervals. With Interval 10, "wait 745" delivers 75 ticks, and a wait of 0
                // or less delivers none.
                for (int passed = 0; passed < milliseconds; passed += script.Interval)
                {
                    script.DeliverTick();
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        static bool Number(string word, out float value)
        {
            // The invariant culture makes "1.5" parse the same way on every machine.
            // NumberStyles.Float also accepts a sign, an exponent and surrounding spaces.
            return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        static string Text(float value)
        {
            // Values print with at most two decimals and no trailing zeros: 1.0 prints as 1, 0.25
            // as 0.25 and 100 as 100.
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
