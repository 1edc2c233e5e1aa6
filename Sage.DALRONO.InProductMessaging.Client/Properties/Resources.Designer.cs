namespace Sage.DALRONO.InProductMessaging.Client.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up the Live Link window's images.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Sage.DALRONO.InProductMessaging.Client.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap connect_32 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("connect_32", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap phone_32 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("phone_32", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ntwrk_32 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ntwrk_32", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap group_32 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("group_32", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap web_32 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("web_32", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Alert {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Alert", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Alert_washed {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Alert_washed", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap support {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("support", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap support_washed {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("support_washed", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap News {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("News", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap News_washed {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("News_washed", resourceCulture)));
            }
        }
    }
}
