/*
 * Holds application-wide UI handles and one shared instance that passes the local user id and a
 * connected network client on to the user, session and profile managers.
 */
using NetClientLib;
using NetDataLib;
using System;
using System.Linq;
using System.Windows;
using AsyncResult = NetRpcLib.AsyncResult;
using NRL = NetRpcLib;
using WinForms = System.Windows.Forms;

namespace ObsaVex
{
    public class Util
    {
        private static Util mInstance;

        private static WinForms.Form mainForm;
		private static Window mainWindow; //NetWpf libary is not yet ready for withdraw form dependancy

		/// <summary>
		/// The getter returns the explicitly set form first. Otherwise it returns the first open
		/// form whose type name contains "main" in any case, then the first open form, and null
		/// when no forms are open.
		/// </summary>
		public static WinForms.Form MainForm
		{
			set
			{
				mainForm = value;
			}

			get
			{
                if (mainForm != null)
                    return mainForm;

                foreach (WinForms.Form form in WinForms.Application.OpenForms)
                {
                    if (form.GetType().Name.ToLower().Contains("main"))
                        return form;
                }

				if (WinForms.Application.OpenForms.Count > 0)
				{
					return WinForms.Application.OpenForms[0];
				}
				return null;
			}
		}

		/// <summary>
		/// Unlike MainForm, this returns only what was assigned and has no fallback.
		/// </summary>
		public static Window MainWindow
		{
			set
			{
				mainWindow = value;
			}

			get
			{
				return mainWindow;
			}
		}

        private Util() 
        {
        }

        /// <summary>
        /// Creates the instance on first use, since the constructor is private.
        /// </summary>
        public static Util get()
        {
            if (mInstance == null)
                mInstance = new Util();
            return mInstance;
        }

        public void init( String _localUserId)
        {
            UserManager.get().init(_localUserId);
        }

        /// <summary>
        /// Hands the same client to the three managers in a fixed order: user, session, profile.
        /// </summary>
        public void ConnectionObtained(INetClient initializedNetClient)
        {
            UserManager.get().ConnectionObtained(initializedNetClient);
            SessionManager.get().ConnectionObtained(initializedNetClient);
            ProfileManager.get().ConnectionObtained(initializedNetClient);
        }
    }
}
