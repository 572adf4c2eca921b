// Stand-in for the phone's GPS intermediate driver wrapper (Microsoft.WindowsMobile.Samples.Location):
// the receiver replays the fixes of the file named by GPS_FIXES, one "lat lon satellites" a line.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.WindowsMobile.Samples.Location
{
    public class GpsDeviceState
    {
        public GpsDeviceState(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; private set; }
    }

    public class GpsPosition
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool LatitudeValid { get; set; }
        public bool LongitudeValid { get; set; }
        public int SatelliteCount { get; set; }
        public bool SatelliteCountValid { get; set; }
    }

    public class DeviceStateChangedEventArgs : EventArgs
    {
        public DeviceStateChangedEventArgs(GpsDeviceState deviceState)
        {
            DeviceState = deviceState;
        }

        public GpsDeviceState DeviceState { get; private set; }
    }

    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs(GpsPosition position)
        {
            Position = position;
        }

        public GpsPosition Position { get; private set; }
    }

    public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangedEventArgs args);

    public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);

    public class Gps
    {
        private volatile bool opened;

        public event DeviceStateChangedEventHandler DeviceStateChanged;
        public event LocationChangedEventHandler LocationChanged;

        public bool Opened
        {
            get { return opened; }
        }

        /// <summary>Throws, as the phone does with its GPS driver off, when GPS_FIXES names no file.</summary>
        public void Open()
        {
            string file = Environment.GetEnvironmentVariable("GPS_FIXES");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new InvalidOperationException("The GPS device could not be opened.");

            string[] lines = File.ReadAllLines(file);
            opened = true;
            Thread thread = new Thread(() => Replay(lines));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Close()
        {
            opened = false;
        }

        private void Replay(string[] lines)
        {
            // The device state is reported once, under a fixed name, before the first fix. After
            // the file's last line no more fixes come, where the phone's driver keeps reporting
            // while it is open.
            if (DeviceStateChanged != null)
                DeviceStateChanged(this, new DeviceStateChangedEventArgs(new GpsDeviceState("GPS stand-in")));

            foreach (string line in lines)
            {
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3)
                    continue;
                Thread.Sleep(1000);
                if (!opened)
                    return;

                GpsPosition position = new GpsPosition();
                position.Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
                position.Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
                position.SatelliteCount = int.Parse(parts[2], CultureInfo.InvariantCulture);
                position.LatitudeValid = position.LongitudeValid = position.SatelliteCountValid = true;
                if (LocationChanged != null)
                    LocationChanged(this, new LocationChangedEventArgs(position));
            }
        }
    }
}
