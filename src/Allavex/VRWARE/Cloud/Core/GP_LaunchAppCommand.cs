/*
 * Passes JSON between processes through command-line arguments and standard output. A launched app
 * reads a JSON payload that follows the launch flag in its own arguments. A process started with
 * the get-appinfo flag answers through Func_WriteAppInfo with one marker-prefixed JSON line.
 * Func_ReadAppInfo picks that line out of the process's redirected output within five seconds and
 * reports failures as a JObject with an error field.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Allavex.VRWARE.Cloud.Core
{
    public class GP_LaunchAppCommand
    {
        public const string LaunchApp = "-vrware-cloud-launch";
        public const string GetAppInfo = "-vrware-cloud-get-appinfo";
        
        /// <summary>
        /// Takes the first argument that contains the flag, removes the flag text and parses the
        /// rest, so -vrware-cloud-launch{"id":1} gives {"id":1}. With no such argument it returns
        /// {"error":"Unknown"}.
        /// </summary>
        public static JObject Func_ReadLaunchAppCommand()
        {
            string[] commandLine = Environment.GetCommandLineArgs();
    
            foreach (string pair in commandLine)
            {
                if (pair.Contains(LaunchApp))
                {
                    return JObject.Parse(pair.Replace(LaunchApp, "").Trim());
                }
            }
            
            return new JObject
            {
                { "error", "Unknown" }
            };
        }
        
        /// <summary>
        /// Takes ownership of process and disposes it; the caller must have started it with
        /// StandardOutput redirected.
        /// </summary>
        public static async Task<JObject> Func_ReadAppInfo(Process process)
        {
            try
            {
                string? appInfoValue = null;
                
                using (process)
                {
                    // Reads line by line on a worker thread until a line starts with the marker,
                    // and parses the rest of that line as the result.
                    Task<JObject> readOutputTask = Task.Run(() =>
                    {
                        while (!process.StandardOutput.EndOfStream)
                        {
                            var line = process.StandardOutput.ReadLine();
                            Debug.Log(line);
                            if (line != null && line.StartsWith(GetAppInfo))
                            {
                                appInfoValue = line.Replace(GetAppInfo, "").Trim();
                                break;
                            }
                        }
                        
                        Debug.Log("READ END");
                        return JObject.Parse(appInfoValue);
                    });
                    
                    // Whichever finishes first wins: the read task within 5000 ms, or the delay.
                    Task timeoutTask = Task.Delay(5000);
                    var completedTask = await Task.WhenAny(readOutputTask, timeoutTask);
            
                    if (completedTask == readOutputTask)
                    {
                        var result = await readOutputTask;
                        
                        // This branch is reached only with a result, and that result is returned
                        // even if the process has to be killed.
                        if (!process.HasExited)
                        {
                            process.WaitForExit(1000); //일단 잠시 기다린 뒤
                            if (!process.HasExited) process.Kill(); //그래도 안 꺼지면 죽임
                        }
                        
                        return result;
                    }
                    
                    // On timeout the process is killed if it is still running, and a fixed error
                    // object is returned.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                    
                    return new JObject
                    {
                        { "error", "Unknown Or No SDK" }
                    };
                }
            }
            catch (Exception e)
            {
                // Any exception, including a parse failure raised again when the read task is
                // awaited, becomes an error object carrying its message.
                return new JObject
                {
                    { "error", e.Message }
                };
            }
        }

        /// <summary>
        /// Answers only when the exact flag is one of this process's arguments, writing the marker,
        /// a space and compact JSON to standard output, which is the line Func_ReadAppInfo looks
        /// for.
        /// </summary>
        public static void Func_WriteAppInfo(string appId)
        {
            if (Array.IndexOf(Environment.GetCommandLineArgs(), GetAppInfo) != -1)
            {
                JObject jObject = new JObject
                {
                    { "appId", appId },
                    { "companyName", Application.companyName },
                    { "version", Application.version },
                    { "unityVersion", Application.unityVersion}
                };
            
                Console.WriteLine($"{GetAppInfo} {jObject.ToString(Newtonsoft.Json.Formatting.None)}");
            }
        }
    }
}
