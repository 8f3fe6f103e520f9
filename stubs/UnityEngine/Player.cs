// Stand-in for the engine's (Unity's) player, which these machines lack: it creates the one scene
// object in place of a scene, and calls the scripts' Start, Update and OnApplicationQuit as the
// engine does.
using System;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Player
	{
		[STAThread]
		public static void Main()
		{
			GameObject main = Load();
			// Frames run while the export window is open.
			while (System.Windows.Forms.Application.OpenForms.Count > 0)
			{
				Send(main, "Update");
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(15);
			}
			Send(main, "OnApplicationQuit");
		}

		public static GameObject Load()
		{
			GameObject main = new GameObject("Main");
			main.AddComponent<MeshExporter>();
			main.AddComponent<MeshTuner>();
			main.AddComponent<ModelLoader>();
			Send(main, "Start");
			return main;
		}

		private static void Send(GameObject target, string message)
		{
			foreach (Component component in target.components)
			{
				MethodInfo method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (method != null)
				{
					method.Invoke(component, null);
				}
			}
		}
	}
}
