using System;
using System.IO;
using System.IO.Pipes;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows;

namespace Bradatro.App
{
	/// <summary>
	/// One instance runs per user session. A later start hands its command-line paths to the
	/// running instance through the pipe the shell hosts, or without paths asks it to come
	/// forward, and then exits.
	/// </summary>
	public partial class App : Application
	{
		const string InstanceName = @"Local\Bradatro.Backup";
		const string ShowRequestName = @"Local\Bradatro.Backup.Show";
		const string PipeName = "BradatroPipe";

		readonly Subject<Unit> _showRequest = new Subject<Unit>();
		Mutex _instance;
		EventWaitHandle _showRequestSignal;

		/// <summary>
		/// Fires each time another start asks this instance to come forward.
		/// </summary>
		public IObservable<Unit> ShowRequest
		{
			get { return _showRequest; }
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			bool isFirstInstance;
			_instance = new Mutex(true, InstanceName, out isFirstInstance);
			_showRequestSignal = new EventWaitHandle(false, EventResetMode.AutoReset, ShowRequestName);

			if (!isFirstInstance)
			{
				HandOver(e.Args);
				Shutdown();
				return;
			}

			ThreadPool.RegisterWaitForSingleObject(_showRequestSignal, (state, timedOut) => _showRequest.OnNext(Unit.Default), null, Timeout.Infinite, false);

			Module.Init();
		}

		/// <summary>
		/// Paths go as one line, separated by spaces, which is how the shell reads a message.
		/// </summary>
		void HandOver(string[] paths)
		{
			if (paths.Length == 0)
			{
				_showRequestSignal.Set();
				return;
			}

			using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
			{
				pipe.Connect((int)TimeSpan.FromSeconds(30).TotalMilliseconds);

				using (var writer = new StreamWriter(pipe))
				{
					writer.WriteLine(string.Join(" ", paths));
				}
			}
		}
	}
}
