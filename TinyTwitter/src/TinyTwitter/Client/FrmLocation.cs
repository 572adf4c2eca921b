/*
 * A Windows Mobile form where the user types or obtains a location and posts it through
 * TwitterAPI.SendLocation. GPS is started and stopped from the menu. The Gps event handlers store
 * the latest device state and position in fields, then marshal to the UI thread with Invoke, where
 * UpdateDevice and UpdateData refresh the labels and text box. When auto lookup is on and enough
 * satellites are in view, UpdateData calls GeoLocate, which asks GeoNamesAPI for an address
 * through FetchAddress and then closes the GPS on a background thread. The latitude and longitude
 * strings are shared between threads under lock(this).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Samples.Location;
using System.Threading;
using System.Xml;
using System.IO;

using TinyTwitter.Common;
using TinyTwitter.Data;

namespace TinyTwitter.Client
{
    public class FrmLocation : System.Windows.Forms.Form
    {
        /// <summary>
        /// GPS wrapper opened only by the Start menu item and closed by Stop, Update, Cancel, form
        /// closing, and the StopGPS thread; every close path checks Opened first.
        /// </summary>
        private Gps gps = new Gps();
        /// <summary>
        /// Last device state written by gps_DeviceStateChanged and read by UpdateDevice on the UI
        /// thread; null until the first state event.
        /// </summary>
        private GpsDeviceState device;
        /// <summary>
        /// Latest fix written by gps_LocationChanged and read by UpdateData; null until the first
        /// location event.
        /// </summary>
        private GpsPosition position;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem mnuSend;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.TextBox txtLocation;
        private System.Windows.Forms.Label lblLocation;
        private System.Windows.Forms.MenuItem mnuGPS;
        private System.Windows.Forms.MenuItem mnuCancel;
        private Label lblStatus;
        /// <summary>
        /// Created in FrmLocation_Load before the GPS events are subscribed, so Invoke never
        /// receives a null delegate.
        /// </summary>
        private EventHandler updateDeviceHandler;
        private EventHandler updateDataHandler;
        /// <summary>
        /// Full-precision coordinate strings from the last valid fix, empty until one arrives; read
        /// and written under lock(this), and both must be non-empty for Find Address to be enabled.
        /// </summary>
        private string latitude = string.Empty;
        private string longitude = string.Empty;
        private System.Windows.Forms.MenuItem mnuGPSStart;
        private System.Windows.Forms.MenuItem mnuGPSStop;
        private System.Windows.Forms.MenuItem mnuGeolocate;
        /// <summary>
        /// Set true by GeoLocate so UpdateData ignores later fixes and leaves the looked-up address
        /// in the text box; reset to false only by StopGPS.
        /// </summary>
        private bool addressLocated;
        private Settings settings;
        private System.Windows.Forms.CheckBox chkGeocode;
        /// <summary>
        /// Shown again when this form closes.
        /// </summary>
        Form parentForm;

        /// <summary>
        /// Unrounded latitude from the last valid fix, or empty if none has arrived; StopGPS does
        /// not clear it.
        /// </summary>
        public string Latitude
        {
            get
            {
                return latitude;
            }
        }
        public string Longitude
        {
            get
            {
                return longitude;
            }
        }
        /// <summary>
        /// Returns whatever the text box holds, which the user may have edited after GPS filled it
        /// in.
        /// </summary>
        public string MyLocation
        {
            get
            {
                return txtLocation.Text;
            }
        }
        /// <summary>
        /// The settings object is used for the proxy values, the credentials and the AutoGeocode
        /// flag, so it must be non-null before any menu item or the Load event runs.
        /// </summary>
        public FrmLocation(Settings settings, Form parentForm)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.settings = settings;
            this.parentForm = parentForm;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuSend = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuGPS = new System.Windows.Forms.MenuItem();
            this.mnuGPSStart = new System.Windows.Forms.MenuItem();
            this.mnuGPSStop = new System.Windows.Forms.MenuItem();
            this.mnuGeolocate = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.txtLocation = new System.Windows.Forms.TextBox();
            this.lblLocation = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.chkGeocode = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuSend);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuSend
            // 
            this.mnuSend.Text = "Update";
            this.mnuSend.Click += new System.EventHandler(this.mnuSend_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuGPS);
            this.mnuMenu.MenuItems.Add(this.mnuCancel);
            this.mnuMenu.Text = "Menu";
            this.mnuMenu.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // mnuGPS
            // 
            this.mnuGPS.MenuItems.Add(this.mnuGPSStart);
            this.mnuGPS.MenuItems.Add(this.mnuGPSStop);
            this.mnuGPS.MenuItems.Add(this.mnuGeolocate);
            this.mnuGPS.Text = "GPS";
            this.mnuGPS.Popup += new System.EventHandler(this.mnuGPS_Popup);
            // 
            // mnuGPSStart
            // 
            this.mnuGPSStart.Text = "Start";
            this.mnuGPSStart.Click += new System.EventHandler(this.mnuGPSStart_Click);
            // 
            // mnuGPSStop
            // 
            this.mnuGPSStop.Text = "Stop";
            this.mnuGPSStop.Click += new System.EventHandler(this.mnuGPSStop_Click);
            // 
            // mnuGeolocate
            // 
            this.mnuGeolocate.Text = "Find Address";
            this.mnuGeolocate.Click += new System.EventHandler(this.mnuGeolocate_Click);
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // txtLocation
            // 
            this.txtLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.txtLocation.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(206)), ((System.Byte)(227)), ((System.Byte)(255)));
            this.txtLocation.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(62)), ((System.Byte)(62)), ((System.Byte)(62)));
            this.txtLocation.Location = new System.Drawing.Point(0, 22);
            this.txtLocation.MaxLength = 140;
            this.txtLocation.Multiline = true;
            this.txtLocation.Name = "txtLocation";
            this.txtLocation.Size = new System.Drawing.Size(176, 45);
            this.txtLocation.TabIndex = 0;
            // 
            // lblLocation
            // 
            this.lblLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.lblLocation.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(99)), ((System.Byte)(146)), ((System.Byte)(206)));
            this.lblLocation.ForeColor = System.Drawing.Color.White;
            this.lblLocation.Location = new System.Drawing.Point(0, 0);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new System.Drawing.Size(176, 22);
            this.lblLocation.Text = "Where are you?";
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.ForeColor = System.Drawing.Color.White;
            this.lblStatus.Location = new System.Drawing.Point(0, 143);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(176, 35);
            // 
            // chkGeocode
            // 
            this.chkGeocode.Location = new System.Drawing.Point(0, 67);
            this.chkGeocode.Name = "chkGeocode";
            this.chkGeocode.Size = new System.Drawing.Size(176, 22);
            this.chkGeocode.TabIndex = 2;
            this.chkGeocode.Text = "Auto GPS Address Lookup";
            this.chkGeocode.CheckStateChanged += new System.EventHandler(this.chkGeocode_CheckStateChanged);
            // 
            // FrmLocation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(99)), ((System.Byte)(146)), ((System.Byte)(206)));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.chkGeocode);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblLocation);
            this.Controls.Add(this.txtLocation);
            this.Menu = this.mainMenu;
            this.Name = "FrmLocation";
            this.Text = "Tiny Twitter";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmLocation_Closing);
            this.Load += new System.EventHandler(this.FrmLocation_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// GPS events are wired here and not when the Gps object is created, so no event can reach
        /// a handler before its Invoke delegate exists.
        /// </summary>
        private void FrmLocation_Load(object sender, EventArgs e)
        {
            updateDataHandler = new EventHandler(UpdateData);
            updateDeviceHandler = new EventHandler(UpdateDevice);

            gps.DeviceStateChanged += new DeviceStateChangedEventHandler(gps_DeviceStateChanged);
            gps.LocationChanged += new LocationChangedEventHandler(gps_LocationChanged);

            // Changing Checked raises CheckStateChanged, so turning it on here also writes
            // AutoGeocode back and saves the settings file.
            chkGeocode.Checked = false;
            // Only the exact value "1" turns auto lookup on; a missing setting defaults to "0".
            if (settings.GetSetting("AutoGeocode", "0").CompareTo("1")==0)
            {
                chkGeocode.Checked = true;
            }
        }
        /// <summary>
        /// Invoke is synchronous, so the GPS event thread waits until UpdateData finishes,
        /// including any address lookup it starts.
        /// </summary>
        protected void gps_LocationChanged(object sender, LocationChangedEventArgs args)
        {
            position = args.Position;

            //update our UI on the UI thread
            this.Invoke(updateDataHandler);
        }

        /// <summary>
        /// Same pattern as gps_LocationChanged: store the state in a field, then update the UI
        /// through Invoke.
        /// </summary>
        void gps_DeviceStateChanged(object sender, DeviceStateChangedEventArgs args)
        {
            //store state data
            device = args.DeviceState;

            //update our ui on the UI thread
            this.Invoke(updateDeviceHandler);
        }
        /// <summary>
        /// Each device state event overwrites the status label, replacing any lookup message that
        /// was there.
        /// </summary>
        void UpdateDevice(object sender, EventArgs args)
        {
            // Do these changes on the UI thread
            if (device != null)
            {
                lblStatus.Text = device.FriendlyName + " acquiring signal...";
            }
        }

        /// <summary>
        /// Acts only on a fix with valid latitude and longitude, and only while no address has been
        /// located; other fixes are ignored.
        /// </summary>
        void UpdateData(object sender, EventArgs args)
        {
            string lat, lon;

            if (position != null && addressLocated == false && position.LatitudeValid && position.LongitudeValid)
            {
                lock (this)
                {
                    // The fields keep full precision for the lookup, while the text box gets
                    // copies cut to two decimals without rounding: "47.6062095" has its dot at
                    // index 2, so Substring(0, 5) gives "47.60". If ToString yields no '.', the
                    // string is shown unchanged.
                    lat = latitude = position.Latitude.ToString();
                    lon = longitude = position.Longitude.ToString();
                    int index = lat.LastIndexOf('.');
                    if (index >= 0)
                    {
                        if (lat.Length > (index + 3))
                            lat = lat.Substring(0, index + 3);
                    }
                    index = lon.LastIndexOf('.');
                    if (index >= 0)
                    {
                        if (lon.Length > (index + 3))
                            lon = lon.Substring(0, index + 3);
                    }

                    txtLocation.Text = lat + " " + lon;
                }
                // With auto lookup off, the user must start the lookup from the GPS menu.
                if (chkGeocode.Checked == false)
                {
                    lblStatus.Text = "*Select \"Find Address\" from the GPS menu to locate this GPS position.";
                }
                else if ((position.SatelliteCountValid == true) && (position.SatelliteCount >= 3))
                {
                    // Auto lookup runs only when the satellite count is valid and at least 3;
                    // otherwise the status asks the user to wait for more satellites.
                    try
                    {
                        lblStatus.Text = "Looking up address for GPS position...";
                        // Lets the status label repaint before the blocking network lookup starts.
                        Application.DoEvents();
                        Cursor.Current = Cursors.WaitCursor;
                        // A lookup failure only changes the status text here, with no message box
                        // as in the menu path; GeoLocate still closes the GPS either way.
                        GeoLocate();
                        lblStatus.Text = "Address lookup complete.";
                    }
                    catch (Exception)
                    {
                        lblStatus.Text = "Could not find an address for this GPS position.";
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
                else
                {
                    // addressLocated stays false, so the next valid fix runs this check again.
                    lblStatus.Text = "Position located but seeking more satellites in view...";
                }
            }
        }
        /// <summary>
        /// Runs on a thread started by GeoLocate. Resetting addressLocated lets a later Start
        /// refill the text box from new fixes.
        /// </summary>
        private void StopGPS()
        {
            if (gps.Opened)
            {
                gps.Close();
            }
            addressLocated = false;
        }
        /// <summary>
        /// Sets addressLocated before the network call so fixes that arrive during the lookup do
        /// not overwrite the result. The coordinates are copied under the lock, and the
        /// full-precision values are sent to FetchAddress.
        /// </summary>
        private void GeoLocate()
        {
            try
            {
                addressLocated = true;

                string lat = string.Empty;
                string lon = string.Empty;
                lock (this)
                {
                    lat = latitude;
                    lon = longitude;
                }

                // With no fix yet, nothing is fetched and the text box is left alone, but the
                // finally block still closes the GPS.
                if (lat.Length > 0 && lon.Length > 0)
                {
                    string address = FetchAddress(lat, lon);

                    // The shown coordinates are cut to three decimals: "47.6062095" becomes
                    // "47.606". A value with exactly two decimals, such as "47.60", fails the
                    // length test and is kept whole.
                    int index = lat.LastIndexOf('.');
                    if (index >= 0)
                    {
                        if (lat.Length > (index + 3))
                            lat = lat.Substring(0, index + 4);
                    }
                    index = lon.LastIndexOf('.');
                    if (index >= 0)
                    {
                        if (lon.Length > (index + 3))
                            lon = lon.Substring(0, index + 4);
                    }

                    // An empty address leaves the two-decimal coordinates in the text box and
                    // changes the header label, not the status label, and the caller still reports
                    // the lookup as complete.
                    if (address.Length > 0)
                    {
                        txtLocation.Text = "Near " + address + " (" + lat + " " + lon + ")";
                    }
                    else
                    {
                        lblLocation.Text = "No address found for this GPS position.";
                    }
                }
            }
            catch (Exception exp)
            {
                // Rethrown so UpdateData and mnuGeolocate_Click can show their failure status.
                throw (exp);
            }
            finally
            {
                // Runs on success, failure and the no-coordinate case, so every call to GeoLocate
                // ends with the GPS closed and addressLocated reset.
                Thread stopGPS = new Thread(StopGPS);
                stopGPS.Start();
            }
        }
        /// <summary>
        /// Reached only when mnuGPS_Popup found both coordinate strings non-empty. On failure the
        /// error text is shown in a message box as well as in the status label.
        /// </summary>
        private void mnuGeolocate_Click(object sender, EventArgs e)
        {
            try
            {
                lblStatus.Text = "Looking up address for GPS position...";
                Cursor.Current = Cursors.WaitCursor;
                GeoLocate();
                lblStatus.Text = "Address lookup complete.";
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                lblStatus.Text = "Could not find an address for this GPS position.";
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message, "Location Failed", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Does nothing when the text box is empty. The GPS is closed before posting, so no fix can
        /// change the text during the send.
        /// </summary>
        private void mnuSend_Click(object sender, EventArgs e)
        {
            try
            {
                if (txtLocation.Text.Length > 0)
                {
                    if (gps.Opened)
                    {
                        lblStatus.Text = "GPS device closed.";
                        gps.Close();
                    }

                    string username = settings.GetSetting("UserName", "<Username>");
                    string password = settings.GetSetting("Password", "");
                    string useProxy = settings.GetSetting("UseProxy", "0");
                    string proxyIP = string.Empty;
                    // -1 means no port. An unparsable ProxyPort such as "abc" is silently ignored
                    // and leaves -1, while "8080" gives 8080. proxyIP stays empty unless UseProxy
                    // is exactly "1".
                    int proxyPort = -1;
                    if (useProxy.CompareTo("1") == 0)
                    {
                        proxyIP = settings.GetSetting("ProxyIP", "");
                        try
                        {
                            string tempPort = settings.GetSetting("ProxyPort", "");
                            if (tempPort.Length > 0)
                                proxyPort = int.Parse(tempPort);
                        }
                        catch { }
                    }

                    Cursor.Current = Cursors.WaitCursor;
                    // If SendLocation throws, DialogResult is not set, the form stays open and the
                    // catch shows the error.
                    TwitterAPI.SendLocation(username, password, proxyIP, proxyPort, txtLocation.Text);
                    Cursor.Current = Cursors.Default;
                    // Setting DialogResult closes the form when it was shown with ShowDialog,
                    // which in turn raises FrmLocation_Closing.
                    this.DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message, "Location Failed", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Closes the GPS before ending the form so the device is not left open.
        /// </summary>
        private void mnuCancel_Click(object sender, EventArgs e)
        {
            if (gps.Opened)
            {
                gps.Close();
            }
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Clears the status before opening; the position and device events start arriving only
        /// after Open succeeds.
        /// </summary>
        private void mnuGPSStart_Click(object sender, EventArgs e)
        {
            try
            {
                if (!gps.Opened)
                {
                    lblStatus.Text = string.Empty;
                    gps.Open();
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message + "\r\n\r\nMake sure you have the GPS intermediate driver enabled.", "GPS Failed", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Closing here leaves addressLocated as it was, unlike StopGPS.
        /// </summary>
        private void mnuGPSStop_Click(object sender, EventArgs e)
        {
            try
            {
                if (gps.Opened)
                {
                    lblStatus.Text = "GPS device closed.";
                    gps.Close();
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message, "GPS Failed", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Any exception is swallowed so closing is never blocked; if Close throws, the parent form
        /// is not shown.
        /// </summary>
        private void FrmLocation_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (gps.Opened)
                {
                    gps.Close();
                }
                parentForm.Show();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Start and Stop are enabled exclusively, depending on whether the GPS is open. Find
        /// Address depends only on stored coordinates, so it stays enabled after the GPS is stopped
        /// once a fix has been seen.
        /// </summary>
        private void mnuGPS_Popup(object sender, EventArgs e)
        {
            mnuGPSStart.Enabled = false;
            mnuGPSStop.Enabled = false;
            if (gps.Opened)
            {
                mnuGPSStop.Enabled = true;
            }
            else
            {
                mnuGPSStart.Enabled = true;
            }
            mnuGeolocate.Enabled = false;
            string lat = string.Empty;
            string lon = string.Empty;
            lock (this)
            {
                lat = latitude;
                lon = longitude;
            }
            if (lat.Length > 0 && lon.Length > 0)
            {
                mnuGeolocate.Enabled = true;
            }
        }
        /// <summary>
        /// Posts the coordinates to GeoNamesAPI.FindNearby and returns the text of a "name"
        /// element, or an empty string when the response is empty. The proxy settings are read with
        /// the same rules as in mnuSend_Click.
        /// </summary>
        public string FetchPlace(string lat, string lon)
        {
            string address = string.Empty;
            string useProxy = settings.GetSetting("UseProxy", "0");
            string proxyIP = string.Empty;
            int proxyPort = -1;			
            if (useProxy.CompareTo("1") == 0)
            {
                proxyIP = settings.GetSetting("ProxyIP", "");
                try
                {
                    string tempPort = settings.GetSetting("ProxyPort", "");
                    if (tempPort.Length > 0)
                        proxyPort = int.Parse(tempPort);
                }
                catch { }
            }
            string response = GeoNamesAPI.FindNearby(lat, lon, proxyIP, proxyPort);
            if (response.Length > 0)
            {
                using (StringReader reader = new StringReader(response))
                {
                    XmlTextReader xml = null;
                    try
                    {
                        xml = new XmlTextReader(reader);
                        if (xml == null)
                            return address;

                        // A null resolver stops the reader from fetching any external resource the
                        // response refers to.
                        xml.XmlResolver = null;
                        xml.WhitespaceHandling = WhitespaceHandling.None;
			
                        // Once the first "geoname" element is found, the inner loop reads to the
                        // end of the document. Every later "name" element overwrites address, so
                        // the last one wins.
                        while(xml.Read())
                        {
                            if(xml.NodeType == XmlNodeType.Element && xml.IsStartElement())
                            {
                                if (string.Compare(xml.LocalName, "geoname", true) == 0)
                                {
                                    while (xml.Read())
                                    {
                                        if (xml.NodeType == XmlNodeType.Element && xml.IsStartElement())
                                        {
                                            if (string.Compare(xml.LocalName, "name", true) == 0)
                                            {
                                                // Tag names are matched case-insensitively, because
                                                // string.Compare is called with ignoreCase true.
                                                address = xml.ReadString();
                                            }
                                        }
                                    }
                                }	
                            }
                        }
                    }
                    catch(Exception exp)
                    {
                        // Parse errors propagate to the caller after the finally block closes the
                        // reader.
                        throw(exp);
                    }
                    finally
                    {
                        if(xml != null)
                            xml.Close();
                    }
                }
            }
            return address;
        }
        /// <summary>
        /// Same request and parsing pattern as FetchPlace, using FindNearbyPlaceName and collecting
        /// both "name" and "countryName".
        /// </summary>
        public string FetchPlaceName(string lat, string lon)
        {
            string address = string.Empty;
            string name = string.Empty;
            string country = string.Empty;
            string useProxy = settings.GetSetting("UseProxy", "0");
            string proxyIP = string.Empty;
            int proxyPort = -1;
            if (useProxy.CompareTo("1") == 0)
            {
                proxyIP = settings.GetSetting("ProxyIP", "");
                try
                {
                    string tempPort = settings.GetSetting("ProxyPort", "");
                    if (tempPort.Length > 0)
                        proxyPort = int.Parse(tempPort);
                }
                catch { }
            }
            string response = GeoNamesAPI.FindNearbyPlaceName(lat, lon, proxyIP, proxyPort);
            if (response.Length > 0)
            {
                using (StringReader reader = new StringReader(response))
                {
                    XmlTextReader xml = null;
                    try
                    {
                        xml = new XmlTextReader(reader);
                        if (xml == null)
                            return address;

                        xml.XmlResolver = null;
                        xml.WhitespaceHandling = WhitespaceHandling.None;

                        while (xml.Read())
                        {
                            if (xml.NodeType == XmlNodeType.Element && xml.IsStartElement())
                            {
                                if (string.Compare(xml.LocalName, "geoname", true) == 0)
                                {
                                    while (xml.Read())
                                    {
                                        if (xml.NodeType == XmlNodeType.Element && xml.IsStartElement())
                                        {
                                            if (string.Compare(xml.LocalName, "name", true) == 0)
                                            {
                                                name = xml.ReadString();
                                            }
                                            else if (string.Compare(xml.LocalName, "countryName", true) == 0)
                                            {
                                                country = xml.ReadString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        throw (exp);
                    }
                    finally
                    {
                        if (xml != null)
                            xml.Close();
                    }
                }
            }
            // Joined with one space and trimmed: "Paris" and "France" give "Paris France", a lone
            // country gives just the country, and two empty values give "".
            address = name + " " + country;
            return address.Trim();
        }
        /// <summary>
        /// Same request and parsing pattern, using FindNearestAddress. Inside the first "address"
        /// element it gathers the street number, street, place name, adminName1 and countryCode,
        /// with later duplicates overwriting earlier ones.
        /// </summary>
        public string FetchAddress(string lat, string lon)
        {
            string address = string.Empty;
            string streetNumber = string.Empty;
            string street = string.Empty;
            string placename = string.Empty;
            string state = string.Empty;
            string country = string.Empty;
            string useProxy = settings.GetSetting("UseProxy", "0");
            string proxyIP = string.Empty;
            int proxyPort = -1;
            if (useProxy.CompareTo("1") == 0)
            {
                proxyIP = settings.GetSetting("ProxyIP", "");
                try
                {
                    string tempPort = settings.GetSetting("ProxyPort", "");
                    if (tempPort.Length > 0)
                        proxyPort = int.Parse(tempPort);
                }
                catch { }
            }
            string response = GeoNamesAPI.FindNearestAddress(lat, lon, proxyIP, proxyPort);
            if (response.Length > 0)
            {
                using (StringReader reader = new StringReader(response))
                {
                    XmlTextReader xml = null;
                    try
                    {
                        xml = new XmlTextReader(reader);
                        if (xml == null)
                            return address;

                        xml.XmlResolver = null;
                        xml.WhitespaceHandling = WhitespaceHandling.None;

                        while (xml.Read())
                        {
                            if (xml.NodeType == XmlNodeType.Element && xml.IsStartElement())
                            {
                                // Scanning starts only at an "address" element; a response without
                                // one leaves every part empty and returns "".
                                if (string.Compare(xml.LocalName, "address", true) == 0)
                                {
                                    while (xml.Read())
                                    {
                                        if (xml.NodeType == XmlNodeType.Element && xml.IsStartElement())
                                        {
                                            if (string.Compare(xml.LocalName, "streetNumber", true) == 0)
                                            {
                                                streetNumber = xml.ReadString();
                                            }
                                            else if (string.Compare(xml.LocalName, "street", true) == 0)
                                            {
                                                street = xml.ReadString();
                                            }
                                            else if (string.Compare(xml.LocalName, "placename", true) == 0)
                                            {
                                                placename = xml.ReadString();
                                            }
                                            else if (string.Compare(xml.LocalName, "adminName1", true) == 0)
                                            {
                                                state = xml.ReadString();
                                            }
                                            else if (string.Compare(xml.LocalName, "countryCode", true) == 0)
                                            {
                                                country = xml.ReadString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        throw (exp);
                    }
                    finally
                    {
                        if (xml != null)
                            xml.Close();
                    }
                }
            }
            // Only non-empty parts get a leading space. An empty number with "Main St",
            // "Springfield" and "US" builds " Main St Springfield US", and Trim gives "Main St
            // Springfield US".
            address = streetNumber;
            if (street.Length > 0)
                address += " " + street;
            if(placename.Length > 0)
                address += " " + placename;
            if (state.Length > 0)
                address += " " + state;
            if (country.Length > 0)
                address += " " + country;
            return address.Trim();
        }

        /// <summary>
        /// Every toggle writes AutoGeocode as "1" or "0" and saves the file at once, including the
        /// change made in FrmLocation_Load.
        /// </summary>
        private void chkGeocode_CheckStateChanged(object sender, EventArgs e)
        {
            if (chkGeocode.Checked)
            {
                settings.SetSetting("AutoGeocode", "1");
            }
            else
            {
                settings.SetSetting("AutoGeocode", "0");
            }
            settings.UpdateFile();
        }
    }
}
