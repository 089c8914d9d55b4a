/*
 * Singleton wrapper whose static Exception method writes messages to Unity's default logger as
 * errors.
 */
using UnityEngine;

namespace Allavex.Framework.Core.Log
{
    /// <summary>
    /// 로깅 관리자
    /// </summary>
    public class GP_LogManager : GP_MonoSingleton<GP_LogManager>
    {
        protected override void Func_Init()
        {
        }
        
        private static ILogger logger = Debug.unityLogger;
        private static ILogHandler logHandler = Debug.unityLogger.logHandler;

        /// <summary>
        /// Static, so callers need no singleton instance.
        /// </summary>
        public static void Exception(string message)
        {
            logger.Log(LogType.Error, message);
        }
    }
}
