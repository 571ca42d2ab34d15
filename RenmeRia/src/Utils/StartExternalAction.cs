/*
 * Launches an external command line without blocking the caller: Start hands the text to a
 * background thread, which runs it through RunAsRunBox. RunAsRunBox tries five launch forms in
 * turn (VB Shell on the raw text, VB Shell on the quoted text, then Process.Start on the whole
 * text, on the split executable and arguments, and on the quoted text), logging each failure
 * before moving on. Split separates the executable from its arguments while respecting double
 * quotes. FindAllPathsToAdd, GetCommandPath and RemoveExe build a semicolon-separated path list
 * from subkeys of HKEY_CLASSES_ROOT\Applications.
 */
using System;
using System.Threading;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using Utilities;

namespace RenmeRia.Utils
{
    public static class StartExternalAction
    {
        public static void Start(string externalAction)
        {
            // The background thread lets the launch run without holding up the caller or keeping
            // the process alive; the catch logs whatever the last fallback in RunAsRunBox throws,
            // since an unhandled exception on a thread would end the process.
            var thread = new Thread(() =>
            {
                try
                {
                    RunAsRunBox(externalAction);
                }
                catch (Exception e)
                {
                    LogWriter.LogSystem(e.ToString());
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Each Applications subkey whose name, lower-cased and without a trailing .exe, appears
        /// anywhere in the command adds a directory, unless that directory already occurs in
        /// currentPaths (compared case-insensitively). With command "foo bar" and subkey Foo.exe
        /// yielding C:\X, the result is "C:\X;" followed by currentPaths. With no additions,
        /// currentPaths is returned unchanged.
        /// </summary>
        private static string FindAllPathsToAdd(string command, string currentPaths)
        {
            var newPaths = "";

            command = command.ToLowerInvariant();

            var subKey = Registry.ClassesRoot.OpenSubKey("Applications");
            foreach (var exeKey in subKey.GetSubKeyNames())
            {
                var keyNameTrimmedExe = RemoveExe(exeKey).ToLowerInvariant();
                if (command.Contains(keyNameTrimmedExe))
                {
                    var alternativeExePath = GetCommandPath(exeKey);
                    if (alternativeExePath != "")
                    {
                        var currentPathsLower = currentPaths.ToLowerInvariant();
                        var pathToAddLower = alternativeExePath.ToLowerInvariant();
                        if (!currentPathsLower.Contains(pathToAddLower))
                        {
                            if (newPaths != "")
                                newPaths += ";";

                            newPaths += alternativeExePath;
                        }
                    }
                }
            }
            if (newPaths == "")
                return currentPaths;

            return string.Format("{0};{1}", newPaths, currentPaths);
        }

        private static string GetCommandPath(string keyName)
        {
            var inetAppCommand = (string)Registry.GetValue
                (@"HKEY_CLASSES_ROOT\Applications\iexplore.exe\shell\open\command", "", "");

            // Strips spaces, percent signs, the digit 1 and double quotes from both ends of the
            // registry command, then keeps its directory, so "C:\P\app.exe" "%1" becomes C:\P.
            inetAppCommand = inetAppCommand.Trim(" %1\"".ToCharArray());
            inetAppCommand = System.IO.Path.GetDirectoryName(inetAppCommand);
            return inetAppCommand;
        }

        private static string RemoveExe(string keyName)
        {
            var stringToRemove = ".exe";
            if (keyName.ToLowerInvariant().EndsWith(stringToRemove))
                return keyName.Substring(0, keyName.Length - stringToRemove.Length);

            return keyName;
        }

        private static void RunAsRunBox(string something)
        {
            try
            {
                // Passing false for Wait returns as soon as the process starts, so the -1 timeout
                // never applies.
                Interaction.Shell(something, AppWinStyle.NormalFocus, false, -1);
            }
            catch (Exception e)
            {
                LogWriter.LogSystem(e.ToString());
                try
                {
                    Interaction.Shell(string.Format("\"{0}\"", something), AppWinStyle.NormalFocus, false, -1);
                }
                catch (Exception e2)
                {
                    LogWriter.LogSystem(e2.ToString());
                    try
                    {
                        System.Diagnostics.Process.Start(something);
                    }
                    catch (Exception e3)
                    {
                        LogWriter.LogSystem(e3.ToString());
                        try
                        {
                            string run, param;
                            Split(something, out run, out param);
                            System.Diagnostics.Process.Start(run, param);
                        }
                        catch (Exception e4)
                        {
                            LogWriter.LogSystem(e4.ToString());
                            System.Diagnostics.Process.Start(string.Format("\"{0}\"", something));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans to the first whitespace outside double quotes, and the quotes stay in run. "C:\a
        /// b\x.exe" -y gives run "C:\a b\x.exe" and param -y. With no such whitespace, or when that
        /// whitespace is the last character, param is empty.
        /// </summary>
        private static void Split(string command, out string run, out string param)
        {
            var inQuotes = false;

            int i;
            for (i = 0; i < command.Length; i++)
            {
                var c = command[i];
                if (!inQuotes)
                {
                    if (char.IsWhiteSpace(c))
                        break;

                    if (c == '\"')
                        inQuotes = true;
                }
                else
                {
                    if (c == '\"')
                        inQuotes = false;
                }
            }

            run = command.Substring(0, i);

            if (i < command.Length - 1)
                param = command.Substring(i + 1);
            else
                param = "";
        }
    }
}
