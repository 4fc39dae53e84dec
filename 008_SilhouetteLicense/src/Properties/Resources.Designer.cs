namespace Silhouette.License.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Silhouette.License.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up the RSA public key (XML form) that licence signatures are verified with.
        /// </summary>
        internal static string LicensePublicKey {
            get {
                return ResourceManager.GetString("LicensePublicKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license has expired..
        /// </summary>
        internal static string LicenseStateExpired {
            get {
                return ResourceManager.GetString("LicenseStateExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license is not intended for this device..
        /// </summary>
        internal static string LicenseStateNotForThisDevice {
            get {
                return ResourceManager.GetString("LicenseStateNotForThisDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license has been tampered with..
        /// </summary>
        internal static string LicenseStateTamperedWith {
            get {
                return ResourceManager.GetString("LicenseStateTamperedWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license state is unknown..
        /// </summary>
        internal static string LicenseStateUnknown {
            get {
                return ResourceManager.GetString("LicenseStateUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license is valid..
        /// </summary>
        internal static string LicenseStateValid {
            get {
                return ResourceManager.GetString("LicenseStateValid", resourceCulture);
            }
        }
    }
}
