// A plain stand-in for the analytics service (Umeng): it prints the app key and channel it was started with.
using System;

namespace Umeng
{
    public static class Analytics
    {
        public static void StartWithAppKeyAndChannelId(string appKey, string channelId) =>
            Console.WriteLine($"Analytics started: app key {appKey}, channel \"{channelId}\"");
    }
}
