/*
 * Picks the safe-area rectangle in pixels. It checks in order: a test config override, then
 * adjustments for device models that IsIphoneX or IsGalaxyS10FullScreen match, then the platform's
 * Screen.safeArea. The first match wins.
 */
using Melvezo;
using TOYSDK;
using UnityEngine;

// SafeArea 관련 유틸
public static class SafeAreaHelper
{
    public static bool IsIphoneX()
    {
        // The device model must equal one of these strings exactly.
        switch (SystemInfo.deviceModel)
        {
            case "iPhone10,3":
            case "iPhone10,6":
            case "iPhone11,8":
            case "iPhone11,4":
            case "iPhone11,6":
            case "iPhone11,2":
                return true;
                
            default:
                return false;
        }
    }

    public static bool IsGalaxyS10FullScreen()
    {
        if (SystemInfo.deviceModel.StartsWith("samsung SM-G970") 
            || SystemInfo.deviceModel.StartsWith("samsung SM-G973")
            || SystemInfo.deviceModel.StartsWith("samsung SM-G975"))
        {
            // Models with these prefixes match only when the screen aspect ratio equals this
            // value.
            return Mathf.Approximately((float) Screen.width / Screen.height, 2.1111112f);
        }
        
        return false;
    }
    
    public static Rect GetSafeArea()
    {
        if (GameSystem.IsConfigOn("SafeAreaTest"))
        {
            // With "SafeAreaTest" on, the screen keeps fixed left and right margins as fractions
            // of its width and full height on any device.
            return Rect.MinMaxRect(Screen.width * 0.0541f, 0, Screen.width * 0.9458f, Screen.height);
        }

        if (IsIphoneX())
        {
            // In landscape, the platform area is widened by 40 pixels per side and extended to the
            // bottom edge. Portrait falls through to the later checks.
            if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                var result = Screen.safeArea;
                result.xMin -= 40;
                result.xMax += 40;
                result.yMin = 0;
                return result;
            }
        }

        if (IsGalaxyS10FullScreen())
        {
            var result = Screen.safeArea;
            // The margin is 5% of the width per side, so a 2000-pixel-wide screen loses 100 pixels
            // on the left and 100 on the right.
            float aspectMargin = Screen.width * 0.05f;
            result.xMin += aspectMargin;
            result.xMax -= aspectMargin;
            return result;
        }

        return Screen.safeArea;
    }
}
