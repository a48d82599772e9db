/*
 * Lets only one process of this name run the WPF app. OnStartup looks for another process with the
 * same name. If it finds one, it sends a message to a local mailslot and shuts down. Otherwise it
 * stores the arguments in Args and carries on with normal startup.
 */
namespace DalsaTro
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using SharedLibraries;
    using FenviBex.Common;
    using DalsaTro.AppClass;
    using System.Threading;
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
		/// <summary>
		/// Keeps the passed parameters of the command line for the Driver
		/// </summary>
		public static string[] Args = null;
		public App()
		{
			ShareTypes.settings.JalmetixLangFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\JalmetixClient";
			ShareTypes.settings.CurrentLang = CultureInfo.CurrentCulture.Name;
		}

		private void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
			StartFrom start = new StartFrom();
			start.Show();
		}

		protected override void OnStartup(System.Windows.StartupEventArgs e)
		{
			Process currentInstance = Process.GetCurrentProcess();

			foreach (Process checkInstance in Process.GetProcessesByName(currentInstance.ProcessName))
			{
				if (checkInstance.Id != currentInstance.Id)
				{
					// Only exactly three arguments are forwarded, joined by '|'. Any other count,
					// including none, just sends the "secondinstance" notice.
					if ((e.Args != null) && (e.Args.Length == 3))
					{
						Args = e.Args;
						string sMsgMailslot = string.Format("\\\\{0}\\mailslot\\{1}", ".", "DalsaTroMailSlot");
						csMailSlot mailClient = new csMailSlot(sMsgMailslot);
						mailClient.Connect();
						mailClient.WriteMailslot(Args[0] + "|" + Args[1] + "|" + Args[2]);
						Thread.Sleep(500);
						mailClient.Close();
					}
					else
					{
						string sMsgMailslot = string.Format("\\\\{0}\\mailslot\\{1}", ".", "DalsaTroMailSlot");
						csMailSlot mailClient = new csMailSlot(sMsgMailslot);
						mailClient.Connect();
						mailClient.WriteMailslot("secondinstance");
						Thread.Sleep(1000);
						mailClient.Close();
					}

					// Returning before base.OnStartup means this process never raises the Startup
					// event, so App_Startup never opens StartFrom.
					System.Windows.Application.Current.Shutdown();
					return;
				} 
			}
			// The first instance keeps its own arguments here.
			Args = e.Args;

			base.OnStartup(e);
		}
	}
}
