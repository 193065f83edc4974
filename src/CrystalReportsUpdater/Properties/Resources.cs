/*
 * Lazily builds one ResourceManager over the resources embedded in this assembly and exposes each
 * image as a typed Bitmap property, cast from whatever GetObject returns for that name. The
 * Culture property, when set, is passed to every lookup; left null, the manager falls back to the
 * current UI culture. The form's designer code reads these properties to fill its picture boxes
 * and its button image.
 */
namespace CrystalReportsUpdater.Properties {
    using System.Diagnostics;
    using System.Reflection;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        /// <summary>
        /// Cached manager shared by every property; it stays null until ResourceManager is first
        /// read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null unless set through Culture, which makes lookups use the thread's current UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    // The base name must match the embedded .resources name, namespace plus class
                    // name. A mismatch surfaces as MissingManifestResourceException on the first
                    // GetObject, not here.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CrystalReportsUpdater.Properties.Resources", typeof(Resources).Assembly);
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

        internal static global::System.Drawing.Bitmap melterex_standard {
            get {
                // GetObject returns null for a name it cannot find, and the cast then yields null
                // rather than throwing. The other image properties follow the same pattern with
                // their own names.
                object obj = ResourceManager.GetObject("melterex_standard", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap checks {
            get {
                object obj = ResourceManager.GetObject("checks", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap cposicon {
            get {
                object obj = ResourceManager.GetObject("cposicon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap cposicon_small {
            get {
                object obj = ResourceManager.GetObject("cposicon_small", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap error {
            get {
                object obj = ResourceManager.GetObject("error", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
