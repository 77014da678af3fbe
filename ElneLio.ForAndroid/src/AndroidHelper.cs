/*
 * Static helpers for Android code: a per-device identifier, sorting network failures by walking an
 * exception and its inner chain, getting the Java stream behind a .NET stream, and posting toasts
 * to the UI thread. The helpers share no state. The exception checks apply one set of rules to the
 * outer exception and a slightly different set to each inner one, so the same error can match at
 * one depth and not at another.
 */
using System;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Exception = System.Exception;
using TimeoutException = System.TimeoutException;


namespace ElneLio.ForAndroid
{
    public class AndroidHelper
    {
        /// <summary>
        /// Below Android P the build serial is returned as is, with no fallback. From P on it is
        /// read through GetSerial. An empty result, any exception, or "unknown" in any letter case
        /// falls back to the secure Android ID.
        /// </summary>
        public static string GetDeviceSpecificName()
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.P)
            {
                return Android.OS.Build.Serial;
            }

            string serialNo = "";
            try
            {
                serialNo = Android.OS.Build.GetSerial();
            }
            catch { /* In case something went VERY wrong or user deny READ_PHONE_STATE permission... The app who is smart must be ready for such exception */ }


            if (string.IsNullOrEmpty(serialNo) || serialNo.ToLower() == "unknown")
                serialNo = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);

            return serialNo;
        }

        /// <summary>
        /// Check if we can present timeout type exceptions; usual pass inner exceptions
        /// </summary>
        public static bool IsTimeoutException(Exception ex)
        {
            if (ex == null) return false;

            //SocketError.TimedOut
            if (ex is TimeoutException)
                return true;

            // A socket error counts when its message holds the fixed phrase in any letter case, or
            // its code is one of the three listed, so a refused connection is treated as a timeout
            // here.
            if (ex is SocketException)
            {
                SocketException socketException = (SocketException)ex;
                //10035 == WSAEWOULDBLOCK
                //10060 == WSAETIMEDOUT
                //10061 == WSAECONNREFUSED
                if (socketException.Message.ToLowerInvariant().Contains("socket might closed or timeout") || socketException.ErrorCode == 10035 || socketException.ErrorCode == 10060 || socketException.ErrorCode == 10061)
                    return true;
            }

            // A top-level Java IOException is matched by HResult, while nested ones in the loop
            // below are matched by message text.
            if (ex is Java.IO.IOException && ex.HResult == 10060)
            {
                return true;
            }

            // The walk follows InnerException until null, so a timeout wrapped at any depth is
            // found. For example, a plain exception wrapping an IOException that wraps a
            // TimeoutException returns true on the loop's second pass.
            ex = ex.InnerException;

            /* WSAETIMEDOUT 10060
               socket might closed or timeout */
            while (ex != null)
            {
                if (ex is TimeoutException)
                    return true;

                if (ex is SocketException)
                {
                    SocketException innerException = (SocketException)ex;
                    //10035 == WSAEWOULDBLOCK
                    //10060 == WSAETIMEDOUT
                    //10061 == WSAECONNREFUSED
                    if (innerException.Message.ToLowerInvariant().Contains("socket might closed or timeout") || innerException.ErrorCode == 10035 || innerException.ErrorCode == 10060 || innerException.ErrorCode == 10061)
                        return true;
                }

                if (ex is Java.IO.IOException && ((Java.IO.IOException)ex).Message.ToLowerInvariant().Contains("socket might closed or timeout"))
                {
                    return true;
                }

                ex = ex.InnerException;
            }


            return false;
        }

        /// <summary>
        /// Uses the same outer-then-inner walk as IsTimeoutException, but for the reset code 10054.
        /// The inner loop checks only SocketException, so an IOException below the top level is not
        /// matched.
        /// </summary>
        public static bool IsResetConnectionByHostException(Exception ex)
        {
            if (ex == null) return false;

            /* WSAECONNRESET 10054
                   An existing connection was forcibly closed by the remote host. */

            if (ex is SocketException && ((SocketException)ex).ErrorCode == 10054)
            {
                return true;
            }

            if (ex is Java.IO.IOException && ex.HResult == 10054)
            {
                return true;
            }

            ex = ex.InnerException;

            while (ex != null)
            {
                if (ex is SocketException && ((SocketException)ex).ErrorCode == 10054)
                {
                    return true;
                }

                ex = ex.InnerException;
            }


            return false;
        }

        /// <summary>
        /// The Java stream under a stream that a Java object hands out (such as a Bluetooth
        /// socket's InputStream); null when the stream wraps none.
        /// </summary>
        public static Java.IO.InputStream GetJavaInputStream(System.IO.Stream stream)
        {
            // The as-cast gives null for any stream that is not an InputStreamInvoker, and the
            // null-conditional then returns null instead of throwing.
            return (stream as Android.Runtime.InputStreamInvoker)?.BaseInputStream;
        }

        public static void MakeToast(Context context, string text, ToastLength time)
        {
            // A toast needs a looper thread, so the call is posted to the main looper and may run
            // after this method returns; background threads can call it.
            var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            handler.Post(
                new Java.Lang.Runnable(
                    new System.Action(() =>
                    {
                        Toast.MakeText(context, text, time).Show();
                    })
                )
            );
        }

        public static void DisplayToast(string text)
        {
            // Uses the application context with the long duration, so no activity is needed.
            MakeToast(Application.Context, text, ToastLength.Long);
        }
    }
}
