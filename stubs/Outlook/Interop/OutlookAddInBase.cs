// Stand-in for the VSTO add-in base: the host program calls Load/Unload the way Outlook's loader would.
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace Microsoft.Office.Tools.Outlook
{
    public abstract class OutlookAddInBase
    {
        private Application m_Application;

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected T GetHostItem<T>(Type type, string name)
        {
            // Both arguments are ignored and the Application given to Load is cast to T, unlike
            // VSTO, where the type and name select the host object.
            return (T)(object)m_Application;
        }

        public IRibbonExtensibility Load(Application application)
        {
            m_Application = application;
            Initialize();
            var ribbon = CreateRibbonExtensibilityObject();
            FinishInitialization();
            return ribbon;
        }

        public void Unload()
        {
            OnShutdown();
        }
    }
}
