// Stands in for the Android platform: Android.Runtime, Android.OS and the root Android namespace
// (Manifest permissions, framework resource ids).
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 16
    }

    /// <summary>Marks a parameter or return value whose Java int is bound as an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        S = 31,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in phone runs Android 14.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Bluetooth = "android.permission.BLUETOOTH";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            /// <summary>An activity's content view.</summary>
            public const int Content = 0x01020002;
        }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>The Android HTTP handler; here the plain .NET one.</summary>
    public class AndroidMessageHandler : System.Net.Http.HttpClientHandler
    {
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>The generated resource ids the app's libraries use.</summary>
    public class ResourceConstant
    {
        public class Id
        {
            /// <summary>The text view inside a Material Snackbar.</summary>
            public const int snackbar_text = 0x7f0801c4;
        }
    }

    public class Resource : ResourceConstant
    {
    }
}
