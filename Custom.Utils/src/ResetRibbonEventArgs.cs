/*
 * Event arguments carrying an ApiData value; Api stays null until assigned.
 */
using System;
using System.Windows.Forms;

namespace Custom.Utils
{
    public class ResetRibbonEventArgs : EventArgs
    {
        public ResetRibbonEventArgs()
        {
            
        }
        public ApiData Api { get; set; }
    }
}
