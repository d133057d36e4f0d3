/*
 * Reports messages to Firebase Crash through JNI. It builds a java.lang.Exception, optionally
 * chained to a java.lang.Throwable that holds the cause text, and passes it to FirebaseCrash's
 * static report method. Each call creates new Java class and object handles.
 */
using UnityEngine;
namespace GALMEZA.Services.FirebaseCrashLogger.Platforms
{
    public class FBaseAndroidCrashLogger : ICrashLogger
    {
        public void LogCrash(string msg)
        {
            AndroidJavaClass logger = GetLoggerClass();

            if(logger == null)
            {
                return;
            }

            logger.CallStatic("report", GetJavaExceptionObj(msg));
        }

        public void LogCrash(string msg, string cause)
        {
            AndroidJavaClass logger = GetLoggerClass();

            if (logger == null)
            {
                return;
            }

            // The two-argument Exception constructor makes the Throwable the exception's cause, so
            // the stack trace text is reported as a nested throwable.
            logger.CallStatic("report", GetJavaExceptionObj(msg, GetJavaThrowableObj(cause)));
        }

        private AndroidJavaClass GetLoggerClass()
        {
            return new AndroidJavaClass("com.google.firebase.crash.FirebaseCrash");
        }

        private AndroidJavaObject GetJavaExceptionObj( string msg)
        {
            return new AndroidJavaObject("java.lang.Exception", new object[] {msg });
        }

        private AndroidJavaObject GetJavaExceptionObj(string msg, AndroidJavaObject throwable)
        {
            return new AndroidJavaObject("java.lang.Exception", new object[] { msg, throwable });
        }

        private AndroidJavaObject GetJavaThrowableObj(string cause)
        {
            return new AndroidJavaObject("java.lang.Throwable", new object[] { cause });
        }
    }

}
