using System;

namespace GarreRia
{
    /// <summary>
    /// 輸出除錯訊息到Console
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// 為false時不輸出任何訊息
        /// </summary>
        public static bool LogState = true;

        /// <summary>
        /// 輸出一行訊息
        /// </summary>
        public static void ToConsole(LogMsgType msgType, string msg)
        {
            ToConsole(msgType, msg, true);
        }

        /// <summary>
        /// 輸出訊息，並標示其類型
        /// </summary>
        /// <param name="newLine">是否換行</param>
        public static void ToConsole(LogMsgType msgType, string msg, bool newLine)
        {
            if (!LogState) return;

            var text = "[" + msgType + "] " + msg;
            if (newLine)
                Console.WriteLine(text);
            else
                Console.Write(text);
        }
    }
}
