// Stand-in for Plugin.DeviceInfo: this machine's real model and OS version, reported as the Android tablet it stands for.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        Android
    }

    public interface IDeviceInfo
    {
        string Model { get; }
        Platform Platform { get; }
        string Version { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        public string Model => Environment.MachineName;

        public Platform Platform => Platform.Android;

        public string Version => Environment.OSVersion.Version.ToString();
    }
}
