// Stand-in for Android.Runtime (Mono.Android): JNI ownership, the generated-enum marker and the
// unhandled-exception hook of the Android environment.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    /// <summary>
    /// A .NET object that stands for a Java object (every Java.Lang.Object).
    /// </summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// The Android environment; <see cref="RaiseUnhandledException"/> is called by the device for
    /// an exception that nothing caught.
    /// </summary>
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>
        /// Offers the exception to the app's handlers; true when one marked it handled.
        /// </summary>
        public static bool RaiseUnhandledException(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            var handler = UnhandledExceptionRaiser;
            if (handler != null)
            {
                handler(null, args);
            }
            return args.Handled;
        }
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// The generated Resource class asks it to update the resource ids; they are final here.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
