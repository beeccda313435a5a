// Stand-in for the script host's part of ScriptHookVDotNet2: scripts with their events, their ini
// settings and the subtitle, which is written to the console. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        // The host raises the events: Tick once a game frame, KeyDown when the player presses a key.
        public void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseKeyDown(Keys key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
        }
    }

    public class ScriptSettings
    {
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads [Section] and Name = Value lines. A missing file gives no values.
        /// </summary>
        public static ScriptSettings Load(string path)
        {
            ScriptSettings settings = new ScriptSettings();
            string section = "";
            try
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string text = line.Trim();
                    int equals = text.IndexOf('=');
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        section = text.Substring(1, text.Length - 2).Trim();
                    }
                    else if (equals > 0)
                    {
                        settings.values[section + "]" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                    }
                }
            }
            catch (IOException)
            {
            }
            return settings;
        }

        /// <summary>
        /// The default where the value is missing or doesn't convert; enums are read by name.
        /// </summary>
        public T GetValue<T>(string section, string name, T defaultValue)
        {
            if (!values.TryGetValue(section + "]" + name, out string value))
            {
                return defaultValue;
            }
            try
            {
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (SystemException)
            {
                return defaultValue;
            }
        }
    }

    public static class UI
    {
        public static void ShowSubtitle(string message, int duration)
        {
            Console.WriteLine("Subtitle: " + message);
        }
    }
}
