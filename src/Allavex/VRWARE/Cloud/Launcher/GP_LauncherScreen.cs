/*
 * Sets the windowed launcher size on start to three quarters of the current display's height at a
 * 16:9 ratio, and keeps it in PlayerPrefs as JSON. On the first run it computes and saves the
 * size. On later runs it applies the saved size, then recomputes and resaves it if the display
 * height gives a different value.
 */
using Allavex.Framework.Core;
using Newtonsoft.Json;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_LauncherScreen : MonoBehaviour
    {
        private const string ScreenSettingKey = "SCREEN_SETTING";

        private void Awake()
        {
            if (!PlayerPrefs.HasKey(ScreenSettingKey))
            {
                var number = GP_Utility.Func_CurrentDisplayNumber();
                // Display.displays is 0-based, so the number from
                // GP_Utility.Func_CurrentDisplayNumber is used as 1-based here.
                var display = Display.displays[number - 1];
                var screenSetting = new ScreenSetting();
                screenSetting.height = (int)(display.systemHeight * 0.75f);
                // Example: a 1080-pixel display gives height (int)(1080 * 0.75) = 810 and width
                // (int)(810 * 1.7777778) = 1440.
                screenSetting.width = (int)(screenSetting.height * 1.7777778f);

                Screen.SetResolution(screenSetting.width, screenSetting.height, false);

                PlayerPrefs.SetString(ScreenSettingKey, JsonConvert.SerializeObject(screenSetting));
                PlayerPrefs.Save();
            }
            else
            {
                var screenSetting = JsonConvert.DeserializeObject<ScreenSetting>(PlayerPrefs.GetString(ScreenSettingKey));
   
                // The saved size is applied first, so the window has a size even when no change
                // follows below.
                Screen.SetResolution(screenSetting.width, screenSetting.height, false);

                var number = GP_Utility.Func_CurrentDisplayNumber();
                var display = Display.displays[number - 1];

                var perfectHeight = (int)(display.systemHeight * 0.75f);

                // Only the height is compared, because the width is always derived from it. Moving
                // to a 1440-pixel display gives 1080 here, which replaces a saved 810 and yields a
                // width of 1920.
                if (screenSetting.height != perfectHeight)
                {
                    screenSetting.height = perfectHeight;
                    screenSetting.width = (int)(screenSetting.height * 1.7777778f);
                    Screen.SetResolution(screenSetting.width, screenSetting.height, false);

                    PlayerPrefs.SetString(ScreenSettingKey, JsonConvert.SerializeObject(screenSetting));
                    PlayerPrefs.Save();
                }
            }
        }

        [System.Serializable]
        public class ScreenSetting
        {
            public int width;
            public int height;
        }
    }
}
