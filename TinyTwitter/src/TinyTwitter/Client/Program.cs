/*
 * Starts the client: it reads the settings, uses them to overwrite the static service addresses
 * and device root folder that Lookup holds, and only after that builds FrmHome and passes it to
 * TwitterApplication.Initialize.
 */
using System;
using TinyTwitter.Common;

namespace TinyTwitter.Client
{
    public class Program
    {
        /// <summary>
        /// Points the service addresses and the device's root folder at what the settings file
        /// names, then runs the home screen.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Settings settings = new Settings();
            settings.Fetch();

            // Each call passes the value Lookup already holds as the second argument, and the
            // field is then overwritten with whatever GetSetting returns for that key.
            Lookup.ServiceAddresses.Twitter = settings.GetSetting("TwitterUrl", Lookup.ServiceAddresses.Twitter);
            Lookup.ServiceAddresses.TwitPic = settings.GetSetting("TwitPicUrl", Lookup.ServiceAddresses.TwitPic);
            Lookup.ServiceAddresses.Tinyurl = settings.GetSetting("TinyurlUrl", Lookup.ServiceAddresses.Tinyurl);
            Lookup.ServiceAddresses.GeoNames = settings.GetSetting("GeoNamesUrl", Lookup.ServiceAddresses.GeoNames);
            Lookup.ServiceAddresses.BrightKite = settings.GetSetting("BrightKiteUrl", Lookup.ServiceAddresses.BrightKite);
            Lookup.ServiceAddresses.Updates = settings.GetSetting("UpdatesUrl", Lookup.ServiceAddresses.Updates);
            Lookup.FileLocations.DeviceRoot = settings.GetSetting("DeviceRoot", Lookup.FileLocations.DeviceRoot);

            TwitterApplication.Initialize(new FrmHome());
        }
    }
}
