using System;
using UnityEngine;

/// <summary>
/// Lets the user pick a file through the browser's file dialog.
/// </summary>
public class WebGLFileUploader : MonoBehaviour
{
    /// <summary>
    /// Opens the dialog; the callback gets the chosen file's name and bytes, or no bytes when the
    /// user cancels.
    /// </summary>
    public static void SelectFile(Action<string, byte[]> onFileSelected)
    {
        WebGL.FileDialog.Open(onFileSelected);
    }
}
