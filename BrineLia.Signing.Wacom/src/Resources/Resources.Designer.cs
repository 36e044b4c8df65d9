namespace BrineLia.Signing.Wacom.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrineLia.Signing.Wacom.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

		internal static string err_device_removed {
            get {
                return ResourceManager.GetString("err_device_removed", resourceCulture);
            }
        }
		
        internal static string err_general {
            get {
                return ResourceManager.GetString("err_general", resourceCulture);
            }
        }
		
        internal static string err_ica_client {
            get {
                return ResourceManager.GetString("err_ica_client", resourceCulture);
            }
        }
		
        internal static string err_not_configured {
            get {
                return ResourceManager.GetString("err_not_configured", resourceCulture);
            }
        }
		
        internal static string err_unsupported_tablet {
            get {
                return ResourceManager.GetString("err_unsupported_tablet", resourceCulture);
            }
        }
		
        internal static string err_usb_connect {
            get {
                return ResourceManager.GetString("err_usb_connect", resourceCulture);
            }
        }
		
        internal static string err_usb_occupied {
            get {
                return ResourceManager.GetString("err_usb_occupied", resourceCulture);
            }
        }
		
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
		
        internal static string UserLeftSignatureArea {
            get {
                return ResourceManager.GetString("UserLeftSignatureArea", resourceCulture);
            }
        }
	}
}
