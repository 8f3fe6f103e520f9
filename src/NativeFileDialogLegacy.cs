/*
 * Shows native open-file and folder-picker dialogs through Ookii's Vista dialog classes, owned by
 * the calling thread's active window, which is passed in through an IWin32Window wrapper. Each
 * method returns the chosen path, or null when the dialog is not confirmed with OK, and disposes
 * the dialog first.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ookii.Dialogs;
using UnityEngine;

/// <summary>
/// Adapts a raw window handle to the IWin32Window type that ShowDialog takes as its owner.
/// </summary>
public class WindowHandleWrapper : IWin32Window
{
    IntPtr _mainWindowHandle;
    public WindowHandleWrapper(IntPtr mainWindowHandle)
    {
        _mainWindowHandle = mainWindowHandle;
    }

    public IntPtr Handle
    {
        get { return _mainWindowHandle; }
    }
}

public static class NativeDialogs
{
    // Importa la función GetActiveWindow desde user32.dll
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern IntPtr GetActiveWindow();
    public static string ShowOpenFileDialog(string message, string openPath, string filter)
    {
        var ofd = new VistaOpenFileDialog();
        ofd.Title = message;
        if (filter != null)
        {
            ofd.Filter = filter;
        }
        if (!string.IsNullOrEmpty(openPath))
        {
            // Setting FileName to a directory with a trailing separator makes the dialog start in
            // that folder.
            ofd.FileName = _GetDefaultDirectory(openPath);
        }
        var result = ofd.ShowDialog(new WindowHandleWrapper(GetActiveWindow()));

        // Cancel or any other non-OK result yields null.
        var outputPath = (result != DialogResult.OK) ? null : ofd.FileName;
        ofd.Dispose();
        return outputPath;
    }

    public static string ShowFolderBrowserDialog()
    {
        var fbd = new VistaFolderBrowserDialog();
        var result = fbd.ShowDialog(new WindowHandleWrapper(GetActiveWindow()));

        var outputPath = (result != DialogResult.OK) ? null : fbd.SelectedPath;
        fbd.Dispose();
        return outputPath;
    }

    private static string _GetDefaultDirectory(string path)
    {
        string fullPath = Path.GetFullPath(path);
        // The trailing backslash keeps GetDirectoryName from dropping the last segment: "C:\data"
        // becomes "C:\data\", giving "C:\data" and then "C:\data\".
        if (!fullPath.EndsWith("\\")) fullPath += "\\";
        return Path.GetDirectoryName(fullPath) + Path.DirectorySeparatorChar;
    }
}
