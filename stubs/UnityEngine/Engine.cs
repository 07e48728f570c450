// Stand-in for the Unity engine, which is not here: the clock that the host part advances each
// step, and the log.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; }
    }

    public static class Debug
    {
        // Unity keeps its log apart; standard output stays for the host part's report.
        public static void Log(object message) => Console.Error.WriteLine(message);
    }
}
