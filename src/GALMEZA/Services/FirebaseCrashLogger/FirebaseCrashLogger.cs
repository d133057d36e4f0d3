/*
 * Forwards each Unity error and exception log message, with its stack trace, to a crash logger
 * chosen for the platform: the Firebase Android logger on Android, and the no-op logger elsewhere.
 * The log subscription lasts only while the component is enabled.
 */
using UnityEngine;

namespace GALMEZA.Services.FirebaseCrashLogger
{
    public class FirebaseCrashLogger : SingletonMonoBehaviour<FirebaseCrashLogger>
    {
        private ICrashLogger _behavior = null;

        private void OnEnable()
        {
            Application.logMessageReceived += Application_logMessageReceived;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= Application_logMessageReceived;
        }

        private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                GetPlatformBehavior().LogCrash(condition, stackTrace);
            }
        }

        /// <summary>
        /// Chosen on the first error and cached in _behavior, so later messages reuse the same
        /// instance.
        /// </summary>
        private ICrashLogger GetPlatformBehavior()
        {
            if(_behavior != null)
            {
                return _behavior;
            }

            if (Application.platform == RuntimePlatform.Android)
            {
                _behavior = new GALMEZA.Services.FirebaseCrashLogger.Platforms.FBaseAndroidCrashLogger();
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                //Do not support yet.
            }

            //Return DummyBehavior to avoid  NullReferenceException
            if(_behavior == null)
            {
                _behavior = new DummyBehavior();
            }

            return _behavior;
        }
    }
}
