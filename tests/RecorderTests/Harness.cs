/*
 * Shared test plumbing: a per-process temporary folder made the host's install folder before any
 * test runs, and reflection helpers to read and write private fields and call private methods. It
 * also has a factory for recorder settings that run CaptureStub, and a wait that keeps the Windows
 * Forms message loop running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RecorderTests
{
	/// <summary>
	/// Gives the test process its own Mono registry store, whose "GBPVR InstallDir" names a
	/// temporary folder, so config-recorders.xml is kept there; and reaches private members.
	/// </summary>
	static class Harness
	{
		/// <summary>
		/// The process id keeps apart the folders of runs that overlap.
		/// </summary>
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "RecorderTests-" + Process.GetCurrentProcess().Id);
		public static readonly string RunFolder = Path.GetDirectoryName(typeof(Harness).Assembly.Location);
		public static readonly string Stub = Path.Combine(RunFolder, "CaptureStub.exe");

		static Harness()
		{
			Directory.CreateDirectory(Folder);
			// The variable is set before Registry is first used here, so the key below lands in
			// the store under Folder.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
			RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\devnz");
			key.SetValue("GBPVR InstallDir", Folder);
			key.Close();
		}

		public static string ConfigFile
		{
			get { return Path.Combine(Folder, "config-recorders.xml"); }
		}

		/// <summary>Writes the settings file and makes the shared Config read it again.</summary>
		public static void WriteConfigFile(string xml)
		{
			File.WriteAllText(ConfigFile, xml);
			RecorderHelper.Config.getConfig().Delete(-1);
		}

		public static object Get(object target, string field)
		{
			// GetField returns null for a name it doesn't find, so a misspelt field surfaces as a
			// NullReferenceException.
			return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		public static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}

		public static object Call(object target, string method, params object[] args)
		{
			// Only instance non-public methods are searched, and the first whose name and
			// parameter count match is invoked; argument types are not compared.
			foreach (MethodInfo info in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
				if (info.Name == method && info.GetParameters().Length == args.Length)
					return info.Invoke(target, args);
			throw new MissingMethodException(method);
		}

		/// <summary>
		/// Fields are set directly, so nothing is read from the settings file and every other
		/// field, the OID among them, keeps its default.
		/// </summary>
		public static ExternalRecorder.ExternalRecorderConfig NewConfig(string recordingParameters, string previewParameters, bool zeroPad, bool threeDigit)
		{
			ExternalRecorder.ExternalRecorderConfig config = new ExternalRecorder.ExternalRecorderConfig();
			Set(config, "executable", Stub);
			Set(config, "recordingParameters", recordingParameters);
			Set(config, "previewParameters", previewParameters);
			Set(config, "zeroPad", zeroPad);
			Set(config, "threeDigit", threeDigit);
			return config;
		}

		public static void Wait(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				// Pumping messages while waiting lets form events and timer ticks, such as those
				// WhenOpened relies on, run on this thread.
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}
	}
}
