/*
 * Describes a device found by enumeration, with settable state flags and two read-only helpers
 * that reshape Id and Name for display; DeviceSelector names the device filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.Devices.Enumeration;

namespace DiverOffice.BLEAdapter.Schema
{
    public enum DeviceSelector
    {
        BluetoothLe,
        BluetoothLePairedOnly,
        BluetoothLeUnpairedOnly,
        DiverLink,
        All
    }
    public class WatcherDevice
    {
        public string Id { get; set; }

        /// <summary>
        /// Keeps only the text after the last hyphen, uppercased, so "ab-cd-ef" shows as "EF"; a
        /// null Id throws.
        /// </summary>
        public string IdForListView
        {
            get { return Id.Split('-').Last().ToUpper(); }
        }

        public bool IsEnabled { get; set; }
        public bool IsDefault { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Only rewrites the exact substring "Diver Link"; a null Name throws.
        /// </summary>
        public string NameForListView
        {
            get { return Name.Replace("Diver Link", "Diver-Link"); }
        }

        public bool IsPaired { get; set; }
        public bool IsConnected { get; set; }
        public string Kind { get; set; }
        public Dictionary<string, object> Properties { get; set; }

        public bool HasDiverConnected { get; set; }
        public bool IsBaro { get; set; }

        public WatcherDevice() { }
    }
}
