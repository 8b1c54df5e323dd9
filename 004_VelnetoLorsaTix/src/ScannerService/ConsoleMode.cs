using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Principal;
using System.Threading;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.ScannerService {
	/// <summary>
	/// This class is used when the EXE is run in a console window, in non-service mode, for testing
	/// Run it like this: "ScannerService.exe /console"
	/// This will run the service until you hit a key on the console
	/// </summary>
	public static class ConsoleMode
	{
		#region  Methods

		public static void Run( InterfaceLoadType interfaceLoadType )
		{
			BackgroundProcess backgroundProcess;

			backgroundProcess = new BackgroundProcess( null );

			OsLog.WriteDebugMessage( "Enter method", 0 );

			OsLog.Console.Start();
			OsLog.Console.WriteDebugMessageAlways( "NOTE: At any point, press any key to stop the service...\r\n", false );

			backgroundProcess.Start( interfaceLoadType );

			using (BackgroundWorker bw = new BackgroundWorker())
			{
				bw.WorkerSupportsCancellation = true;
				bw.DoWork += new DoWorkEventHandler( delegate( object sender, DoWorkEventArgs e )
					{
						BackgroundWorker worker = sender as BackgroundWorker;

						// Polls once a second, so the worker ends within about a second of
						// cancellation or of the process going idle.
						while (!worker.CancellationPending && backgroundProcess.IsBusy() == true)
						{
							Thread.Sleep( 1000 );
						}
						// Reached without cancellation only when the process stopped by itself;
						// the user still has to press a key.
						if (!worker.CancellationPending)
						{
							OsLog.Console.WriteMessage( "service stopped on its own, so press any key to continue...", false );
						}
					});

				bw.RunWorkerAsync();

				// this will wait for a keyboard key while bw does its task in background
				OsLog.Console.GetKey( true );

				if (bw.IsBusy == true)
				{
					OsLog.Console.WriteDebugMessageAlways( "console worker being stopped...", false );
					bw.CancelAsync();  // tell the bw we want to quit

					// wait for the bw to quit
					do
					{
						// wait for console worker to die
					}
					while (bw.IsBusy == true);

					OsLog.Console.WriteDebugMessageAlways( "console worker stopped", false );
				}
			}

			// Stop runs only after the worker has finished, so it never polls a stopped process.
			backgroundProcess.Stop();
			backgroundProcess = null;

			// Short pause before the console log stops, letting final messages go out.
			Thread.Sleep( 100 );

			OsLog.Console.Stop();
			OsLog.WriteDebugMessage( "Exit method", 0 );
		}

		#endregion

	} // class

} // namespace
