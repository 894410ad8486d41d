/*
 * Logs messages at four severity levels. Each call formats the text and writes it to the debug
 * output with a level prefix; every level except Critical also adds the current local time. It
 * then raises that level's static event, so subscribers get the formatted text without the prefix.
 * The single-string overloads pass a null argument array, which skips string.Format, so text with
 * braces passes through unchanged.
 */
using System;
using System.Diagnostics;

namespace Briveren.Client.Services.Logging
{
    public static class Log
    {
        public delegate void OnCriticalMessage_Delegate(string message);
        public static event OnCriticalMessage_Delegate OnCriticalMessage;

        public delegate void OnErrorMessage_Delegate(string message);
        public static event OnErrorMessage_Delegate OnErrorMessage;

        public delegate void OnWarningMessage_Delegate(string message);
        public static event OnWarningMessage_Delegate OnWarningMessage;

        public delegate void OnInformationMessage_Delegate(string message);
        public static event OnInformationMessage_Delegate OnInformationMessage;

        public static void Critical(string format, params object[] args)
        {
            // The cast to object selects the format-plus-arguments overload of Debug.WriteLine;
            // with a plain string second argument the (message, category) overload would be chosen
            // instead.
            Debug.WriteLine("Critical: {0}", (object)(args == null ? format : string.Format(format, args)));
            if (OnCriticalMessage != null)
                OnCriticalMessage(args == null ? format : string.Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            Debug.WriteLine("Error: ({0}): {1}", DateTime.Now, args == null ? format : string.Format(format, args));
            if (OnErrorMessage != null)
                OnErrorMessage(args == null ? format : string.Format(format, args));
        }

        public static void Warning(string format, params object[] args)
        {
            Debug.WriteLine("Warning: ({0}): {1}", DateTime.Now, args == null ? format : string.Format(format, args));
            if (OnWarningMessage != null)
                OnWarningMessage(args == null ? format : string.Format(format, args));
        }

        public static void Information(string format, params object[] args)
        {
            Debug.WriteLine("Information ({0}): {1}", DateTime.Now, args == null ? format : string.Format(format, args));
            if (OnInformationMessage != null)
                OnInformationMessage(args == null ? format : string.Format(format, args));
        }

        public static void Error(Exception ex)
        {
            // Builds "FullTypeName: message", then a newline and the stack trace, and logs it
            // through Error(string), so braces in the message or trace are never read as format
            // items.
            var message = ex.GetType().FullName;
            message += ": " + ex.Message + "\n";
            message += ex.StackTrace;
            
            Error(message);
        }

        public static void Critical(string message)
        {
            // Passing null as the params array makes args null, so the message is used verbatim
            // rather than going through string.Format.
            Critical(message, null);
        }

        public static void Error(string message)
        {
            Error(message, null);
        }

        public static void Warning(string message)
        {
            Warning(message, null);
        }

        public static void Information(string message)
        {
            Information(message, null);
        }
    }
}
