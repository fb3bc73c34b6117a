/*
 * Prefixes each message with the mod tag and sends it to Unity's info or error log.
 */
using UnityEngine;

namespace CommNetBypass
{
    internal static class Log
    {
        public static void Info(string msg)
        {
            Debug.Log("[CommNetBypass] " + msg);
        }

        public static void Error(string msg)
        {
            Debug.LogError("[CommNetBypass] " + msg);
        }
    }
}
