/*
 * Exposes the small worksheet-action bitmap from the generated ImageResources class, looked up
 * through its shared ResourceManager on each read.
 */
using System.Drawing;

namespace oracle.adf.client.windows.common_internal.images
{
    /// <summary>
    /// Images collection.
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// A small-size worksheet action 
        /// </summary>
        public static Bitmap WorksheetActionSmall
        {
            get
            {
                return ImageResources.worksheetaction_sm;
            }
        }
    }
}
