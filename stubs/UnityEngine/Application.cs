// Stand-in for the engine (Unity), which these machines lack: where the running program keeps its
// data.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>
		/// The folder Data beside the running program, as in a built player.
		/// </summary>
		public static string dataPath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"); }
		}
	}
}
