namespace iiPipeServer.Properties {
    /// <summary>
    /// The program's images, from Resources.resx. The images are blank placeholders of the sizes
    /// the code cuts them into.
    /// </summary>
    internal class Resources {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("iiPipeServer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap ImageBG {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ImageBG"); }
        }

        internal static System.Drawing.Bitmap ImageBtn {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ImageBtn"); }
        }

        internal static System.Drawing.Bitmap info {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("info"); }
        }

        internal static System.Drawing.Bitmap IIButton {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("IIButton"); }
        }

        internal static System.Drawing.Bitmap tip_bg {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tip_bg"); }
        }

        internal static System.Drawing.Bitmap tip_button {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tip_button"); }
        }
    }
}
