// Stand-in for the ASCOM Platform's profile (ASCOM.Helper.Profile): keeps each driver's values per device type
// in a plain text file under the user's application-data folder, one "device type, driver ID, name, value" line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ASCOM.Helper
{
    public class Profile
    {
        private static readonly string C_FileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ASCOM", "Profile.txt");

        public string DeviceTypeV { get; set; }

        // Register keeps the description as the driver's value under the empty name.
        public void Register(string driverId, string description)
        {
            WriteValue(driverId, "", description);
        }

        public void Unregister(string driverId)
        {
            Save(Load().Where(line => !IsDriver(line, driverId)));
        }

        public void WriteValue(string driverId, string name, string value)
        {
            List<string[]> lines = Load().Where(line => !IsDriver(line, driverId) || line[2] != name).ToList();
            lines.Add(new string[] { DeviceTypeV, driverId, name, value });
            Save(lines);
        }

        // A name never written gives "". Camera.cs reads only the driver's own values, so subKey stays unused.
        public string GetValue(string driverId, string name, string subKey)
        {
            string[] found = Load().FirstOrDefault(line => IsDriver(line, driverId) && line[2] == name);
            return found == null ? "" : found[3];
        }

        private bool IsDriver(string[] line, string driverId)
        {
            return line[0] == DeviceTypeV && line[1] == driverId;
        }

        private static IEnumerable<string[]> Load()
        {
            if (!File.Exists(C_FileName))
                return new string[0][];
            return File.ReadAllLines(C_FileName).Select(line => line.Split('\t'));
        }

        private static void Save(IEnumerable<string[]> lines)
        {
            List<string> text = lines.Select(line => string.Join("\t", line)).ToList();
            Directory.CreateDirectory(Path.GetDirectoryName(C_FileName));
            File.WriteAllLines(C_FileName, text);
        }
    }
}
