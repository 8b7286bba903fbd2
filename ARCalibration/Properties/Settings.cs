/*
 * Holds five user-scoped calibration settings in one shared, synchronized instance built on
 * ApplicationSettingsBase. Each property reads and writes the base indexer under a key equal to
 * its own name and casts the stored object to its declared type. The settings framework converts
 * the string defaults to those types. Changes stay in memory until the inherited Save method
 * stores them per user.
 */
namespace ARCalibration.Properties 
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so reads and writes through Default are serialized
        /// across threads, and the instance is created once when the class is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int NumCalPoints {
            get {
                // The key must match the property name, because the settings framework registers
                // each property under that name.
                return ((int)(this["NumCalPoints"]));
            }
            set {
                this["NumCalPoints"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseInterpreted4PointCal {
            get {
                return ((bool)(this["UseInterpreted4PointCal"]));
            }
            set {
                this["UseInterpreted4PointCal"] = value;
            }
        }

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public byte CalInset {
            get {
                // The stored value is a byte, so CalInset only holds 0 to 255, and its default
                // "64" is parsed as a byte.
                return ((byte)(this["CalInset"]));
            }
            set {
                this["CalInset"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int NumWires {
            get {
                return ((int)(this["NumWires"]));
            }
            set {
                this["NumWires"] = value;
            }
        }

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool EnableCalPoints
		{
			get
			{
				// With a default of False, this reads false until the user saves true.
				return ((bool)(this["EnableCalPoints"]));
			}
			set
			{
				this["EnableCalPoints"] = value;
			}
		}


    }
}
