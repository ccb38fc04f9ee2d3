using UnityEngine;
using System.Collections.Generic;
using BelviMex;

namespace BelviMex {
    /// <summary>
    /// Draws a console on the mobile device to LgDebugging logs.
    /// Utilizes a basic look similar to the Unity Console it has also buttons which allow the user to collapse logs, warnings, and errors.  
    /// The console can snap to the latest log when the Snap Console toggle is enabled; it is off by default.
    /// Buttons can be activated via pressing the name of the button on the screen, allowing it to collapse when pressed.
    /// </summary>
    public static class LgDebugConsoleUI {

        /// <summary>
        /// The margin to create a boundry between the console and the screen
        /// </summary>
        private const int margin = 20;

        /// <summary>
        /// String label for the Logs button 
        /// </summary>
        static string logButtonString = "Collapse Logs";

        /// <summary>
        /// String label for the Warnings button 
        /// </summary>
        static string warningButtonString = "Collapse Warnings";

        /// <summary>
        /// String label for the Errors button 
        /// </summary>
        static string errorButtonString = "Collapse Errors";

        /// <summary>
        /// String label for the Full Screen button 
        /// </summary>
        static string fullScreenButtonString = "Open Full Screen";

        /// <summary>
        /// Position of the scrollbar
        /// </summary>
        static Vector2 scrollPosition;

        /// <summary>
        /// How far the next log message must be, depends on the length of the previous log message.  Keeps messages from overlapping
        /// </summary>
        static float messageLabelHeight = 0.0f;

        /// <summary>
        /// Bools to hold the state of the buttons.
        /// collapse = Logs do not display multiple entries, false by default
        /// consoleFullScreen = ConsoleWindow draws in full screen mode, false by default
        /// logsActive = Logs are active and visible, true by default
        /// warningActive = Warnings are active and visible, true by default
        /// errorActive = Errors are active and visible, true by default
        /// snapConsole = Snap console to the lastest log, false by default
        /// </summary>
        static bool collapse = false, consoleFullScreen = false, logsActive = true, warningsActive = true, errorsActive = true, snapConsole = false;

        /// <summary>
        /// Rectangular Window size
        /// </summary>
        static Rect windowRect = new Rect(Screen.width/2, 0, Screen.width/2, Screen.height);

        /// <summary>
        /// Rectangular title bar size of the console
        /// </summary>
        static Rect titleBarRect = new Rect(0, 0, 10000, 20);

        /// <summary>
        /// Clear button with a tooltip which shows up when you hover over the button
        /// </summary>
        static GUIContent clearLabel = new GUIContent("Clear", "Clear the contents of the console.");

        /// <summary>
        /// Collapse button with a tooltip which shows up when you hover over the button
        /// </summary>
        static GUIContent collapseLabel = new GUIContent("Collapse", "Hide repeated messages.");


        /// <summary>
        /// Draws the gui console for mobile platforms, this should be done within the OnGUI() method
        /// </summary>
        public static void DrawConsole()
        {
            //Starts the console window
            windowRect = GUILayout.Window(123456, windowRect, ConsoleWindow, "Console");                    
        }

        /// <summary>
        /// Logging-window which draws all of the logs and the console menu based on the button button states 
        /// </summary>
        static void ConsoleWindow(int windowID)
        {            
            CheckConsoleIsInFullScreenMode();
            SetButtonLabels();

            //Create a scroll view for the logs
            if (snapConsole)
            {
                // When snapping, the view is pulled up by the height added during the previous
                // frame's pass, toward the newest entries drawn at the top.
                scrollPosition = GUILayout.BeginScrollView(new Vector2(scrollPosition.x, Mathf.Max(0.0f, scrollPosition.y - messageLabelHeight)));
            }
            else
            {
                scrollPosition = GUILayout.BeginScrollView(new Vector2(scrollPosition.x, scrollPosition.y));
            }
            // Reset before GenerateLogData accumulates this frame's height for the next frame's
            // snap.
            messageLabelHeight = 0.0f;

            //Generates the log information to the console
            GenerateLogData();

            //End scrollview for the logs
            GUILayout.EndScrollView();

            //Resets color back to white
            GUI.contentColor = Color.white;

            //Display different console windows based on the screen size  
            if (Screen.width >= 960)
            {
                LargeScreenConsoleMenuGUI();
            }
            else
            {
                SmallScreenSizeConsoleMenuGUI();
            }
        }

        static void GenerateLogData()
        {                        
            string lastMessage = string.Empty;
            
            int nLabelLen = 0;
            int nCurFontSize = GUI.skin.label.fontSize;
            // Labels use a large font while the log is drawn; the previous size is restored after
            // the loop so other GUI is not affected.
            GUI.skin.label.fontSize = 50;
            // Newest entries are drawn first.
            for (int i = LgDebug.GetCurrentLog().Count - 1; i >= 0; i--)
            {
                LgDebug.LogEntry entry = LgDebug.GetCurrentLog()[i];
                string log = entry.message;
                // Long messages are cut to 1000 characters plus a marker so a single entry cannot
                // fill the view.
                if (entry.message.Length > 1000){
                    log = entry.message.Substring(0, 1000) + "[OVERRUN STRING LENGTH]";
                }

                // The running total counts characters from hidden and collapsed entries as well,
                // so drawing stops after about 30000 characters of the newest log.
                nLabelLen += log.Length;
                if(nLabelLen > 30000)
                    break;                                       

                if (collapse)
                {
                    // Collapse only hides an entry identical to the one just before it, not
                    // duplicates elsewhere in the log.
                    if (log == lastMessage)
                        continue;

                    lastMessage = log;
                }

                //Find type and if button for type is active, add it to the console and increase the label height used for snapping
                if (entry.type == LogType.Assert || entry.type == LogType.Exception || entry.type == LogType.Error)
                {
                    if (errorsActive)
                    {
                        GUI.contentColor = logTypeColors[entry.type];                        
                        GUILayout.Label(log);
                        
                        // A fixed 10 per shown entry approximates height for snapping and does not
                        // measure the real label size.
                        messageLabelHeight += 10.0f;
                    }
                }
                if (entry.type == LogType.Warning)
                {
                    if (warningsActive)
                    {
                        GUI.contentColor = logTypeColors[entry.type];
                        GUILayout.Label(log);
                        messageLabelHeight += 10.0f;
                    }
                }
                if (entry.type == LogType.Log)
                {
                    if (logsActive)
                    {
                        GUI.contentColor = logTypeColors[entry.type];
                        GUILayout.Label(log);
                        messageLabelHeight += 10.0f;
                    }
                }
            }
            GUI.skin.label.fontSize = nCurFontSize;
        }

        /// <summary>
        /// Large Screen console menu for the console window 
        /// </summary>
        static void LargeScreenConsoleMenuGUI()
        {
            int nButtonHeightDiv = 12;
            // Landscape halves the button height: with a 1080-pixel-high screen, buttons are 45
            // pixels instead of 90.
            if(Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeLeft)
                nButtonHeightDiv = 24;

            //Draws Log Menu
            GUILayout.BeginHorizontal();
            // ExpandWidth only builds a layout option; calling it alone does not change the
            // layout.
            GUILayout.ExpandWidth(true);

            logsActive = GUILayout.Toggle(logsActive, "Logs", GUILayout.ExpandWidth(false), GUILayout.Height(Screen.height / nButtonHeightDiv));
            warningsActive = GUILayout.Toggle(warningsActive, "Warnings", GUILayout.ExpandWidth(false), GUILayout.Height(Screen.height / nButtonHeightDiv));
            errorsActive = GUILayout.Toggle(errorsActive, "Errors", GUILayout.ExpandWidth(false), GUILayout.Height(Screen.height / nButtonHeightDiv));

            GUILayout.EndHorizontal();

            //Draws bool toggles
            GUILayout.BeginHorizontal();

            snapConsole = GUILayout.Toggle(snapConsole, "Snap Console", GUILayout.ExpandWidth(false), GUILayout.Height(Screen.height / nButtonHeightDiv));
            collapse = GUILayout.Toggle(collapse, collapseLabel, GUILayout.ExpandWidth(false), GUILayout.Height(Screen.height / nButtonHeightDiv));

            GUILayout.EndHorizontal();

            //Draw Clear button and clears the console
            GUILayout.BeginHorizontal();

            if (GUILayout.Button(clearLabel, GUILayout.Height(Screen.height / nButtonHeightDiv)))
            {                
                LgDebug.GetCurrentLog().Clear();                
            }
            
            GUILayout.EndHorizontal();

        }
        /// <summary>
        /// Small Screen console menu for the console window
        /// </summary>
        static void SmallScreenSizeConsoleMenuGUI()
        {            
            // Small-screen buttons are a sixth of the screen height, so a 480-pixel-high screen
            // gives 80-pixel buttons.
            int nButtonHeightDiv = 6;
            if (consoleFullScreen)
            {                
                GUILayout.BeginHorizontal();
                if (GUILayout.Button(logButtonString, GUILayout.Height(Screen.height / nButtonHeightDiv)))
                {
                    logsActive = !logsActive;
                }
                if (GUILayout.Button(warningButtonString, GUILayout.Height(Screen.height / nButtonHeightDiv)))
                {
                    warningsActive = !warningsActive;
                }
                if (GUILayout.Button(errorButtonString, GUILayout.Height(Screen.height / nButtonHeightDiv)))
                {
                    errorsActive = !errorsActive;
                }
                if (GUILayout.Button("Snap Console", GUILayout.Height(Screen.height / nButtonHeightDiv)))
                {
                    snapConsole = !snapConsole;
                }

                GUILayout.EndHorizontal();
            }

            if (GUILayout.Button(clearLabel, GUILayout.Height(Screen.height / nButtonHeightDiv)))
            {
                LgDebug.GetCurrentLog().Clear();
            }
            if (GUILayout.Button("Collapse", GUILayout.Height(Screen.height / nButtonHeightDiv)))
            {
                collapse = !collapse;
            }
            if (GUILayout.Button("Full Screen", GUILayout.Height(Screen.height / nButtonHeightDiv)))
            {
                consoleFullScreen = !consoleFullScreen;
            }
        }

        /// <summary>
        /// If consoleFullScreen is set when screen is in small screen mode, makes the console take up the full screen, else it takes half of the screen on the right hand side 
        /// </summary>
        static void CheckConsoleIsInFullScreenMode()
        {
            // Runs every frame and overwrites the window rect, so the window cannot be dragged or
            // resized and follows screen size changes.
            if (consoleFullScreen)
            {
                windowRect = new Rect(0, 0, Screen.width, Screen.height);
            }
            else
            {
                windowRect = new Rect(Screen.width / 2, 0, Screen.width / 2, Screen.height);
            }
        }

        /// <summary>
        /// change the labels of the button if button is pressed, else leave it as it is
        /// </summary>
        static void SetButtonLabels()
        {
            if (logsActive)
            {
                logButtonString = "Collapse Logs";
            }
            else
            {
                logButtonString = "Expand Logs";
            }
            if (warningsActive)
            {
                warningButtonString = "Collapse Warnings";
            }
            else
            {
                warningButtonString = "Expand Warnings";
            }
            if (errorsActive)
            {
                errorButtonString = "Collapse Errors";
            }
            else
            {
                errorButtonString = "Expand Errors";
            }
            if (consoleFullScreen)
            {
                fullScreenButtonString = "Close Full Screen";
            }
            else
            {
                fullScreenButtonString = "Open Full Screen";
            }
        }

        /// <summary>
        ///  Colors for logs 
        /// </summary>
        static readonly Dictionary<LogType, Color> logTypeColors = new Dictionary<LogType, Color>() {
            { LogType.Assert, Color.white },
            { LogType.Error, Color.red },
            { LogType.Exception, Color.red },
            { LogType.Log, Color.white },
            { LogType.Warning, Color.yellow },
        };
    }
}
