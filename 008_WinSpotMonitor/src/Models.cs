/*
 * Holds the persisted settings. Config is the root: it carries connection, cloud, daily-restart
 * and GPU options, plus a list of displays, each with panes of cameras. Save and Load run the
 * whole tree through XmlSerializer as UTF-16 text at path\file. Load returns a new object rather
 * than filling this one, and it returns null after showing an error. The password is kept only in
 * protected form through DataProtection. Pane raises change notifications through ViewModelBase so
 * bound views update. Constants builds the option lists shown in combo boxes, whose values line up
 * with the numbers and strings stored in Config and Pane.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WinSpotMonitor.Log;
using WinSpotMonitor.ViewModels;

namespace WinSpotMonitor
{
    public class Config
    {
        public Config()
        {
            // XmlSerializer calls this constructor before it reads elements, so these defaults
            // stay in place for any element missing from an older settings file.
            Displays = new List<Display>();
            Username = "admin";
            Port = 443;
            IsHttps = true;
            CloudUrl = "https://cloud-service.example";
            OnStartup = true;
            IpAddress = "";
            DailyRestart = true;
            // An hour from 0 to 23, matching the DaytimeOptions values; 3 is shown as "3 AM".
            DailyRestartTime = 3;
            DailyRestartFrequency = 1;
            GPUDecoding = false;
            // Falls inside GpuStreamCountOptions, which offers 1 through 32.
            GPUDecodingCount = 8;
        }
        public ConnectType ConnectionType { get; set; }
        public string Username { get; set; }
        public string EncPassword { get; set; }

        /// <summary>
        /// Only EncPassword is written to XML. This property converts to and from it on every
        /// access, and it returns null when nothing is stored.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                if (string.IsNullOrEmpty(EncPassword))
                    return null;

                return DataProtection.Unprotect(EncPassword);
            }
            set
            {
                EncPassword = DataProtection.Protect(value);
            }
        }

        public string IpAddress { get; set; }
        public int Port { get; set; }
        public bool IsHttps { get; set; }
        public string CloudUrl { get; set; }
        public string CloudApiSiteRoot { get; set; }

        /// <summary>
        /// Not persisted, so after Load it is always 0 until code sets it.
        /// </summary>
        [XmlIgnore]
        public int CloudPort { get; set; }
        public string CompanyId { get; set; }
        public string DeviceId { get; set; }
        public bool OSDCameraName { get; set; }
        public bool OnStartup { get; set; }
        public List<Display> Displays { get; set; }
        /// <summary>
        /// Get-only, so XmlSerializer skips it; the same holds for Version, which is read from the
        /// executing assembly each time.
        /// </summary>
        public string ApplicationCloudIdentifier
        {
            get { return "SM"; }
        }

        public string Version
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public bool DailyRestart { get; set; }
        public int DailyRestartTime { get; set; }

        /// <summary>
        /// Ignored by serialization, so a loaded config always has the constructor value of 1.
        /// </summary>
        [XmlIgnore]
        public int DailyRestartFrequency { get; set; }

        public bool GPUDecoding { get; set; }
        public int GPUDecodingCount { get; set; }

        public void Save(string path, string file)
        {
            try
            {
                // The file is written as UTF-16 and fully replaced. Any failure, such as a missing
                // folder or no write access, is swallowed and shown in a message box, so the
                // caller cannot tell that the save failed.
                using (XmlTextWriter writer = new XmlTextWriter(path + @"\" + file, UnicodeEncoding.Unicode))
                {
                    writer.Formatting = Formatting.Indented;
                    XmlSerializer serializer = new XmlSerializer(GetType());
                    serializer.Serialize(writer, this);
                }
            }
            catch
            {
                MessageBox.Show("Failed to save configuration data.\r\rPlease verify write permissions to " + path + ".",
                                "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns a new deserialized instance typed as object, so callers must cast it and use it
        /// in place of this one. An empty or whitespace-only file is treated as a failure, so the
        /// caller gets null after a message box.
        /// </summary>
        public object Load(string path, string file)
        {
            try
            {
                string data = System.IO.File.ReadAllText(path + @"\" + file);

                if (string.IsNullOrWhiteSpace(data))
                    throw new Exception();

                // The text is re-encoded as UTF-16 bytes so the stream matches the encoding Save
                // wrote.
                using (MemoryStream stream = new MemoryStream(UnicodeEncoding.Unicode.GetBytes(data)))
                {
                    XmlSerializer serializer = new XmlSerializer(GetType());
                    return serializer.Deserialize(stream);
                }
            }
            catch
            {
                MessageBox.Show("Failed to load configuration data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// Keeps every Display and its settings and empties only the pane collections;
        /// ObservableCollection.Clear notifies any bound view.
        /// </summary>
        public void ClearPanes()
        {
            foreach (var display in Displays)
            {
                display.Panes.Clear();
            }
        }
    }

    public class Display
    {
        public Display()
        {
            // ObservableCollection lets views bound to a display's panes see panes added or
            // removed.
            Panes = new ObservableCollection<Pane>();
        }
        public bool Enabled { get; set; }
        public string Monitor { get; set; }
        public bool Sequence { get; set; }
        public ObservableCollection<Pane> Panes { get; set; }
    }

    public class Pane : ViewModelBase
    {
        public Pane()
        {
            Delay = 15;
            // Stores the display name, not the value: it matches the DivisionOptions entry named
            // "4 Camera Division", whose Value is "4".
            Division = "4 Camera Division";
            StreamQuality = Constants.DEFAULT_STREAM_QUALITY;
            // 1 is the FillModeOptions entry "Stretch".
            FillMode = Constants.DEFAULT_FILL_MODE;
            Cameras = new List<Camera>();
        }

        /// <summary>
        /// The public property is what gets serialized; setting it through UpdateProperty raises
        /// the change notification the UI binds to.
        /// </summary>
        [XmlIgnore]
        private int delay;
        public int Delay
        {
            get { return this.delay; }
            set { this.UpdateProperty( ref delay, value ); }
        }

        [XmlIgnore]
        private string division;
        public string Division
        {
            get { return this.division; }
            set { this.UpdateProperty( ref division, value ); }
        }

        [XmlIgnore]
        private string streamQuality;
        public string StreamQuality
        {
            get { return this.streamQuality; }
            set { this.UpdateProperty( ref streamQuality, value ); }
        }

        [XmlIgnore]
        private int fillMode;
        public int FillMode
        {
            get { return this.fillMode; }
            set { this.UpdateProperty( ref fillMode, value ); }
        }

        /// <summary>
        /// A plain list, so adding or removing cameras raises no notifications, unlike the pane
        /// properties above.
        /// </summary>
        public List<Camera> Cameras { get; set; }
    }

    public class Camera
    {
        public string Position { get; set; }
        public string Id { get; set; }

        public string Name { get; set; }
        public string StreamName { get; set; }
    }

    internal class Constants
    {
        // Identifier for cameras within the settings file.
        public const string CAM_POSITION = "camPosition";

        // Defines statics for stream quality.
        public const string CAM_STREAM_HIGH = "high";
        /// <summary>
        /// Lowercase stream names, distinct from the capitalized "Low" and "High" entries offered
        /// in StreamQualityOptions.
        /// </summary>
        public const string CAM_STREAM_LOW = "low";

        public const string DEFAULT_STREAM_QUALITY = "Auto - Default";
        public const int DEFAULT_FILL_MODE = 1;

        // Defines statics for the UI.
        public readonly List<StringComboBoxOption> DivisionOptions = new List<StringComboBoxOption>();
        /// <summary>
        /// Instance lists filled in the constructor, so each new Constants builds its own fresh
        /// copies.
        /// </summary>
        public readonly List<ComboBoxOption> DaytimeOptions = new List<ComboBoxOption>();
        public readonly List<int> GpuStreamCountOptions = new List<int>();
        public readonly List<string> StreamQualityOptions = new List<string>();
        public readonly List<ComboBoxOption> FillModeOptions = new List<ComboBoxOption>();
        public readonly List<ComboBoxOption> ProtocolOptions = new List<ComboBoxOption>();

        // Stun server address to assist in hole punching internally.
        public const string STUN_SERVER = "stun.cloud-service.example";

        // Port to connect per client to to have a video stream started.
        public const int VIDEO_CONNECTION_PORT = 8887;
        public const string LOCAL_HOST = "127.0.0.1";
        public const int DEFAULT_HTTP_PORT = 80;
        public const int DEFAULT_HTTPS_PORT = 443;

        public Constants()
        {
            DivisionOptions.Add(new StringComboBoxOption("Single Camera", "1"));
            DivisionOptions.Add(new StringComboBoxOption("4 Camera Division", "4"));
            DivisionOptions.Add(new StringComboBoxOption("7 Camera Division", "7"));
            DivisionOptions.Add(new StringComboBoxOption("9 Camera Division", "9"));
            DivisionOptions.Add(new StringComboBoxOption("10 Camera Division", "10"));
            DivisionOptions.Add(new StringComboBoxOption("13 Camera Division", "13"));
            DivisionOptions.Add(new StringComboBoxOption("16 Camera Division", "16"));
            DivisionOptions.Add(new StringComboBoxOption("25 Camera Division", "25"));
            DivisionOptions.Add(new StringComboBoxOption("49 Camera Division", "49"));

            // 12-hour time for the restart option
            DaytimeOptions.Add(new ComboBoxOption("12 AM", 0));
            // The display text is 12-hour time, and the stored value is the 24-hour hour kept in
            // DailyRestartTime.
            DaytimeOptions.Add(new ComboBoxOption("1 AM", 1));
            DaytimeOptions.Add(new ComboBoxOption("2 AM", 2));
            DaytimeOptions.Add(new ComboBoxOption("3 AM", 3));
            DaytimeOptions.Add(new ComboBoxOption("4 AM", 4));
            DaytimeOptions.Add(new ComboBoxOption("5 AM", 5));
            DaytimeOptions.Add(new ComboBoxOption("6 AM", 6));
            DaytimeOptions.Add(new ComboBoxOption("7 AM", 7));
            DaytimeOptions.Add(new ComboBoxOption("8 AM", 8));
            DaytimeOptions.Add(new ComboBoxOption("9 AM", 9));
            DaytimeOptions.Add(new ComboBoxOption("10 AM", 10));
            DaytimeOptions.Add(new ComboBoxOption("11 AM", 11));

            DaytimeOptions.Add(new ComboBoxOption("12 PM", 12));
            DaytimeOptions.Add(new ComboBoxOption("1 PM", 13));
            DaytimeOptions.Add(new ComboBoxOption("2 PM", 14));
            DaytimeOptions.Add(new ComboBoxOption("3 PM", 15));
            DaytimeOptions.Add(new ComboBoxOption("4 PM", 16));
            DaytimeOptions.Add(new ComboBoxOption("5 PM", 17));
            DaytimeOptions.Add(new ComboBoxOption("6 PM", 18));
            DaytimeOptions.Add(new ComboBoxOption("7 PM", 19));
            DaytimeOptions.Add(new ComboBoxOption("8 PM", 20));
            DaytimeOptions.Add(new ComboBoxOption("9 PM", 21));
            DaytimeOptions.Add(new ComboBoxOption("10 PM", 22));
            DaytimeOptions.Add(new ComboBoxOption("11 PM", 23));

            StreamQualityOptions.Add("Low");
            StreamQualityOptions.Add("High");
            // Same string as the Pane default, so a new pane selects this entry.
            StreamQualityOptions.Add(DEFAULT_STREAM_QUALITY);

            // Listed with "Stretch" first even though its value is 1 and "Original" is 0.
            FillModeOptions.Add(new ComboBoxOption("Stretch", 1));
            FillModeOptions.Add(new ComboBoxOption("Original", 0));

            ProtocolOptions.Add(new ComboBoxOption("HTTP", 0));
            ProtocolOptions.Add(new ComboBoxOption("HTTPS", 1));

            // Adds 32 entries, 1 through 32 inclusive.
            for (int i = 1; i <= 32; i++)
            {
                GpuStreamCountOptions.Add(i);
            }
        }

        /// <summary>
        /// Pairs the text a combo box shows with the integer value stored in settings.
        /// </summary>
        public class ComboBoxOption
        {
            public ComboBoxOption(string name, int value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; set; }
            public int Value { get; set; }
        }

        /// <summary>
        /// Same pairing as ComboBoxOption, but with a string value, used for DivisionOptions.
        /// </summary>
        public class StringComboBoxOption
        {
            public StringComboBoxOption(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; set; }
            public string Value { get; set; }
        }

    }
}
