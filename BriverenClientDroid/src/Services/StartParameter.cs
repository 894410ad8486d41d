/*
 * Describes one start parameter choice shown in the Bluetooth device spinner: its type, its
 * display name and, where it applies, a vehicle or preset id; both ids default to null.
 */
using System;

namespace Briveren.Client.Droid.Services
{
    public class StartParameter
    {
        public StartParameter(StartParameterType type, string name, int? vehicleId = new int?(), int? presetId = new int?())
        {
            Type = type;
            Name = name;
            VehicleId = vehicleId;
            PresetId = presetId;
        }

        public int? VehicleId { get; set; }

        public int? PresetId { get; set; }

        public StartParameterType Type { get; set; }

        public String Name { get; set; }
    }

}
