namespace TorriRa
{
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        internal Microsoft.Office.Interop.Outlook.Application Application;

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;
        }

        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
