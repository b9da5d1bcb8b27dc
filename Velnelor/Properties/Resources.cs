/*
 * Gives typed access to bitmaps stored under Velnelor.Properties.Resources. ResourceManager
 * creates the manager on first use and keeps it in resourceMan. Each image property then looks its
 * name up again on every read.
 */
namespace Velnelor.Properties
{
    /// <summary>
    /// The unit's pictures from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Velnelor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap Image4
        {
            // GetObject returns null for a name the resource lacks, so the property then returns
            // null. The cast fails only if the entry is not a Bitmap.
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Image4"))); }
        }

        internal static global::System.Drawing.Bitmap Image4_Left
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Image4_Left"))); }
        }
    }
}
