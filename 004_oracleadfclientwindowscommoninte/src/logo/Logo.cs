/*
 * Publishes the branding icon and logo bitmaps held in the generated LogoImages resources. Every
 * getter forwards to a LogoImages property, which fetches the object from the shared
 * ResourceManager with the current resource culture on each read.
 */
using System.Drawing;


namespace oracle.adf.client.windows.common_internal.logo
{
    /// <summary>
    /// Logo Images collection for various brandings.
    /// </summary>
    public static class Logo
    {
        /// <summary>
        /// ADFDI Icon
        /// </summary>
        public static Icon AdfdiIcon
        {
            get
            {
                // The only member typed Icon; the other getters return Bitmap.
                return LogoImages.adfdi_logo_icon;
            }
        }

        /// <summary>
        /// 16x16 Pixel Image for ADFDI
        /// </summary>
        public static Bitmap AdfdiLogoImage16
        {
            get
            {
                return LogoImages.adfdi_logo_16;
            }
        }

        /// <summary>
        /// 128x128 Pixel Image for ADFDI
        /// </summary>
        public static Bitmap AdfdiLogoImage128
        {
            get
            {
                return LogoImages.adfdi_logo_128;
            }
        }

        /// <summary>
        /// Only the logo part of Oracle Corp's logo
        /// </summary>
        public static Bitmap OracleLogoWhite
        {
            get
            {
                return LogoImages.oracle_logo_white;
            }
        }

    }
}
