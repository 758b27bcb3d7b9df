/*
 * Holds one ribbon control's display settings as plain read-write properties with no validation.
 */
using System.Drawing;
namespace Custom.Ribbon
{
    public class RibbonAttr
    {
        /// <summary>
        /// Leaves both flags false and every text and the icon null until set.
        /// </summary>
        public RibbonAttr()
        {
        }
        public bool IsEnabled { get; set; }
        public bool IsVisible { get; set; }
        public string Label { get; set; }
        public Bitmap Icon { get; set; }
        public string KeyTip { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public string Description { get; set; }
    }
}
