// A stand-in for the game's script host, which runs only inside the game. It holds only what
// src/ClickDoors.cs calls, plus the host-side members that the tests and the example host use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace GTA
{
    /// <summary>
    /// Base of a script. The host delivers key releases and ticks through DeliverKeyUp and
    /// DeliverTick.
    /// </summary>
    public abstract class Script
    {
        public event KeyEventHandler KeyUp;
        public event EventHandler Tick;

        /// <summary>
        /// Milliseconds between two ticks.
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// Host side: the player lets go of a key.
        /// </summary>
        public void DeliverKeyUp(Keys key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }

        /// <summary>
        /// Host side: one Interval of game time passes.
        /// </summary>
        public void DeliverTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Entries of an ini file: [Section] lines, then Name = Value lines.
    /// </summary>
    public class ScriptSettings
    {
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the file at path, relative to the working directory, with backslashes as folder
        /// separators. A missing file gives empty settings.
        /// </summary>
        public static ScriptSettings Load(string path)
        {
            ScriptSettings settings = new ScriptSettings();
            path = path.Replace('\\', Path.DirectorySeparatorChar);

            if (File.Exists(path))
            {
                string section = "";

                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    int equals = line.IndexOf('=');

                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (equals > 0)
                    {
                        settings.values[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }

            return settings;
        }

        /// <summary>
        /// The entry's text converted to T, or defaultValue when the entry is absent or doesn't
        /// convert.
        /// </summary>
        public T GetValue<T>(string section, string name, T defaultValue)
        {
            string text;

            if (!values.TryGetValue(section + "\n" + name, out text))
            {
                return defaultValue;
            }

            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
