// Stand-in for NativeGallery (saves images to the phone's photo gallery): a Linux standalone player has no gallery,
// so access is reported denied, asking does not grant it and saving answers with an error.
using System;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2,
    }

    public static Permission CheckPermission()
    {
        return Permission.Denied;
    }

    public static Permission RequestPermission()
    {
        return Permission.Denied;
    }

    public static void OpenSettings()
    {
    }

    // callback gets null on success, else the error message.
    public static void SaveImageToGallery(Texture2D image, string album, string filename, Action<string> callback)
    {
        if (callback != null)
            callback("No photo gallery on this platform.");
    }
}
